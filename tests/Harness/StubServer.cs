using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using BELVIRIA.Shared.Models.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Stubs.Api;

namespace BELVIRIA.Tests.Harness;

/// <summary>
/// The stub web API server, in process, on its own in-memory databases. It keeps what the server
/// logs, so a test can read the sign-in code the way a person reads the console.
/// </summary>
public class StubServer : WebApplicationFactory<StubDb>
{
    private readonly string id = Guid.NewGuid().ToString("N");
    public readonly ConcurrentQueue<string> Log = new();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Data", $"Data Source=data{id};Mode=Memory;Cache=Shared");
        builder.UseSetting("ConnectionStrings:WxUser", $"Data Source=users{id};Mode=Memory;Cache=Shared");
        builder.UseSetting("StoragePath", Path.Combine(Path.GetTempPath(), $"stub-storage-{id}"));
        builder.ConfigureLogging(l => l.AddProvider(new CaptureProvider(Log)));
    }

    /// <summary>The last sign-in code the server printed for this phone number or address.</summary>
    public string LastCode(string to) =>
        Log.Select(l => Regex.Match(l, $"Sign-in code for {Regex.Escape(to)}: (\\d{{6}})")).Last(m => m.Success).Groups[1].Value;

    /// <summary>Signs in by phone through the sign-in endpoints and answers the ticket.</summary>
    public async Task<string> TicketAsync(string phone = "13800000001")
    {
        var client = CreateClient();
        await client.GetAsync($"api/sendsmscode?phone={phone}&productId=1");
        var reply = await client.PostAsJsonAsync("api/SendsmsCode", new ModelSmsCodePostModel { Phone = phone, Code = LastCode(phone), ProductId = 1 });
        return (await reply.Content.ReadFromJsonAsync<ErrMessage>())!.UserData!;
    }

    /// <summary>Reads or changes the stub's workshop data directly.</summary>
    public T Data<T>(Func<StubDb, T> use)
    {
        using var scope = Services.CreateScope();
        return use(scope.ServiceProvider.GetRequiredService<StubDb>());
    }

    /// <summary>Reads or changes the stub's user data directly.</summary>
    public T Users<T>(Func<StubWxUserDb, T> use)
    {
        using var scope = Services.CreateScope();
        return use(scope.ServiceProvider.GetRequiredService<StubWxUserDb>());
    }

    private sealed class CaptureProvider(ConcurrentQueue<string> log) : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName) => new Capture(log);
        public void Dispose() { }
    }

    private sealed class Capture(ConcurrentQueue<string> log) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
            log.Enqueue(formatter(state, exception));
    }
}
