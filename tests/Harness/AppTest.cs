using Blazored.LocalStorage;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Web;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace BELVIRIA.Tests.Harness;

/// <summary>
/// A component test on the real app: services registered by the start's own method, requests
/// answered by the stub server in process, pages rendered inside MainLayout as the router does.
/// </summary>
public abstract class AppTest : BunitContext, IAsyncLifetime
{
    protected readonly StubServer Server = new();
    protected readonly MemoryLocalStorage Storage = new();
    /// <summary>The API client of the test's own session, as the app's services resolve it.</summary>
    protected HttpClient Client => Services.GetRequiredService<HttpClient>();
    protected NavigationManager Nav => Services.GetRequiredService<NavigationManager>();

    static AppTest() => DefaultWaitTimeout = TimeSpan.FromSeconds(10);

    protected AppTest()
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["WebapiBaseUrl"] = "http://localhost/",
            ["ImageBaseUrl"] = "http://localhost/storage/",
            ["APPName"] = "易格计件",
            ["CurrentProductId"] = "1",
            ["MyPrivacy"] = "http://localhost/docs/privacy.html",
            ["MyTerms"] = "http://localhost/docs/terms.html",
        }).Build();
        Services.AddSingleton<IConfiguration>(config);
        // The real authorization services, in place of bUnit's placeholders.
        Services.RemoveAll<IAuthorizationService>();
        Services.RemoveAll<IAuthorizationPolicyProvider>();
        Services.AddBelviria(config);
        // The stub's client in place of the app's, with the same lifetime the app gives it.
        var lifetime = Services.Last(d => d.ServiceType == typeof(HttpClient)).Lifetime;
        Services.Add(new ServiceDescriptor(typeof(HttpClient), _ => Server.CreateDefaultClient(new Uri("http://localhost/"), new DocsHandler()), lifetime));
        Services.AddSingleton<ILocalStorageService>(Storage);
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    /// <summary>Signs in through the sign-in stand-in and stores the ticket as the app does.</summary>
    protected async Task SignInAsync(string phone = "13800000001") =>
        Storage.Items["secure:ticket"] = await Server.TicketAsync(phone);

    /// <summary>Renders a page as the router does: inside MainLayout and the app shell.</summary>
    protected IRenderedComponent<MainLayout> RenderPage<TPage>(params (string Name, object? Value)[] parameters) where TPage : IComponent =>
        Render<MainLayout>(p => p.Add(l => l.Body, b =>
        {
            b.OpenComponent<TPage>(0);
            foreach (var (name, value) in parameters)
                b.AddComponentParameter(1, name, value);
            b.CloseComponent();
        }));

    public Task InitializeAsync() => Task.CompletedTask;

    async Task IAsyncLifetime.DisposeAsync()
    {
        await base.DisposeAsync();
        await Server.DisposeAsync();
    }
}
