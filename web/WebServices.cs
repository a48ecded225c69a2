using Blazored.LocalStorage;
using BELVIRIA.Shared.Services;
using BELVIRIA.Shared.Services.Interface;
using MudBlazor.Services;
using Stubs.Billing;

namespace BELVIRIA.Web;

public static class WebServices
{
    /// <summary>
    /// Everything the components inject: MudBlazor, local storage, the shared services, the web
    /// system API and the app-store stand-ins.
    /// </summary>
    public static IServiceCollection AddBelviria(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddMudServices();
        services.AddBlazoredLocalStorage();
        services.AddSharedServices(configuration);
        services.AddScoped<ISystemAPI, WebSystemAPI>();
        services.AddScoped<IiAPservice, StubIapService>();
        services.AddScoped<IAppStoreReceiptService, StubReceiptService>();
        return services;
    }
}
