/*
 * Order states; OK is 0, so an unset OrderState reads as OK.
 */
namespace BELVIRIA.Shared.Models.Models.WxWebApi;

public enum OrderState
{
    OK,
    Refund,
    Expired,
    NotPayed
}
