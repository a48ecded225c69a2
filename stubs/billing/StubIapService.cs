// Stand-in for the app store's in-app purchase service. It reads the goods and the team
// membership from the stub server, and never completes a purchase: it answers unpaid.
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Services.Interface;

namespace Stubs.Billing;

public class StubIapService(IHttpClient http) : IiAPservice
{
    public Task<bool> PurchaseSubscriptionAsync(string productId) => Task.FromResult(false);

    public Task<Goods?> GetProductDetail(int goodsId, CancellationToken? token = null) =>
        http.GetAsync<Goods>($"api/goods/{goodsId}", token);

    public Task<GroupMember?> GetGroupMemberAsync(int goodsId, CancellationToken? token = null) =>
        http.GetAsync<GroupMember>($"api/groupmember?goodsId={goodsId}", token);
}
