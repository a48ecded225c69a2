// Sign-in stand-in of the web API server: codes by phone or email (printed on the server console
// instead of being sent), tickets, and the signed token the client reads its claims from.
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;

namespace Stubs.Api.Endpoints;

/// <summary>
/// Writes the tokens: long claim types as the client looks them up, the role as its JSON.
/// </summary>
public class Tokens(SecurityKey key, int minutes)
{
    public string Write(WxUser user, Role role)
    {
        var handler = new JwtSecurityTokenHandler();
        handler.OutboundClaimTypeMap.Clear();
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.Id.ToString()),
            new(ClaimTypes.Name, string.IsNullOrEmpty(user.Email) ? user.Phone : user.Email),
            new(ClaimTypes.GivenName, user.Name),
            new(ClaimTypes.Role, JsonSerializer.Serialize(role)),
        };
        if (!string.IsNullOrEmpty(user.AvatarUrl))
            claims.Add(new(ClaimTypes.Thumbprint, user.AvatarUrl));
        var token = new JwtSecurityToken(claims: claims, expires: DateTime.UtcNow.AddMinutes(minutes),
            signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256));
        return handler.WriteToken(token);
    }
}

/// <summary>Codes waiting to be entered, by phone number or email address.</summary>
public class SignInCodes : ConcurrentDictionary<string, (string Code, DateTime Until)>;

public static class SignIn
{

    public static void Map(RouteGroupBuilder api)
    {
        api.MapGet("sendsmscode", (string? phone, SignInCodes codes, ILogger<Tokens> log) =>
            Regex.IsMatch(phone ?? "", @"^1[3-9]\d{9}$") ? SendCode(codes, phone!, log) : Replies.Refuse("不是有效的手机号码。"));
        api.MapGet("sendemailcode", (string? email, SignInCodes codes, ILogger<Tokens> log) =>
            Regex.IsMatch(email ?? "", @"^[^@\s]+@[^@\s]+$") ? SendCode(codes, email!, log) : Replies.Refuse("不是有效的邮箱地址。"));
        api.MapPost("SendsmsCode", (ModelSmsCodePostModel model, SignInCodes codes, StubWxUserDb db) =>
            TicketAsync(codes, db, model.Phone, model.Code, model.ProductId, u => u.Phone == model.Phone,
                () => new WxUser { Name = model.Phone, Phone = model.Phone, Openid = "phone:" + model.Phone }));
        api.MapPost("SendEmailCode", (ModelEmailCodePostModel model, SignInCodes codes, StubWxUserDb db) =>
            TicketAsync(codes, db, model.Email, model.Code, model.ProductId, u => u.Email == model.Email,
                () => new WxUser { Name = model.Email.Split('@')[0], Email = model.Email, Openid = "email:" + model.Email }));
        api.MapGet("loginstatus", async (string? ticket, StubWxUserDb db, Tokens tokens) =>
        {
            if (!Guid.TryParse(ticket, out var id))
                return "";
            var status = await db.LoginStatuses.Include(s => s.WxUser).FirstOrDefaultAsync(s => s.Ticket == id);
            if (status is null)
                return "";
            var member = await db.GroupMembers.Include(m => m.Role)
                .FirstOrDefaultAsync(m => m.WxUserId == status.WxUserId && m.GoodsId == status.GoodsId);
            return tokens.Write(status.WxUser, member?.Role ?? await db.Roles.SingleAsync(r => r.Id == 1));
        });
    }

    static IResult SendCode(SignInCodes codes, string to, ILogger log)
    {
        var code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
        codes[to] = (code, DateTime.Now.AddMinutes(10));
        log.LogInformation("Sign-in code for {To}: {Code}", to, code);
        return Replies.Done();
    }

    static async Task<IResult> TicketAsync(SignInCodes codes, StubWxUserDb db, string to, string code, int productId,
        System.Linq.Expressions.Expression<Func<WxUser, bool>> find, Func<WxUser> create)
    {
        if (!codes.TryGetValue(to ?? "", out var sent) || sent.Code != code || sent.Until < DateTime.Now)
            return Replies.Refuse("验证码错误或已过期。");
        codes.TryRemove(to!, out _);
        var user = await db.WxUsers.FirstOrDefaultAsync(find);
        if (user is null)
        {
            user = create();
            db.WxUsers.Add(user);
            await db.SaveChangesAsync();
            db.Messages.Add(new Message
            {
                WxUserId = user.Id,
                Title = "欢迎",
                Content = "欢迎使用，请先查看新手指南。",
                Type = "success",
                Url = "help",
            });
        }
        var ticket = Guid.NewGuid();
        db.LoginStatuses.Add(new LoginStatus { WxUserId = user.Id, Ticket = ticket, GoodsId = productId });
        await db.SaveChangesAsync();
        return Replies.Done(ticket.ToString());
    }
}
