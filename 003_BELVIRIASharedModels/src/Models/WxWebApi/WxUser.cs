/*
 * Entity for a user identified by Openid, which is unique through the index in WxUserDbContext,
 * with the user's orders and group memberships.
 */
using System.ComponentModel.DataAnnotations;
using BELVIRIA.Shared.Models.DB;

namespace BELVIRIA.Shared.Models.Models.WxWebApi;
public class WxUser : MySharedTableColumns
{
    public string Remark { get; set; } = "sqlserver";

    [Required(ErrorMessage = "必须填写名称")]
    public required string Name { get; set; }
    public string? AvatarUrl { get; set; }

	public string Phone { get; set; } = string.Empty;//手机号码
	public string Email { get; set; } = string.Empty;//有些验证码通知不到微信，则用邮箱

    public required string Openid { get; set; }//验证微信用户的唯一标识性


    //禁止删除
    public virtual IList<Order> Orders { get; set; } = null!;
    /// <summary>
    /// Both collections start as null!, so they are null at runtime until EF Core loads them.
    /// </summary>
    public virtual IList<GroupMember> GroupMembers { get; set; } = null!;

}
