// Stand-in for the web API server that the client calls (evtano/* for workshop data, api/* for
// sign-in, messages, goods and image storage). It keeps its data in two SQLite databases and
// does the real work: stores what it is sent, filters, sums and refuses as the client expects.
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Stubs.Api;
using Stubs.Api.Endpoints;

var builder = WebApplication.CreateBuilder(args);

// Each database keeps one connection open for the server's lifetime, so an in-memory database
// (Mode=Memory;Cache=Shared, as the tests use) lives as long as the server.
var keepers = new List<SqliteConnection>();
string Keep(string name)
{
    var cs = builder.Configuration.GetConnectionString(name)!;
    var keeper = new SqliteConnection(cs);
    keeper.Open();
    keepers.Add(keeper);
    return cs;
}
var dataConnection = Keep("Data");
var userConnection = Keep("WxUser");
builder.Services.AddSingleton(keepers);
builder.Services.AddDbContext<StubDb>(o => o.UseSqlite(dataConnection));
builder.Services.AddDbContext<WxUserDbContext>(o => o.UseSqlite(userConnection));
builder.Services.AddScoped<StubWxUserDb>();

var signingKey = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));
builder.Services.AddSingleton<SignInCodes>();
builder.Services.AddSingleton(new Tokens(signingKey, builder.Configuration.GetValue("TokenMinutes", 60)));
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o =>
{
    o.MapInboundClaims = false;
    o.TokenValidationParameters = new TokenValidationParameters
    {
        ValidateIssuer = false,
        ValidateAudience = false,
        IssuerSigningKey = signingKey,
        ClockSkew = TimeSpan.Zero,
    };
});
builder.Services.AddAuthorization();
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.ReferenceHandler = ReferenceHandler.IgnoreCycles);

var app = builder.Build();
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<StubDb>().Database.EnsureCreated();
    scope.ServiceProvider.GetRequiredService<StubWxUserDb>().Database.EnsureCreated();
}
app.UseAuthentication();
app.UseAuthorization();

var api = app.MapGroup("api");
var evtano = app.MapGroup("evtano").RequireAuthorization();
SignIn.Map(api);
SettingsEndpoints.Map(evtano);
CategoryEndpoints.Map(evtano);
StaffEndpoints.Map(evtano);
ProductEndpoints.Map(evtano, api, app.MapGroup("storage"));
StockEndpoints.Map(evtano);
PieceEndpoints.Map(evtano);
SalaryEndpoints.Map(evtano);
MessageEndpoints.Map(api);
BillingEndpoints.Map(api);

app.Run();
