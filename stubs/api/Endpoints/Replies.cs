// Part of the web API stand-in: the answers every write and delete gives.
using System.Security.Claims;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Statics;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Stubs.Api.Endpoints;

public static class Replies
{
    /// <summary>Done: an ErrMessage with an empty errMsg.</summary>
    public static IResult Done(string? userData = null) => Results.Ok(new ErrMessage { UserData = userData });

    /// <summary>Refused: still 200, with the reason in errMsg.</summary>
    public static IResult Refuse(string message) => Results.Ok(new ErrMessage { ErrMsg = message });

    /// <summary>
    /// Saves, and turns a broken unique index or a row still referred to into the texts of
    /// MySettings.
    /// </summary>
    public static async Task<IResult> SaveAsync(DbContext db)
    {
        try
        {
            return await db.SaveChangesAsync() > 0 ? Done() : Refuse(MySettings.NodataString);
        }
        catch (DbUpdateException ex) when (ex.InnerException is SqliteException { SqliteErrorCode: 19 } sql)
        {
            return Refuse(sql.Message.Contains("UNIQUE") ? MySettings.DuplicationString : MySettings.ForeignkeyFailsString);
        }
    }

    /// <summary>The signed-in user's name, written as the operator of what they change.</summary>
    public static string Operator(this ClaimsPrincipal user) => user.FindFirstValue(ClaimTypes.GivenName) ?? "SYS";

    /// <summary>The signed-in user's id in the user database.</summary>
    public static int UserId(this ClaimsPrincipal user) => int.Parse(user.FindFirstValue(ClaimTypes.NameIdentifier) ?? "0");
}
