/*
 * EF Core context for users, logins, goods, orders, messages, categories, roles, group members and
 * exception logs. OnModelCreating adds two non-cascading GroupMember relationships, one unique
 * index and four plain indexes, and seed rows for two categories, two goods items and four roles.
 */
using Microsoft.EntityFrameworkCore;


namespace BELVIRIA.Shared.Models.Models.WxWebApi;

public class WxUserDbContext : DbContext
{
    public WxUserDbContext(DbContextOptions<WxUserDbContext> options) : base(options)
    {
    }

    
	public DbSet<WxUser> WxUsers { get; set; }
	public DbSet<LoginStatus> LoginStatuses { get; set; }
	public DbSet<Goods> Goods { get; set; }

	public DbSet<Order> Orders { get; set; }
	public DbSet<Message> Messages { get; set; }
	public DbSet<DB.Category> Categories { get; set; }

	public DbSet<Role> Roles { get; set; }
	public DbSet<GroupMember> GroupMembers { get; set; }
	public DbSet<LogException> LogExceptions { get; set; }


    /// <summary>
    /// With NoAction, deleting an order or user that group members still reference is left to the
    /// database, which rejects the delete. Cascading here would give WxUser two delete paths to
    /// GroupMember: one direct, and one through Order, whose required user link cascades by
    /// default.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
		// 配置关系
		modelBuilder.Entity<GroupMember>()
			.HasOne(gm => gm.Order)
			.WithMany()
			.HasForeignKey(gm => gm.OrderId)
			.OnDelete(DeleteBehavior.NoAction); // 删除时不执行操作

		// 配置关系
		modelBuilder.Entity<GroupMember>()
			.HasOne(gm => gm.WxUser)             // GroupMember 包含一个 WxUser
			.WithMany(u => u.GroupMembers)      // WxUser 可以有多个 GroupMember
			.HasForeignKey(gm => gm.WxUserId)   // 外键是 WxUserId
			.OnDelete(DeleteBehavior.NoAction); // 删除时不执行操作

		// 配置唯一索引
		modelBuilder.Entity<WxUser>()
		        .HasIndex(u => u.Openid)
		        .IsUnique();

		// 索引字段
		modelBuilder.Entity<Message>()
	        .HasIndex(m => new { m.IsRead, m.WxUserId });
		// 索引字段
		modelBuilder.Entity<Order>()
	        .HasIndex(m => new { m.WxUserId,m.OrderDate });

		// 索引字段
		modelBuilder.Entity<GroupMember>()
	        .HasIndex(m => new { m.WxUserId,m.OrderId });

		// Plain, non-unique index on the login ticket.
		modelBuilder.Entity<LoginStatus>()
			.HasIndex(m => m.Ticket);
		// Seed rows need fixed Ids and a fixed Timestamp. The DateTime.Now default would differ on
		// every model build, and each new migration would then rewrite these rows.
		modelBuilder.Entity<DB.Category>().HasData(
		new DB.Category
		{
			Id = 1,
			CategoryName = "管理软件",
			Timestamp = new DateTime(2025, 1, 1),
		});
		modelBuilder.Entity<DB.Category>().HasData(
		new DB.Category
		{
			Id = 2,
			CategoryName = "工具软件",
			Timestamp = new DateTime(2025, 1, 1),
		});
		
		// CategoryId values 1 and 2 refer to the two seeded categories, which must also be seeded
		// for the foreign keys to hold.
		modelBuilder.Entity<Goods>().HasData(
		new Goods
		{
			Id = 1,
			CategoryId =1,
			Name = "易格计件",
			Description = "云数据库，实现数据共享，多人协作，不再担心数据丢失。",
			Price = 1m,
			ImageUrl = "https://tdesign.gtimg.com/mobile/demos/swiper1.png",
			Timestamp = new DateTime(2025, 1, 1),
		});
		modelBuilder.Entity<Goods>().HasData(
		new Goods
		{
			Id = 2,
			CategoryId = 2,
			Name = "SQLAUTOBACKUP",
			Description = "备份数据好帮手。",
			Price = 1m,
			ImageUrl = "https://tdesign.gtimg.com/mobile/demos/swiper1.png",
			Timestamp = new DateTime(2025, 1, 1),
		});
		// The four seeded roles run from all five listed permissions down to View only, and
		// HasPermission checks against these bitmasks.
		modelBuilder.Entity<Role>().HasData(
		new Role
		{
			Id = 1,
			RoleName = "管理员",
			Permissions = Permissions.View | Permissions.Insert | Permissions.Update | Permissions.Delete | Permissions.Setup,
			Timestamp = new DateTime(2025, 1, 1),
		});

		modelBuilder.Entity<Role>().HasData(
		new Role
		{
			Id = 2,
			RoleName = "只能看",
			Permissions = Permissions.View,
			Timestamp = new DateTime(2025, 1, 1),
		});
		modelBuilder.Entity<Role>().HasData(
		new Role
		{
			Id = 3,
			RoleName = "只能添加",
			Permissions = Permissions.View | Permissions.Insert,
			Timestamp = new DateTime(2025, 1, 1),
		});
		modelBuilder.Entity<Role>().HasData(
		new Role
		{
			Id = 4,
			RoleName = "不能删除",
			Permissions = Permissions.View | Permissions.Insert | Permissions.Update,
			Timestamp = new DateTime(2025, 1, 1),
		});
	}
}
