
/*
 * Flat user data with an optional Role. Here Id and ProductId are strings, unlike the int keys on
 * WxUser and Goods.
 */
namespace BELVIRIA.Shared.Models.Models.WxWebApi;
public class WxUserFromToken
{
    public required string Name { get; set; }
    public string? AvatarUrl { get; set; }
    public string? Id { get; set; }
    public required string Openid { get; set; }
	public string Phone { get; set; } = string.Empty;//手机号码
	public string Email { get; set; } = string.Empty;//有些验证码通知不到微信，则用邮箱

	public string? UserData{ get; set; }//前端用反序列化UserData{ get; set; }
	public Role? Role { get; set; }
    public string? ProductId { get; set; }

}
