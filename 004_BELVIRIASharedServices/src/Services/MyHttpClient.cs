using System;
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;

using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.CircuitBreaker;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Shared.Services.Interface;

namespace BELVIRIA.Shared.Services.Services;

/// <summary>
/// 2025/10/12
///
/// NOTE:
/// 友情提示：将我的HttpClient包装到IHttpClient
///  目的是不对httpclient赋予过多的权限
///  如使用BearerAuthentication DefaultRequestHeaders
///  我担心将Authorization 直接写看有后门
///
///
///  1. 增加Polly 401错误处理--请求增加30秒 Timeout使用策略
///  2. Polly 401错误处理--ExponentialBackoff 策略
///  3. Polly 401错误处理--Without Token generated new Token
///  as request to check Token availble
///
/// </summary>
public class MyHttpClient : IHttpClient
{
    /// <summary>
    /// This session's instance; its default headers are set by the auth provider.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly ISystemAPI _systemAPI;
    private readonly AuthenticationStateProvider _AuthenticationStateProvider;
    private readonly IMemoryCache _cache;
    private readonly ILogger<MyHttpClient> _logger;

    /// <summary>
    /// Polly 策略を定義 (Define Polly Policy)
    /// 过于复杂不是一下子理解了，不再深究已经够用
    /// </summary>
    ///
    ///
    private readonly ResiliencePipeline<HttpResponseMessage> _resiliencePipeline;
    /// <summary>
    /// Per-execution flag set when a refresh fails, so the retry does not repeat a request that
    /// will surely get 401 again.
    /// </summary>
    private static readonly ResiliencePropertyKey<bool> StopRetryKey = new("StopRetry");
    /// <summary>
    /// Token更新异常问题
    /// 当前捕获401会多次重复更新Token,实际上第一次没有成功,这里堵住第二次否则又抛401异常
    /// </summary>
    private TaskCompletionSource<bool>? _refreshTokenTcs;
    private readonly object _refreshTokenLock = new();

    /// <summary>
    /// HttpClient:Http Request
    /// ISystemAPI:System API(Online OR local access)
    /// AuthenticationStateProvider:
    /// when Login status changed check Authentication
    /// </summary>
    /// <param name="httpClient"></param>
    /// <param name="systemAPI"></param>
    /// <param name="authenticationStateProvider"></param>
    public MyHttpClient(
        HttpClient httpClient,
        ISystemAPI systemAPI, AuthenticationStateProvider authenticationStateProvider,
        IMemoryCache cache,
        ILogger<MyHttpClient> logger)
    {
        _httpClient = httpClient;
        _systemAPI = systemAPI;
        _AuthenticationStateProvider = authenticationStateProvider;
        _cache = cache;
        _logger = logger;

        //リトライポリシー (Retry policy)
        _resiliencePipeline = new ResiliencePipelineBuilder<HttpResponseMessage>()
            .AddRetry(new Polly.Retry.RetryStrategyOptions<HttpResponseMessage>
            {
                MaxRetryAttempts = 2,
                ShouldHandle = args =>
                {
                    // Checked before the status, so a failed refresh ends the retries even on a
                    // later 401.
                    if (args.Context.Properties.TryGetValue(StopRetryKey, out var stopRetry) && stopRetry)
                    {
                        return ValueTask.FromResult(false);
                    }
                    var result = args.Outcome.Result?.StatusCode == HttpStatusCode.Unauthorized;
                    return ValueTask.FromResult(result);
                },
                Delay = TimeSpan.FromSeconds(1),
                BackoffType = Polly.DelayBackoffType.Exponential,
                UseJitter = true,
                OnRetry = async args =>
                {
                    // The refresh runs before the delayed retry, so the retry goes out with the
                    // new Bearer header.
                    if (args.Outcome.Result?.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        if (await RefreshTokenOnceAsync())
                        {
                            _logger.LogInformation("Token refreshed successfully.");
                        }
                        else
                        {
                            _logger.LogWarning("Token refresh failed, will not retry again.");
                            //上下文Context传递用来增加重试条件，目前其它地方没有使用该参数
                            args.Context.Properties.Set(StopRetryKey, true);
                        }
                        _logger.LogWarning("Retrying request due to 401 error. Attempt {AttemptNumber}", args.AttemptNumber);
                    }
                }
            })
            .AddTimeout(TimeSpan.FromSeconds(30))
            .Build();
    }


