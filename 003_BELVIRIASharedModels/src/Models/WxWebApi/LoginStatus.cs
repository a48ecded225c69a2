/*
 * Entity recording a login ticket issued to a user for a goods item, with the client IP.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BELVIRIA.Shared.Models.DB;

namespace BELVIRIA.Shared.Models.Models.WxWebApi;

public class LoginStatus : MySharedTableColumns
{
    public required int WxUserId { get; set; } // 外键，指向 WxUser

    /// <summary>
    /// Indexed but not unique in WxUserDbContext, so duplicate tickets are not rejected.
    /// </summary>
    public required Guid Ticket { get; set; }      // 登录票据

    public required int GoodsId { get; set; }      // 商品Id

    public string? Ip { get; set; }        // 用户的IP地址

    //禁止删除
    public virtual WxUser WxUser { get; set; } = null!; // 导航属性
}
