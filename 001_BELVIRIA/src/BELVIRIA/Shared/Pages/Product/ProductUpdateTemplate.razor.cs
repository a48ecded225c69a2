/*
 * Edits one product: a form whose inputs write straight into Model's fields, a category picker
 * built from a loaded category tree, price fields, a "marked" checkbox and an image picker. On
 * init it reads the signed-in user and loads the categories; OnParametersSet seeds the image state
 * from Model once. The parent then calls uploadimageAsync. It asks the server for a pre-signed URL
 * keyed by the user name and file name, queues the PUT on UploadManager without waiting for it,
 * writes the new image fields into Model and raises ModelChanged. The current and totalvalue
 * fields feed the progress display of MyUploadImage.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Services.Interface;

namespace BELVIRIA.Shared.Pages.Product;

public class ProductUpdateTemplate : ComponentBase
{
    [Parameter] public Models.DB.Product Model { get; set; }
    [Parameter] public EventCallback<Models.DB.Product> ModelChanged { get; set; }

    /// <summary>
    /// Top-level categories, each with its Children; null until OnInitializedAsync has loaded them,
    /// and while null the select lists no items and tofenleiString returns an empty string.
    /// </summary>
    IList<Models.DB.Category> categories;
    #region  定义uploadimage 需要的值
    /// <summary>
    /// Image state shared with MyUploadImage through ImageUrl/ImageUrlChanged; when it is null,
    /// uploadimageAsync clears the product's image fields.
    /// </summary>
    ModelMyUploadResult myUploadResult;
    long current;
    /// <summary>
    /// Set once, on the first progress report, and never reset, so later uploads reuse the first
    /// total.
    /// </summary>
    long totalvalue;
    [Inject] UploadManager UploadManager { get; set; }
    [Inject] ISnackbar _snackbar { get; set; }
    // The pre-signed PUT goes through a client of its own, without the sign-in Bearer header.
    [Inject] IHttpClientFactory httpClientFactory { get; set; }
    [Inject] Microsoft.Extensions.Configuration.IConfiguration _config { get; set; }
    [Inject] private Services.Interface.IHttpClient _http { get; set; }
    /// <summary>
    /// The file picked in MyUploadImage; when both are set, it wins over myUploadResult.FilePath as
    /// the upload source.
    /// </summary>
    IBrowserFile _selectedFile;
    #endregion

    [CascadingParameter]
    Task<AuthenticationState> authenticationState { get; set; }
    /// <summary>
    /// Its Identity name becomes the first part of the upload key.
    /// </summary>
    public System.Security.Claims.ClaimsPrincipal CurrentUser { get; set; }

    [CascadingParameter] public MainTemplete MainTemplete { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Until a Model is supplied, only the Loading placeholder at the end is rendered.
        if (Model != null)
        {
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddComponentParameter(1, "Label", "名称");
            builder.AddComponentParameter(2, "For", (Expression<Func<string>>)(() => Model.Name));
            builder.AddComponentParameter(3, "Required", true);
            builder.AddComponentParameter(4, "Immediate", true);
            builder.AddComponentParameter(5, "Value", Model.Name);
            // Edits change Model in place; ModelChanged is raised only by uploadimageAsync.
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Name = value));
            builder.CloseComponent();

            builder.OpenComponent<MudSelect<int>>(7);
            builder.AddComponentParameter(8, "Label", "分类");
            builder.AddComponentParameter(9, "For", (Expression<Func<int>>)(() => Model.CategoryId));
            builder.AddComponentParameter(10, "HelperText", "分类在基本资料中可设置");
            // Lets the closed select show the chosen category's name instead of its numeric id.
            builder.AddComponentParameter(11, "ToStringFunc", new Func<int, string>(tofenleiString));
            builder.AddComponentParameter(12, "Required", true);
            builder.AddComponentParameter(13, "Value", Model.CategoryId);
            builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<int>(this, value => Model.CategoryId = value));
            builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(selectItems =>
            {
                if (categories == null) return;
                foreach (var item in categories)
                {
                    selectItems.OpenComponent<MudSelectItem<int>>(16);
                    selectItems.AddComponentParameter(17, "Value", item.Id);
                    selectItems.AddComponentParameter(18, "ChildContent", (RenderFragment)(itemContent =>
                    {
                        itemContent.OpenComponent<MudStack>(19);
                        itemContent.AddComponentParameter(20, "Row", true);
                        itemContent.AddComponentParameter(21, "ChildContent", (RenderFragment)(stackContent =>
                        {
                            stackContent.AddContent(22, item.CategoryName);
                            stackContent.OpenComponent<MyPrice>(23);
                            stackContent.AddComponentParameter(24, "num", item.CategoryPrice);
                            stackContent.CloseComponent();
                        }));
                        itemContent.CloseComponent();
                    }));
                    selectItems.CloseComponent();

                    // Children follow directly under their parent, sorted by FullName; only one
                    // level below the top is listed.
                    foreach (var child in item.Children.OrderBy(o => o.FullName))
                    {
                        selectItems.OpenComponent<MudSelectItem<int>>(25);
                        selectItems.AddComponentParameter(26, "Value", child.Id);
                        selectItems.AddComponentParameter(27, "ChildContent", (RenderFragment)(childContent =>
                        {
                            childContent.OpenComponent<MudStack>(28);
                            childContent.AddComponentParameter(29, "Row", true);
                            childContent.AddComponentParameter(30, "ChildContent", (RenderFragment)(stackContent =>
                            {
                                stackContent.OpenComponent<MudIcon>(31);
                                stackContent.AddComponentParameter(32, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 15l-6 6-1.42-1.42L15.17 16H4V4h2v10h9.17l-3.59-3.58L13 9l6 6z\"/>");
                                stackContent.CloseComponent();
                                stackContent.AddContent(33, child.CategoryName);
                                stackContent.OpenComponent<MyPrice>(34);
                                stackContent.AddComponentParameter(35, "num", child.CategoryPrice);
                                stackContent.CloseComponent();
                            }));
                            childContent.CloseComponent();
                        }));
                        selectItems.CloseComponent();
                    }
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudNumericField<decimal>>(36);
            builder.AddComponentParameter(37, "Label", "单价");
            builder.AddComponentParameter(38, "For", (Expression<Func<decimal>>)(() => Model.Price));
            builder.AddComponentParameter(39, "Value", Model.Price);
            builder.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => Model.Price = value));
            builder.CloseComponent();

            // The second price field appears only when the settings flag is true; a missing
            // MainTemplete or settings hides it.
            if (MainTemplete?.settings?.IsShifu ?? false)
            {
                builder.OpenComponent<MudNumericField<decimal>>(41);
                builder.AddComponentParameter(42, "Label", "师傅单价");
                builder.AddComponentParameter(43, "For", (Expression<Func<decimal>>)(() => Model.Price2));
                builder.AddComponentParameter(44, "Value", Model.Price2);
                builder.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => Model.Price2 = value));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudCheckBox<bool>>(46);
            builder.AddComponentParameter(47, "Value", Model.IsMarked);
            builder.AddComponentParameter(48, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Model.IsMarked = value));
            builder.AddComponentParameter(49, "ChildContent", (RenderFragment)(checkContent => checkContent.AddMarkupContent(50, "关注")));
            builder.CloseComponent();

            builder.OpenComponent<MudDivider>(51);
            builder.CloseComponent();

            builder.OpenComponent<MyUploadImage>(52);
            builder.AddComponentParameter(53, "UniqueFileName", Model.ImageName);
            builder.AddComponentParameter(54, "UploadCompleted", current);
            builder.AddComponentParameter(55, "UploadTotal", totalvalue);
            builder.AddComponentParameter(56, "FileSelected", EventCallback.Factory.Create<IBrowserFile>(this, OnFileSelected));
            builder.AddComponentParameter(57, "ImageUrl", myUploadResult);
            builder.AddComponentParameter(58, "ImageUrlChanged", EventCallback.Factory.Create<ModelMyUploadResult>(this, value => myUploadResult = value));
            builder.CloseComponent();
            // Returns here so the Loading placeholder is not rendered under a loaded form.
            return;
        }
        builder.OpenComponent<Loading>(59);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a cascading authentication state, CurrentUser stays null, and the upload key
        // then starts with an empty name, e.g. "/photo.jpg".
        if (authenticationState != null)
        {
            var authState = await authenticationState;
            CurrentUser = authState?.User;
        }
        // Categories are loaded only once for each component instance.
        if (categories == null)
        {
            categories = await _http.GetMemoryCacheAsync<IList<Models.DB.Category>>("evtano/category");
        }
    }
    private void OnFileSelected(IBrowserFile file)
    {
        _selectedFile = file;
    }

    /// <summary>
    /// Shows the selected category's name; ids below 1 and ids not found among the top-level
    /// categories and their children give an empty string.
    /// </summary>
    private string tofenleiString(int categoryId)
    {
        if (categories == null || categoryId < 1) return string.Empty;
        // Top-level entries are searched before children, and the first entry whose Id matches
        // gives the name.
        return categories.Concat(categories.SelectMany(s => s.Children)).FirstOrDefault(f => f.Id == categoryId)?.CategoryName ?? string.Empty;
    }
    #region uploadimage
    protected override void OnParametersSet()
    {
        // Seeds the image state only while it is still null, so a later Model parameter does not
        // overwrite what the user has picked.
        if (Model != null && myUploadResult == null)
        {
            myUploadResult = new ModelMyUploadResult
            {
                ImageUrl = Model.ImageUrl,
                Thumbnail = Model.Thumbnail,
                FileName = Model.ImageName
            };
        }
    }

    /// <summary>
    /// The first call fixes the total, e.g. (1, 3) sets totalvalue 3 and current 1, and later calls
    /// only move current. Re-rendering goes through InvokeAsync so it works from any calling
    /// thread.
    /// </summary>
    private async Task showprogess(long c, long t)
    {
        if (totalvalue == 0)
        {
            totalvalue = t;
            await InvokeAsync(() =>
            {
                StateHasChanged();
            });
        }
        current = c;
        await InvokeAsync(() =>
        {
            StateHasChanged();
        });
    }
    /// <summary>
    /// Called by the parent. On every path past the null-Model check it ends by raising
    /// ModelChanged, including when nothing was uploaded.
    /// </summary>
    public async Task uploadimageAsync()
    {
        if (Model == null) return;

        if (myUploadResult != null)
        {
            // With neither a picked file nor a local path, nothing is uploaded and the image
            // fields keep their values.
            if (_selectedFile != null || !string.IsNullOrEmpty(myUploadResult.FilePath))
            {
                await showprogess(1, 3);
                string email = CurrentUser?.Identity?.Name;

                string uploadKey = email + "/" + myUploadResult.FileName;
                var tempurl = await _http.GetAsync<ErrMessage>($"api/GeneratePresignedUrl?key={Uri.EscapeDataString(uploadKey)}&productId=1");
                await showprogess(2, 3);
                // When the URL request fails, the model keeps its old image fields and only a
                // snackbar error is shown.
                if (tempurl?.IsSuccess ?? false)
                {
                    string putUrl = tempurl.RspData;
                    if (!string.IsNullOrEmpty(putUrl))
                    {
                        StreamContent content = null;
                        try
                        {
                            if (_selectedFile != null)
                            {
                                // OpenReadStream rejects a file larger than MaxSize; the catch
                                // below then clears the image fields and shows the message.
                                content = new StreamContent(_selectedFile.OpenReadStream(maxAllowedSize: myUploadResult.MaxSize));
                                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(_selectedFile.ContentType);
                            }
                            else if (!string.IsNullOrEmpty(myUploadResult.FilePath) && File.Exists(myUploadResult.FilePath))
                            {
                                // The local-file fallback sets no content type on the request.
                                content = new StreamContent(File.OpenRead(myUploadResult.FilePath));
                            }

                            if (content != null)
                            {
                                // The upload runs in the background; Model's image fields are set
                                // as soon as it is queued, and the result of the PUT is reported
                                // only through the snackbar.
                                StartUploadAsync(putUrl, content);
                                // The public URL is the configured ImageBaseUrl followed by the
                                // same key used for the upload.
                                Model.ImageUrl = _config["ImageBaseUrl"] + uploadKey;
                                // The thumbnail is the image URL with a fixed query suffix added.
                                Model.Thumbnail = Model.ImageUrl + "?imageMogr2/thumbnail/!5p";
                                Model.ImageName = myUploadResult.FileName;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Disposes a stream that was opened but not handed over to the upload
                            // task.
                            content?.Dispose();
                            Model.ImageUrl = "";
                            Model.Thumbnail = "";
                            Model.ImageName = "";
                            _snackbar.Add($"上传图片失败: {ex.Message}", Severity.Error);
                        }
                    }
                }
                else
                {
                    _snackbar.Add($"上传图片失败: {tempurl?.ErrMsg}", Severity.Error);
                }
                // Completes the progress on both the success path and the failure path.
                await showprogess(3, 3);
            }
        }
        else
        {
            // A null image state means the image was removed, so all three image fields are
            // cleared.
            Model.ImageUrl = "";
            Model.Thumbnail = "";
            Model.ImageName = "";
        }
        await ModelChanged.InvokeAsync(Model);
    }

    /// <summary>
    /// Wraps the PUT in a task for UploadManager. The task takes ownership of content and disposes
    /// it in finally whatever the outcome, and it reports failures through the snackbar without
    /// touching Model.
    /// </summary>
    private void StartUploadAsync(string putUrl, StreamContent content) =>
    this.UploadManager.AddUploadTask(async () =>
    {
        try
        {
            var response = await httpClientFactory.CreateClient().PutAsync(putUrl, content);
            if (!response.IsSuccessStatusCode)
            {
                _snackbar.Add($"上传图片失败: {response.ReasonPhrase}", Severity.Error);
            }
        }
        catch (Exception ex)
        {
            _snackbar.Add($"上传图片失败: {ex.Message}", Severity.Error);
        }
        finally
        {
            content.Dispose();
        }
    });
    #endregion
}
