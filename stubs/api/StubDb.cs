// Stand-in for the workshop web API's database: the workshop data the client reads and writes
// (categories, products, staff, groups, settings, stock and piece work), kept in SQLite.
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using Microsoft.EntityFrameworkCore;

namespace Stubs.Api;

public class StubDb(DbContextOptions<StubDb> options) : DbContext(options)
{
    public DbSet<Category> Categories => Set<Category>();
    public DbSet<Product> Products => Set<Product>();
    public DbSet<Staff> Staffs => Set<Staff>();
    public DbSet<Group> Groups => Set<Group>();
    public DbSet<Settings> Settings => Set<Settings>();
    public DbSet<Stock> Stocks => Set<Stock>();
    public DbSet<Piece> Pieces => Set<Piece>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Category>().HasMany(c => c.Children).WithOne(c => c.Parent)
            .HasForeignKey(c => c.ParentId).OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<Product>().HasOne(p => p.Category).WithMany()
            .HasForeignKey(p => p.CategoryId).OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<Staff>().HasOne(s => s.Group).WithMany()
            .HasForeignKey(s => s.GroupId).OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<Stock>().HasOne(s => s.Product).WithMany()
            .HasForeignKey(s => s.ProductId).OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<Group>().HasData(new Group { Id = 1, Name = "单算", Timestamp = new DateTime(2025, 1, 1) });
        modelBuilder.Entity<Settings>().HasData(new Settings { Id = 1, OverTimeStart = new TimeOnly(18, 0), Timestamp = new DateTime(2025, 1, 1) });
        StubModel.PlainVersion(modelBuilder);
    }
}

/// <summary>
/// The project's own user database (sign-in, goods, orders, members, messages) on SQLite.
/// </summary>
public class StubWxUserDb(DbContextOptions<WxUserDbContext> options) : WxUserDbContext(options)
{
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        StubModel.PlainVersion(modelBuilder);
    }
}

static class StubModel
{
    /// <summary>
    /// SQLite makes no row versions, so Version is kept as a plain column that nothing checks.
    /// </summary>
    public static void PlainVersion(ModelBuilder modelBuilder)
    {
        foreach (var entity in modelBuilder.Model.GetEntityTypes())
        {
            if (entity.FindProperty(nameof(MySharedTableColumns.Version)) is { } version)
            {
                version.ValueGenerated = Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never;
                version.IsConcurrencyToken = false;
            }
        }
    }
}
