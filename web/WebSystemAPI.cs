using System.Reflection;
using Blazored.LocalStorage;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Services.Interface;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace BELVIRIA.Web;

/// <summary>
/// The system API of the browser: preferences and secure storage live in localStorage, opening,
/// launching and sharing go through window.open (a share with neither address nor title shares
/// the current page), and a picture is chosen with the page's file input (the component that owns
/// it answers OnRequestFileInput and hands back SetUploadResult).
/// </summary>
public class WebSystemAPI(ILocalStorageService storage, IJSRuntime js, IConfiguration config, NavigationManager nav) : ISystemAPI
{
    private TaskCompletionSource<ModelMyUploadResult>? pendingCapture;

    public event Func<bool, Task>? OnRequestFileInput;

    public async Task<string> GetPreferences(string name, string defaultvalue) =>
        await storage.GetItemAsStringAsync("pref:" + name) ?? defaultvalue;

    public async Task<bool> SetPreferences(string name, string value)
    {
        await storage.SetItemAsStringAsync("pref:" + name, value);
        return true;
    }

    public async Task<string?> GetSecureStorageAsync(string name) => await storage.GetItemAsStringAsync("secure:" + name);

    public async Task<bool> SetSecureStorageAsync(string name, string value)
    {
        await storage.SetItemAsStringAsync("secure:" + name, value);
        return true;
    }

    public async Task<bool> RemoveSecureStorageAsync(string name)
    {
        await storage.RemoveItemAsync("secure:" + name);
        return true;
    }

    public bool MediaCaptureIsSupported() => true;

    /// <summary>
    /// "1" chooses a picture from the files; anything else asks for the camera.
    /// </summary>
    public async Task<ModelMyUploadResult> MediaCaptureAsync(string UniqueFileName)
    {
        if (OnRequestFileInput is null)
            return new ModelMyUploadResult { ErrString = "无法选择图片。" };
        pendingCapture = new TaskCompletionSource<ModelMyUploadResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Asked before the chooser opens, with no time limit: a chooser closed without a picture
        // answers an empty result, as a phone's picker does.
        var cancelled = js.InvokeAsync<bool>("fileChooserCancelled", CancellationToken.None, []);
        await OnRequestFileInput(UniqueFileName != "1");
        if (await cancelled)
            return new ModelMyUploadResult();
        var result = await pendingCapture.Task;
        // Browsers often give pictures one name (image.jpg), so the answer's name is made unique.
        result.FileName = $"{Guid.NewGuid():N}-{result.FileName}";
        return result;
    }

    public void SetUploadResult(ModelMyUploadResult result) => pendingCapture?.TrySetResult(result);

    public Task<bool> ShareRequst(string url, string title) =>
        OpenAsync(string.IsNullOrEmpty(url) && string.IsNullOrEmpty(title) ? nav.Uri : url);

    public Task<bool> BrowerOpenAsync(string url) => OpenAsync(url);

    public Task<bool> LancherAsync(string url) => OpenAsync(url);

    public Task<bool> TryLancherAsync(string url) => OpenAsync(url);

    public Task<string?> TryWebAuthenticator(string url) => Task.FromResult<string?>(null);

    public Task<ModelAppInfo> GetAppInfoAsync()
    {
        var assembly = Assembly.GetExecutingAssembly().GetName();
        return Task.FromResult(new ModelAppInfo
        {
            AppName = config["APPName"],
            PackageName = assembly.Name,
            VersionString = assembly.Version?.ToString(3),
            BuildString = assembly.Version?.Revision.ToString(),
        });
    }

    private async Task<bool> OpenAsync(string url)
    {
        if (string.IsNullOrEmpty(url))
            return false;
        await js.InvokeVoidAsync("open", url, "_blank");
        return true;
    }
}
