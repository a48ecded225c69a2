/*
 * Entity linking a user to a goods item under a role and an order. Its user and order
 * relationships and its index are configured in WxUserDbContext.
 */
using System.ComponentModel.DataAnnotations;
using BELVIRIA.Shared.Models.DB;

namespace BELVIRIA.Shared.Models.Models.WxWebApi
{
    public class GroupMember: MySharedTableColumns
    {
        public int WxUserId { get; set; }  // 用户ID
        /// <summary>
        /// Plain id with no navigation here.
        /// </summary>
        public int GoodsId { get; set; }  // 商品ID
        public virtual WxUser WxUser { get; set; } = null!;

        public string Name { get; set; } = string.Empty; // 用户在组内的姓名


        public int RoleId { get; set; }
        public virtual Role Role { get; set; } = null!;


        public DateTime JoinDate { get; set; } = DateTime.Now; // 加入日期
        /// <summary>
        /// Defaults to false, so a new member is inactive until set.
        /// </summary>
        public bool IsActive { get; set; } 				// 是否激活

      
		//验证成功时候添加该用户
		public int OrderId { get; set; }  // 订单ID
        public virtual Order Order { get; set; } = null!; // 关联的订单
    }
}