    // Token更新中に　呼ばれた　場合は　同じ　更新結果を　待つ
    private async Task<bool> RefreshTokenOnceAsync()
    {
        // Single-flight: the first caller does the refresh and concurrent callers await the same
        // result.
        TaskCompletionSource<bool> tcs;
        bool isOwner = false;
        lock (_refreshTokenLock)
        {
            if (_refreshTokenTcs is null)
            {
                // Continuations run asynchronously, so waiters do not resume inline inside the
                // owner's completion call.
                _refreshTokenTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                tcs = _refreshTokenTcs;
                isOwner = true;
            }
            else
            {
                tcs = _refreshTokenTcs;
            }
        }

        if (!isOwner)
        {
            // Waiters see the owner's exception rethrown, while the owner itself returns false.
            return await tcs.Task;
        }

        try
        {
            var refreshed = await LoginFromTicket();
            tcs.TrySetResult(refreshed);
            return refreshed;
        }
        catch (Exception ex)
        {
            tcs.TrySetException(ex);
            return false;
        }
        finally
        {
            lock (_refreshTokenLock)
            {
                // Clears the slot only if it still holds this attempt, so the next 401 after
                // completion starts a new refresh.
                if (_refreshTokenTcs == tcs)
                {
                    _refreshTokenTcs = null;
                }
            }
        }
    }
    /// <summary>
    /// 统一处理 HTTP 请求并返回 JSON 结果 (Unified HTTP request and return error message or valid JSON result)
    /// Polly 錯誤.戦略
    /// </summary>
    /// <typeparam name="T">戻り値の型 thetype to be returned</typeparam>
    /// <param name="requestFunc">HTTP リクエストを実行する関数 Banch request with Polly policy</param>
    /// <returns>デシリアライズされた結果 Deserialized result</returns>
    public async Task<T> HandleRequestAsync<T>(Func<Task<HttpResponseMessage>> requestFunc)
        where T : class
    {
        try
        {
            //RetryWithTokenPolicy(Polly)
            HttpResponseMessage response = await _resiliencePipeline.ExecuteAsync(async ct => await requestFunc().WaitAsync(ct)).ConfigureAwait(true);

            // A final non-success status is thrown here and caught below as an
            // HttpRequestException.
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();
            if (typeof(T) == typeof(string))
            {
                // A raw string body is returned as is, because it is not JSON.
                return content as T;//无法ReadFromJsonAsync<string>
            }
            // An empty body yields null rather than a JSON parse error.
            if (string.IsNullOrWhiteSpace(content))
            {
                _logger.LogWarning("空内容");
                // With default, a reference type T is null, so callers must handle null on empty
                // or failed responses.
                return default;
            }
            return await response.Content.ReadFromJsonAsync<T>().ConfigureAwait(true);
        }
        //JSON 解析失败 return Error Message
        catch (System.Text.Json.JsonException jex)
        {
            _logger.LogError(jex, "JSON 解析错误，内容可能不是有效的 JSON 格式");
            // Only when T is ErrMessage does a failure carry its message; every other T gets null.
            if (typeof(T) == typeof(ErrMessage))
            {
                return new ErrMessage { ErrMsg = jex.Message } as T;
            }
            return default;
        }
        //捕获所有网络错误 Return Error Message
        catch (HttpRequestException httpEx)
        {
            _logger.LogError(httpEx, "HTTP 请求错误，可能是网络问题或服务不可用");
            if (typeof(T) == typeof(ErrMessage))
            {
                return new ErrMessage { ErrMsg = httpEx.Message } as T;
            }
            return default;
        }
        //捕获其他异常 Return Error Message
        catch (Exception ex)
        {
            _logger.LogError(ex, "HTTP 请求发生异常");
            if (typeof(T) == typeof(ErrMessage))
            {
                return new ErrMessage { ErrMsg = ex.Message } as T;
            }
            return default;
        }
    }

    /// <summary>
    /// GET request handled by HandleRequestAsync with the Polly resilience pipeline.
    /// 异常在HandleRequestAsync中捕获
    /// </summary>
    /// <param name="url"></param>
    /// <returns>NULL or result</returns>

