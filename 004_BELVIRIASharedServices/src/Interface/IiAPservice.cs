/*
 * Declares a subscription purchase by product id, plus two lookups by goods id that return goods
 * details or a group member, or null.
 */
using BELVIRIA.Shared.Models.Models.WxWebApi;

namespace BELVIRIA.Shared.Services.Interface;

public interface IiAPservice
{
    /// <summary>
    /// Purchase a subscription(Async)
    /// </summary>
    Task<bool> PurchaseSubscriptionAsync(string productId);

    Task<Goods?> GetProductDetail(int goodsId, CancellationToken? token = null);
    Task<GroupMember?> GetGroupMemberAsync(int goodsId, CancellationToken? token = null);
}
