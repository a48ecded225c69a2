/*
 * Entity for a user's purchase of a goods item. ReMark holds the status as an OrderState name.
 * Three unmapped properties derive expiry, validity and a display label from ReMark and ExDate.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BELVIRIA.Shared.Models.DB;

namespace BELVIRIA.Shared.Models.Models.WxWebApi;

public class Order : MySharedTableColumns
{
    public int WxUserId { get; set; }  // 外键，指向 WxUser
    public virtual WxUser WxUser { get; set; } = null!; // 导航属性


    public string Type { get; set; } = "sqlserver";

    /// <summary>
    /// Starts as the text "NotPayed", so any comparison must use the same enum-name form.
    /// </summary>
    public string ReMark { get; set; } = OrderState.NotPayed.ToString();
    public int Quantity { get; set; } 				// 订单数量（如会员）
    [Column(TypeName = "decimal(18,2)")] // 指定 decimal 类型的精度和小数位数
    [DataType(DataType.Currency)]
    public decimal? CashFee { get; set; } 			// 订单金额
    public DateTime OrderDate { get; set; } = DateTime.Now;	//订单日期
    public string? Data { get; set; }				// 备注
    public required string Outno { get; set; }		// 微信支付订单号		
    public string? TransactionId { get; set; }		// 支付宝交易支付流水号	//支付成功后全局唯一
    public DateTime? FinishDate { get; set; }		// 交易造作完成时间
    public DateTime? ExDate { get; set; }				// 会员到期时间
	public int GoodsId { get; set; }				// 商品ID
	public virtual Goods Goods { get; set; } = null!; // 导航属性


    [NotMapped]
    public bool IsExpired
    {
        get
        {
            // A null ExDate makes the lifted comparison false, so an order with no expiry date
            // never counts as expired.
            return  (DateTime.Now > this.ExDate) ? true : false;
        }
    }


    [NotMapped]
    public bool IsValid
    {
        get
        {
            if(IsExpired) return false;
            return ReMark==OrderState.OK.ToString();
        }
    }
    [NotMapped]
    public string State
    {
        get
        {
            if (string.IsNullOrEmpty(ReMark)) return string.Empty;

            // Checked before parsing, so an expired order shows the expired label even when ReMark
            // says Refund.
            if (IsExpired)
            {
                return "已过期";
            }

            // TryParse also accepts numeric text. For example, "99" parses to an undefined value,
            // falls to the default arm and returns "99".
            if (Enum.TryParse<OrderState>(ReMark, out var parsedState))
            {
                return parsedState switch
                {
                    OrderState.OK => "正常",
                    OrderState.Refund => "已退款",
                    OrderState.Expired => "已过期",
                    OrderState.NotPayed => "未付款",
                    _ => ReMark!
                };
            }

            return ReMark!;
        }
    }
}
