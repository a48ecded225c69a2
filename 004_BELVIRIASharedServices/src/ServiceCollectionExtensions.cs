using System;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;
using IHttpClient = BELVIRIA.Shared.Services.Interface.IHttpClient;

namespace BELVIRIA.Shared.Services;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// 共享依赖注入类库
    /// MyHttpClient:是对HttpClient的安全处理（服务函数需要依赖注入IHttpClient使用)
    /// UploadManager:用户文件上传管理
    /// ProductLists:产品列表
    /// </summary>
    /// <param name="services"></param>
    /// <param name="configuration">Congifuration Manager引用</param>
    /// <returns></returns>
    public static IServiceCollection AddSharedServices(this IServiceCollection services, IConfiguration configuration)
    {
        //用于取得webapi
        services
            .AddMemoryCache()
            .AddScoped(sp => new HttpClient()
            {
                BaseAddress = new Uri(configuration["WebapiBaseUrl"] ??
                    throw new InvalidOperationException("webapibase未设置"))
            })
            .AddHttpClient()
            .AddScoped<IHttpClient, MyHttpClient>()
            .AddScoped<IProductLists, ProductListsService>()
            .AddScoped<UploadManager>();
        //native login authentication
        services.AddAuthorizationCore();
        // Cascades the authentication state so components receive it.
        services.AddCascadingAuthenticationState();
        // Must stay scoped and registered as ExternalAuthStateProvider, because MyHttpClient casts
        // to that type; the HttpClient is scoped too, so each session's Bearer header is its own.
        services.AddScoped<AuthenticationStateProvider, ExternalAuthStateProvider>();


        // The configuration key WebapiBaseUrl is required; resolving the HttpClient throws when it
        // is missing.
        return services;
    }


}
