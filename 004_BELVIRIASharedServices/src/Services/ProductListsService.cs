using System.Net.Http;
using System.Net.Http.Headers;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Services.Interface;

namespace BELVIRIA.Shared.Services.Services;
/// <summary>
/// 友情提示:2024/12/01
/// 缓存结果当前设置为什么都不做
/// Home.razor 构造中调用内存获取（有：内存、无：请求Web）并设置缓存
/// Home.razor 预缓存产品cached product， 不要自动加载"sheet product info


/// 自定义Web请求(BelviRia的API请求取消token在appsetting中配置在IHttpClient)
/// </summary>


public class ProductListsService : IProductLists
{
    readonly IHttpClient _Ihttp;
    /// <summary>
    /// Product list service using IHttpClient
    /// </summary>
    /// <param name="Ihttp"></param>
    public ProductListsService(IHttpClient Ihttp)
    {
        _Ihttp = Ihttp;
    }

    /// <summary>
    /// Products List (FromApi)
    /// </summary>
    public IEnumerable<Product>? Products { get; set; }

    /// <summary>
    /// Guards only the assignment; two callers can still both fetch the list at the same time.
    /// </summary>
    private readonly System.Threading.Lock _lock = new();
    public async ValueTask<Product?> GetProductAsync(int id, CancellationToken? token = null)
    {
        if (Products == null)
        {
            await RefreshProductsAsync(token);
        }
        // SingleOrDefault throws if two products share an Id, and returns null if the list is
        // still unloaded.
        return Products?.SingleOrDefault(p => p.Id == id);

    }
    /// <summary>
    /// Get Product List
    /// </summary>
    /// <param name="token"></param>
    /// <returns></returns>
    public async ValueTask<IEnumerable<Product>?> GetProductsAsync(CancellationToken? token = null)
    {
        // Null means never loaded; a loaded empty list is returned without another request.
        if (Products == null)
        {
            await RefreshProductsAsync(token);
        }
        return Products;
    }

    /// <summary>
    /// 使用webapi Refresh
    /// </summary>
    /// <returns></returns>
    public async Task<bool> RefreshProductsAsync(CancellationToken? token = null)
    {

        try
        {
            // Errors come back as null from the client, so this method returns true even when
            // nothing was loaded.
            var rlt = await _Ihttp.GetAsync<IEnumerable<Product>>("evtano/product", token);
            using (_lock.EnterScope())
            {
                // A null result keeps the previous list rather than clearing it.
                if (rlt != null)
                {
                    Products = rlt;
                }
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
