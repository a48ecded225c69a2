/*
 * Entity for a message sent to one user, with its read state.
 */
using System.ComponentModel.DataAnnotations;
using BELVIRIA.Shared.Models.DB;

namespace BELVIRIA.Shared.Models.Models.WxWebApi;

public class Message : MySharedTableColumns
{
	/// <summary>
	/// The attribute acts during validation, and the required keyword acts at construction.
	/// </summary>
	[Required(ErrorMessage = "标题不能为空。")]
	public required string Title { get; set; }	// 消息标题

	[Required(ErrorMessage = "内容不能为空。")]
	public required string Content { get; set; }// 消息内容
	
	public string? Type { get; set; }			// 消息类型
	public string? ImageUrl { get; set; }		// 图片链接

	public string? Url { get; set; }			// 消息链接
	
	/// <summary>
	/// Indexed together with WxUserId in WxUserDbContext, with IsRead leading.
	/// </summary>
	public bool IsRead { get; set; }			// 消息是否已读
	public int WxUserId { get; set; }			// 用户id
}
