using BELVIRIA.Shared.Models.Models;

namespace BELVIRIA.Shared.Services.Interface;

/// <summary>
/// 2025/10/12
///
/// 我担心将HttpClient内部有直接影响权限的问题很危险:权限问题！！！
/// 故而以IHttpClient包装自己的HttpClient,
///
///Refer to MyHttpClient Notes
///This is used by login handling from ticket for current status and keep the access authentication to api resource
/// 自定义HttpClient的Get post put delete请求
///
/// NOTE:
///  Reading data from Memory cache instead of request webapi
///  via GetMemoryCacheAsync/SetMemoryCache
/// </summary>
public interface IHttpClient
{
    /// <summary>
    /// A null result means the request failed or returned an empty body; see the handling in
    /// MyHttpClient.
    /// </summary>
    Task<T?> GetAsync<T>(string url, CancellationToken? token = null) where T : class;
    /// <summary>
    /// Without a ticket argument, the ticket in secure storage is used, and on failure the user is
    /// signed out.
    /// </summary>
    Task<bool> LoginFromTicket(string? ticket = null);

    /// <summary>
    /// Caching is keyed by the url, which is also the address fetched.
    /// </summary>
    ValueTask<T?> GetMemoryCacheAsync<T>(string url, CancellationToken? token =null) where T : class;

    /// <summary>
    /// Ignores null values and empty collections.
    /// </summary>
    void SetMemoryCache<T>(T value, string url) where T : class;
    Task<ErrMessage?> PutAsync<T>(string url, T value) where T : class;
    Task<ErrMessage?> PostAsync<T>(string url, T value) where T : class;
    Task<ErrMessage?> DeleteAsync(string url);
}
