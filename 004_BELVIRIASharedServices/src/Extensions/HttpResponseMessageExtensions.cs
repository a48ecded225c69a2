using System.Net.Http;
using System.Text.Json;

namespace BELVIRIA.Shared.Services.Extensions;



/// <summary>
/// 請求結果の拡張
/// </summary>
public static class HttpResponseMessageExtensions
{
    /// <summary>
    /// 将HTTP请求和响应详情写入控制台，包括HTTP请求方法（GET/POST/CONNECT等），请求路径，响应状态代码和HTTP版本。
    /// </summary>
    /// <param name="response">HTTPレスポンス To write the HTTP request and response response.</param>
    /// <returns>元のHTTPレスポンス The original HTTP response.</returns>
    /// <exception cref="ArgumentNullException">パラメータ payload may be a ArgumentNullException</exception>
    public static HttpResponseMessage WriteRequestToConsole(this HttpResponseMessage response)
    {
        // Guards against a null response before any output is written.
        if (response is null)
        {
            throw new ArgumentNullException(nameof(response));
        }
        // The request can be null, so every request field below is printed with a null check.
        var request = response.RequestMessage;

        // 写入HTTP请求行 (request line)
        Console.Write($"{request?.Method} ");
        Console.Write($"{request?.RequestUri} ");
        Console.Write($"{response.StatusCode} ");
        // The version shown is the request's, not the response's.
        Console.WriteLine($"HTTP/{request?.Version}");
        return response;
    }

}