    public async Task<T> GetAsync<T>(string url, CancellationToken? token = null) where T : class
    {
        _logger.LogInformation("GetAsync url:{url}", url);

        // A null token becomes CancellationToken.None, so the call cannot be cancelled.
        return await HandleRequestAsync<T>(() => _httpClient.GetAsync(url, token ?? CancellationToken.None));
    }

    public async Task<ErrMessage> PutAsync<T>(string url, T value) where T : class
    {
        _logger.LogInformation("PutAsync url:{url}", url);
        // The response body is read as an ErrMessage, and null means the call failed or the body
        // was empty.
        return await HandleRequestAsync<ErrMessage>(() => _httpClient.PutAsJsonAsync(url, value));
    }

    public async Task<ErrMessage> PostAsync<T>(string url, T value) where T : class
    {
        _logger.LogInformation("PostAsync url:{url}", url);
        return await HandleRequestAsync<ErrMessage>(() => _httpClient.PostAsJsonAsync(url, value));
    }

    public async Task<ErrMessage> DeleteAsync(string url)
    {
        _logger.LogInformation("DeleteAsync url:{url}", url);
        return await HandleRequestAsync<ErrMessage>(() => _httpClient.DeleteAsync(url));
    }


    /// <summary>
    /// From Ticket try to get a token from the web api
    /// Request URI is api/loginstatus
    /// if successful, the token is stored and the authentication state is updated,
    /// otherwise the user is logged out
    ///
    ///标准化的流程：ticket->token
    //进行身份登录： login与logout是相反的穿值方式
    /// </summary>
    public async Task<bool> LoginFromTicket(string? ticket = null)
    {
        try
        {
            if (string.IsNullOrEmpty(ticket))
            {
                // Falls back to the stored ticket when none is passed in.
                ticket = await _systemAPI.GetSecureStorageAsync(MySettings.Ticket);
            }
            // Logs only whether a ticket exists, never the ticket itself.
            _logger.LogInformation("LoginFromTicket ticket found:{hasTicket}", !string.IsNullOrEmpty(ticket));
            if (!string.IsNullOrEmpty(ticket))
            {
                //先检测token当前状态
                var jwt = await _httpClient.GetStringAsync($"api/loginstatus?ticket={ticket}");
                if (!string.IsNullOrEmpty(jwt))
                {
                    _logger.LogInformation("LoginFromTicket token received");
                    // Needs ExternalAuthStateProvider to be the registered provider; any other
                    // type throws, and the catch then leads to logout.
                    if (await ((ExternalAuthStateProvider)_AuthenticationStateProvider).LogInAsync(jwt))
                    {
                        return true;
                    }
                }
                else
                {
                    _logger.LogWarning("LoginFromTicket token is null or empty");
                }

            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while logging in from ticket.");
        }
        // Every failure path, including a missing ticket, signs out and removes the stored ticket.
        await ((ExternalAuthStateProvider)_AuthenticationStateProvider).LogoutAsync();
        return false;
    }

    public async ValueTask<T?> GetMemoryCacheAsync<T>(string url, CancellationToken? token = null)
        where T : class
    {
        // The key is the URL, so two URLs returning the same T keep their own entries.
        // 缓存中无数据则请求获取
        if (!_cache.TryGetValue(url, out T? state))
        {
            state = await GetAsync<T>(url, token).ConfigureAwait(true);
            if (state != null)
            {
                // Nulls and empty collections are never cached, so they trigger a new request on
                // each call.
                SetMemoryCache(state, url);
            }
        }

        return state;
    }

    public void SetMemoryCache<T>(T value, string url) where T : class
    {
        if (value == null) return;
        // A string is IEnumerable, so it is excluded; a non-empty string is cached like any
        // object.
        if (value is System.Collections.IEnumerable iet &&
           value.GetType() != typeof(string))
        {
            bool hasItem = false;
            foreach (var i in iet)
            {
                hasItem = true;
                break;
            }
            if (!hasItem) return;
        }

        // A 30-minute absolute expiry; it is not extended by reads.
        var cacheOptions = new MemoryCacheEntryOptions().SetAbsoluteExpiration(TimeSpan.FromMinutes(30));
        _cache.Set(url, value, cacheOptions);
    }
}
