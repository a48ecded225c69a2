using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Shared.Services.Interface;

namespace BELVIRIA.Shared.Services.Services;
/// <summary>
/// 10/01/2025(adaptado)
///
/// Nuevas consolas (.NET 8) no admiten Authentication
/// de modo que DEBO crear un proveedor
/// de estado de autenticación en mi app
/// la mantengo Almacenando el estado (token) y CLAIMPRINCIPAL
/// NOTE:
/// Este ExternalAuthStateProvider no usa ProtectedLocalStorage
/// sino ISystemAPI (SecureStorage)
///
/// WeChat:
/// el ticket de WeChat se convierte en un JSON Web Token
/// </summary>
public class ExternalAuthStateProvider : AuthenticationStateProvider
{
    /// <summary>
    /// Secure storage is the only place the sign-in state persists; the in-memory principal is
    /// rebuilt from it.
    /// </summary>
    readonly ISystemAPI _sys;
    /// <summary>
    /// Storage key for the JWT; it also serves as the authentication type of the identity, which
    /// makes that identity count as authenticated.
    /// </summary>
    const string tokenString = "token";
    private readonly IServiceProvider _provider;

    /// <summary>
    /// Estado actual
    /// </summary>
    private ClaimsPrincipal currentUser = new(new ClaimsIdentity());



    /// <summary>
    /// Proveedor de estado de autenticación basado en el token almacenado
    /// </summary>
    /// <param name="sys"></param>
    /// <param name="provider"></param>
    public ExternalAuthStateProvider(
                               ISystemAPI sys, IServiceProvider provider
                               )
    {
        _sys = sys;
        _provider = provider;
    }

    /// <summary>
    /// Returns an AuthenticationState object that describes whether
    /// there is an authenticated user, and, if so, the claims ascribed to that user.
    /// Note that Blazor's AuthenticationStateProvider isn't responsible for performing
    /// authentication (logging users in).
    ///
    /// 获取认证状态
    ///
    /// 说明认证状态都发生了改变！
    /// </summary>
    /// <returns></returns>
    public async override Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        // 获取用户
        if (await GetUserFromTokenAsync() is { } user)
        {
            // The helper always returns a principal, so this always replaces the current user;
            // with no token it becomes a principal with no identities.
            currentUser = user;
        }

        // A fresh state object is created on each call, so callers see the latest stored token.
        return new AuthenticationState(currentUser);
    }

    /// <summary>
    ///
    /// Since Blazor's AuthenticationStateProvider cannot drive the login process itself, you need to
    /// manually notify the authentication state upon the user successfully logging in, because this is what
    /// ultimately causes UI updates (e.g., displaying the user's name and link to log out) to take effect.
    ///
    /// if user logged in successfully,the ui will update
    /// </summary>
    /// <param name="token"></param>
    /// <returns>true or false</returns>
    public async Task<bool> LogInAsync(string token)
    {
        // The token must be stored before the notification, because the state task below reads it
        // back from storage.
        var succeeded = await StoreTokenAsync(token);
        if (succeeded)
        {
            // Not awaited here; the provider takes the pending task and the UI awaits it.
            var authState = CreateAuthenticationStateAsync();

            NotifyAuthenticationStateChanged(authState);

        }
        return succeeded;

    }

    /// <summary>
    /// 从存储的 JWT 获取 ClaimsPrincipal
    /// </summary>
    /// <returns></returns>
    private async Task<ClaimsPrincipal> LoginWithExternalProviderAsync()
    {
        return await GetUserFromTokenAsync();
    }
    /// <summary>
    ///  the "log out" equivalent is to remove the stored token and notify an anonymous
    /// authentication state.
    /// </summary>
    /// <returns>true or false</returns>
    public async Task<bool> LogoutAsync()
    {
        // If the token cannot be removed, the user stays signed in and the ticket is kept.
        if (await RemoveTokenAsync())
        {
            try
            {
                // Reset to anonymous before notifying, so later calls to
                // GetAuthenticationStateAsync agree with the notified state.
                currentUser = new(new ClaimsIdentity());      //注销 anonymous
                // Later requests of this session go out without the old Bearer header.
                _provider.GetRequiredService<HttpClient>().DefaultRequestHeaders.Authorization = null;
                NotifyAuthenticationStateChanged(Task.FromResult(new AuthenticationState(currentUser)));
            }
            catch { }
        }
        else
        {
            return false;
        }

        // LogOut 要是有问题就无法生成ticket 就无法解决无法登录的问题
        return await _sys.RemoveSecureStorageAsync(MySettings.Ticket);

    }
    #region 存储
    /// <summary>
    /// Saves the given token in secure storage
    /// 将给定的令牌保存在受保护的存储中
    /// </summary>
    /// <param name="token"> A JWT token obtained from the authentication service
    ///  </param>
    protected async Task<bool> StoreTokenAsync(string token)
           => await _sys.SetSecureStorageAsync(tokenString, token);


    /// <summary>
    /// Loads the JWT token from secure storage.
    /// 从存储中还原 JWT 令牌的异步操作。
    /// </summary>
    /// <note> Called by GetAuthenticationStateAsync()
    /// when the app is loaded and in use</note>
    public async Task<String> RestoreTokenAsync()
        => await _sys.GetSecureStorageAsync(tokenString);


    /// <summary>
    /// Removes the current token from secure storage
    /// </summary>
    protected async Task<bool> RemoveTokenAsync()
        => await _sys.RemoveSecureStorageAsync(tokenString);
    #endregion 存储

    /// <summary>
    /// 从存储中还原 JWT 令牌，生成 ClaimsPrincipal，
    /// 并设置 HttpClient 的 Bearer 认证头
    /// </summary>
    /// <returns></returns>
    protected async Task<ClaimsPrincipal> GetUserFromTokenAsync()
    {
        // With no stored token, this empty principal is returned, and it is not authenticated.
        var principal = new ClaimsPrincipal();

        {


            var jwt = await RestoreTokenAsync();
            // An empty or missing token yields anonymous and leaves the Authorization header
            // untouched.
            if (!string.IsNullOrEmpty(jwt) && _provider != null)
            {
                // This session's HttpClient gets the Bearer header, so its later requests carry
                // this token.
                var httpClient = _provider.GetRequiredService<HttpClient>();
                var handler = new JwtSecurityTokenHandler();
                // Only reads the token; it does not validate the signature or expiry, and a
                // malformed string throws here.
                var jwtSecurityToken = handler.ReadJwtToken(jwt);
                if (httpClient != null)
                {
                    var identity = new ClaimsIdentity(jwtSecurityToken!.Claims, tokenString);
                    principal.AddIdentity(identity);
                    httpClient.DefaultRequestHeaders.Authorization =
                       new AuthenticationHeaderValue("Bearer", jwt);
                }
                else
                {
                    throw new Exception("HttpClient is null");
                }
            }

        }
        return principal;
    }

    /// <summary>
    /// Reads the token back from storage instead of using the argument, so the claims match what
    /// was saved.
    /// </summary>
    async Task<AuthenticationState> CreateAuthenticationStateAsync()
    {

        currentUser = await LoginWithExternalProviderAsync();

        //主要是创建AuthenticationState 并会立即使用(说明)
        return new AuthenticationState(currentUser);
    }
}
