/*
 * Lets the user attach one product image, either by taking a photo or by picking a file, and shows
 * it in a card with a delete button and an upload-progress overlay. Camera asks
 * ISystemAPI.MediaCaptureAsync for a result, rejects one over its MaxSize, and pushes the accepted
 * result to the parent through ImageUrlChanged. ISystemAPI can also raise OnRequestFileInput,
 * which makes TriggerFileInputAsync set the hidden input's capture attribute and open it through
 * JS interop. A chosen file is read into a data URL by OnFileSelected and handed back via
 * SetUploadResult. The parent drives the overlay through UploadCompleted and UploadTotal, which
 * OnParametersSet turns into IsUpLoading.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using MudBlazor;
using System.Net.Http.Headers;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Base.Shared.MyComponents;

public  class MyUploadImage :ComponentBase, IDisposable
{
	[Inject]
	ISnackbar _snackbar { get; set; }

	/// <summary>
	/// Disables both action buttons and, when UploadTotal &gt; 0, shows the overlay.
	/// OnParametersSet sets it from the counters. Outside the browser, the disposable in Camera
	/// also sets it.
	/// </summary>
	private bool IsUpLoading=false;
	/// <summary>
	/// Assigned by the reference capture in the render tree, which exists only while
	/// MediaCaptureIsSupported returns true. TriggerFileInputAsync reads its Element.
	/// </summary>
	private InputFile inputFile; // 引用 <InputFile> 组件实例  
	[Inject] private IJSRuntime _jsRuntime { get; set; }

	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<global::MudBlazor.MudStack>(0);
		__builder.AddAttribute(1, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
		// The card appears only when a result exists and its ImageUrl string is not empty.
		// Clearing ImageUrl in DelteProductPicture therefore removes the whole card.
		if (ImageUrl != null && !string.IsNullOrEmpty(ImageUrl.ImageUrl))
		{
			__builder2.OpenComponent<global::MudBlazor.MudCard>(2);
			__builder2.AddComponentParameter(3, "Style", "position: relative;");
			__builder2.AddAttribute(4, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
			__builder3.OpenComponent<global::MudBlazor.MudCardHeader>(5);
			__builder3.AddAttribute(6, "CardHeaderContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
			__builder4.OpenComponent<global::MudBlazor.MudText>(7);
			__builder4.AddComponentParameter(8, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.body1));
			__builder4.AddAttribute(9, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) => {
			__builder5.AddMarkupContent(10, "产品图片");
			}
			));
			__builder4.CloseComponent();
			}
			));
			__builder3.AddAttribute(11, "CardHeaderActions", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
			__builder4.OpenComponent<global::MudBlazor.MudIconButton>(12);
			__builder4.AddComponentParameter(13, "Icon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>("<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>"));
			__builder4.AddComponentParameter(14, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Default));
			__builder4.AddComponentParameter(15, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Func<System.Threading.Tasks.Task>(DelteProductPicture))));
			__builder4.CloseComponent();
			}
			));
			__builder3.CloseComponent();
			__builder3.AddMarkupContent(16, "\r\n            ");
			__builder3.OpenComponent<global::MudBlazor.MudImage>(17);
			__builder3.AddComponentParameter(18, "Fluid", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(true));
			__builder3.AddComponentParameter(19, "Src", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(ImageUrl.ImageUrl));
			__builder3.AddComponentParameter(20, "Alt", "产品图片");
			__builder3.AddComponentParameter(21, "Elevation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Int32>(25));
			__builder3.AddComponentParameter(22, "Class", "rounded-lg");
			__builder3.CloseComponent();
			__builder3.AddMarkupContent(23, "         \r\n            ");
			__builder3.OpenComponent<global::MudBlazor.MudCardContent>(24);
			__builder3.AddAttribute(25, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
			__builder4.OpenComponent<global::MudBlazor.MudText>(26);
			__builder4.AddComponentParameter(27, "Typo", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.body2));
			__builder4.AddAttribute(28, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) => {
			__builder5.AddContent(29, ImageUrl?.FileName);
			}
			));
			__builder4.CloseComponent();
			}
			));
			__builder3.CloseComponent();
			__builder3.AddMarkupContent(30, "\r\n            ");
			__builder3.OpenComponent<global::MudBlazor.MudOverlay>(31);
			// Both conditions are required. For example, with UploadCompleted 3 and UploadTotal
			// 10, OnParametersSet makes IsUpLoading true and the overlay shows; at 10/10 it hides.
			__builder3.AddComponentParameter(32, "Visible", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(IsUpLoading && UploadTotal > 0));
			__builder3.AddComponentParameter(33, "DarkBackground", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(true));
			__builder3.AddComponentParameter(34, "Absolute", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(true));
			__builder3.AddAttribute(35, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
			__builder4.OpenComponent<global::MudBlazor.MudText>(36);
			__builder4.AddComponentParameter(37, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Secondary));
			__builder4.AddAttribute(38, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5) => {
			// With 3 of 10 done, the text is the in-progress message followed by "(3/10)". At 10
			// of 10 it is the success message followed by "(10/10)".
			__builder5.AddContent(39, ProgressText(UploadCompleted, UploadTotal));
			}
			));
			__builder4.CloseComponent();
			__builder4.AddMarkupContent(40, "\r\n                ");
			__builder4.OpenComponent<global::MudBlazor.MudProgressLinear>(41);
			__builder4.AddComponentParameter(42, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Double>(UploadCompleted));
			__builder4.AddComponentParameter(43, "Min", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Double>(0));
			// The bar runs from 0 to UploadTotal, so UploadCompleted is shown as a raw count, not
			// a percentage.
			__builder4.AddComponentParameter(44, "Max", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Double>(UploadTotal));
			__builder4.AddComponentParameter(45, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Secondary));
			__builder4.AddComponentParameter(46, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(global::MudBlazor.Size.Large));
			__builder4.AddComponentParameter(47, "Class", "my-7");
			__builder4.CloseComponent();
			}
			));
			__builder3.CloseComponent();
			}
			));
			__builder2.CloseComponent();
		}
		// The capture and browse buttons and the hidden InputFile are only rendered when the
		// service reports media capture support. Without it, inputFile is never assigned.
		if (_systempapi.MediaCaptureIsSupported())
		{
			__builder2.OpenComponent<global::MudBlazor.MudStack>(48);
			__builder2.AddComponentParameter(49, "Row", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(true));
			__builder2.AddAttribute(50, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
			__builder3.OpenComponent<global::MudBlazor.MudTooltip>(51);
			__builder3.AddComponentParameter(52, "Text", "拍照");
			__builder3.AddAttribute(53, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
			__builder4.OpenComponent<global::MudBlazor.MudFab>(54);
			__builder4.AddComponentParameter(55, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Primary));
			__builder4.AddComponentParameter(56, "StartIcon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>("<path d=\"M0 0h24v24H0z\" fill=\"none\"/><circle cx=\"12\" cy=\"12\" r=\"3.2\"/><path d=\"M9 2L7.17 4H4c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V6c0-1.1-.9-2-2-2h-3.17L15 2H9zm3 15c-2.76 0-5-2.24-5-5s2.24-5 5-5 5 2.24 5 5-2.24 5-5 5z\"/>"));
			__builder4.AddComponentParameter(57, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(IsUpLoading));
			// Camera(false) is the photo path and Camera(true) the gallery path, matching the
			// choose flag documented on Camera.
			__builder4.AddComponentParameter(58, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async (global::Microsoft.AspNetCore.Components.Web.MouseEventArgs args) => await Camera(false))));
			__builder4.CloseComponent();
			}
			));
			__builder3.CloseComponent();
			__builder3.AddMarkupContent(59, "\r\n            ");
			__builder3.OpenComponent<global::MudBlazor.MudTooltip>(60);
			__builder3.AddComponentParameter(61, "Text", "浏览");
			__builder3.AddAttribute(62, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4) => {
			__builder4.OpenComponent<global::MudBlazor.MudFab>(63);
			__builder4.AddComponentParameter(64, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Success));
			__builder4.AddComponentParameter(65, "StartIcon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>("<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M21 19V5c0-1.1-.9-2-2-2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zM8.5 13.5l2.5 3.01L14.5 12l4.5 6H5l3.5-4.5z\"/>"));
			__builder4.AddComponentParameter(66, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(IsUpLoading));
			__builder4.AddComponentParameter(67, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async (global::Microsoft.AspNetCore.Components.Web.MouseEventArgs args) => await Camera(true))));
			__builder4.CloseComponent();
			}
			));
			__builder3.CloseComponent();
			__builder3.AddMarkupContent(68, "\r\n\r\n            ");
			__builder3.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputFile>(69);
			__builder3.AddComponentParameter(70, "id", "fileInput");
			__builder3.AddComponentParameter(71, "style", "display:none");
			// Kept hidden and opened only from TriggerFileInputAsync. The accept filter limits the
			// picker to images, and the capture value comes from captureAttr, which the preceding
			// render has already applied.
			__builder3.AddComponentParameter(72, "OnChange", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>(this, new Func<global::Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs, System.Threading.Tasks.Task>(OnFileSelected))));
			__builder3.AddComponentParameter(73, "accept", "image/*");
			__builder3.AddComponentParameter(74, "capture", captureAttr);
			__builder3.AddComponentReferenceCapture(75, (__value) => {
			inputFile = (global::Microsoft.AspNetCore.Components.Forms.InputFile)__value;
			}
			);
			__builder3.CloseComponent();
			}
			));
			__builder2.CloseComponent();
		}
		// MyResult starts as an empty instance and is replaced by each Camera call. The
		// null-conditional covers MediaCaptureAsync returning null.
		if (!string.IsNullOrEmpty(MyResult?.ErrString))
		{
			__builder2.OpenComponent<global::MudBlazor.MudAlert>(76);
			__builder2.AddComponentParameter(77, "Severity", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Severity>(global::MudBlazor.Severity.Error));
			__builder2.AddAttribute(78, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder3) => {
			__builder3.AddContent(79, MyResult.ErrString);
			}
			));
			__builder2.CloseComponent();
		}
		}
		));
		__builder.CloseComponent();
	}

	/// <summary>
	/// ImageUrl and ImageUrlChanged form a two-way binding pair. The component writes ImageUrl
	/// itself in Camera and DelteProductPicture, then raises ImageUrlChanged so the parent sees the
	/// same value.
	/// </summary>
	[Parameter] public ModelMyUploadResult? ImageUrl { get; set; }
	[Parameter] public EventCallback<ModelMyUploadResult?> ImageUrlChanged { get; set; }

	[Inject] private ISystemAPI _systempapi { get; set; }

	/// <summary>
	/// Camera overwrites this on every call, so a value set by the parent only lasts until the
	/// first capture.
	/// </summary>
	[Parameter] public string UniqueFileName { get; set; } = "";

	/// <summary>
	/// Lets ISystemAPI ask this component to open its hidden file dialog, with or without the
	/// camera; Dispose detaches it again.
	/// </summary>
	protected override void OnInitialized()
	{
		// 绑定组件通信事件
		_systempapi.OnRequestFileInput += TriggerFileInputAsync;

	}

	/// <summary>
	/// The event on the injected service would otherwise keep a reference to this component after
	/// disposal and could still call TriggerFileInputAsync on it.
	/// </summary>
	public void Dispose() => _systempapi.OnRequestFileInput -= TriggerFileInputAsync;

	/// <summary>
	/// Set by the parent while an upload runs; OnParametersSet reads them to update IsUpLoading.
	/// </summary>
	[Parameter]public long UploadCompleted { get; set; }
	[Parameter]public long UploadTotal { get; set; }

    /// <summary>
    /// Non-image selections and a null file are ignored without any message. For images, the whole
    /// file is turned into a data URL result, the parent is notified with the IBrowserFile, and the
    /// result is handed to the service.
    /// </summary>
    private async Task OnFileSelected(InputFileChangeEventArgs e)
    {
        var file = e.File;

        // 只允许图片
        if (file != null && IsImageByMimeType(file))
        {
            // The whole file is read; Camera refuses one larger than the result's MaxSize (10 MB).
            using var stream = file.OpenReadStream(maxAllowedSize: file.Size);
            var buffer = new byte[file.Size];
            int read = 0;
            // ReadAsync may return fewer bytes than requested, so the loop keeps reading at the
            // offset read until the buffer is full. It stops early if the stream reports 0 bytes.
            while (read < buffer.Length)
            {
                int count = await stream.ReadAsync(buffer, read, buffer.Length - read);
                if (count == 0) break;
                read += count;
            }
            // Produces a string such as "data:image/png;base64,..." that works directly as an
            // image source. That is why it fills both FileDataUrl and ImageUrl.
            string base64 = $"data:{file.ContentType};base64,{Convert.ToBase64String(buffer)}";

            var result = new ModelMyUploadResult
            {
                FileName = file.Name,
                FileDataUrl = base64,
                ImageUrl = base64,
                FileSize=file.Size,
            };

            // 通知父组件
            await FileSelected.InvokeAsync(file);
            // Runs after the parent's FileSelected handler has completed, so the parent sees the
            // file before the service receives the result. OnFileSelected itself does not assign
            // ImageUrl.
            _systempapi?.SetUploadResult(result);
        }
    }

    /// <summary>
    /// Null leaves the capture attribute off the rendered input; "environment" asks for the rear
    /// camera.
    /// </summary>
    private string? captureAttr; // 控制 capture 属性的变量
    /// <summary>
    /// Called through ISystemAPI.OnRequestFileInput. The attribute must be re-rendered before the
    /// JS call, otherwise the dialog would open with the previous capture setting. It relies on
    /// inputFile having been captured by an earlier render.
    /// </summary>
    public async Task TriggerFileInputAsync(bool capture)
    {
		captureAttr = capture ? "environment" : null; // 设置 capture 属性
		await InvokeAsync(StateHasChanged); // 强制刷新组件以应用 capture 属性
		
		// 使用 JS 触发文件选择对话框，见JsInterop.js文件
		await _jsRuntime.InvokeVoidAsync("triggerFileInput", inputFile.Element);
    }

    /// <summary>
    /// Chooses the message by comparing current with total and always appends the counts in
    /// parentheses. It is only shown while the overlay is visible.
    /// </summary>
    private string ProgressText(long current, long total)
    {
        string progress = string.Empty;
        if (current < total)
        {
            progress = "图片上传中...";
        }
        else
        {
            progress = "图片上传成功。";
        }

        return progress + $"({(current)}/{total})";
    }
    /// <summary>
    /// Starts non-null so the render-time ErrString check has an object before the first Camera
    /// call.
    /// </summary>
    ModelMyUploadResult MyResult=new ModelMyUploadResult();
    
    /// <summary>
    /// When UploadTotal is 0 or less, the flag is left as it was, so a lock set by Camera is not
    /// cleared here. With completed 10 and total 10, it becomes false.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (UploadTotal > 0)
        {
	        IsUpLoading = UploadTotal > 0&& UploadCompleted <UploadTotal;
        }

        base.OnParametersSet();
    }

    /// <param name="choose">true:相册，false:拍照</param>
    private async Task Camera(bool choose)
    {
	    // Ignores clicks while an upload or capture is in progress, matching the disabled buttons.
	    if (IsUpLoading) return;

		#region 上锁
		// Held until Camera returns, so the buttons stay disabled while the capture runs.
		MyDisposableService? mylock = null;
		// The lock is created only when not running in the browser. In the browser, IsUpLoading is
		// left to OnParametersSet, and the using below disposes nothing.
		if (!OperatingSystem.IsBrowser())
		{

			mylock =  new MyDisposableService(value =>
	        {
		        IsUpLoading = value;

	        })
	        ;
		}
		using var _ = mylock;

		#endregion

		// Passes a different name to MediaCaptureAsync for each path and also overwrites the
		// parameter value.
		UniqueFileName = choose?"1":"";
		MyResult = await _systempapi.MediaCaptureAsync(UniqueFileName);
		// A result missing its name or data is not bound. It is still kept in MyResult so its
		// ErrString can be shown after the re-render below.
		if (MyResult != null && MyResult.FileName != null && MyResult.FileDataUrl != null)
        {

            // An oversized result is rejected before binding, and the method returns before
            // StateHasChanged. With MaxSize 10485760, the message shows 10.
            if (MyResult.FileSize > MyResult.MaxSize)
            {
                _snackbar.Add($"图片大小不能超过{MyResult.MaxSize / 1024 / 1024}M。", Severity.Error);
                return;
            }

            // ImageUrl and MyResult become the same object, so setting ImageUrl.ImageUrl also
            // changes MyResult.
            ImageUrl = MyResult;
            ImageUrl.ImageUrl = MyResult.FileDataUrl;
            await ImageUrlChanged.InvokeAsync(ImageUrl);
        }

        // Re-renders so the new card or an error alert from MyResult shows at once.
        StateHasChanged();


       
    }

    /// <summary>
    /// Raised with the chosen file in OnFileSelected and with null in DelteProductPicture, so
    /// handlers must accept null.
    /// </summary>
    [Parameter] public EventCallback<IBrowserFile> FileSelected { get; set; }
    
    /// <summary>
    /// Clears the bound image, tells the parent through ImageUrlChanged, then signals FileSelected
    /// with null. The card disappears because ImageUrl is now null.
    /// </summary>
    private async Task DelteProductPicture()
    {
	    
        ImageUrl = null;
        await ImageUrlChanged.InvokeAsync(ImageUrl);

		await FileSelected.InvokeAsync(null);

	}
	 
    #region 图片类型过滤函数

    /// <summary>
    /// Compares the content type's lowercase form against the "image/" prefix, so "IMAGE/PNG"
    /// passes and "application/pdf" does not.
    /// </summary>
    private bool IsImageByMimeType(IBrowserFile? file)
    {
        if (file == null) return false;
        return file.ContentType.ToLowerInvariant().StartsWith("image/");
    }

    #endregion
}
