/*
 * Signs a user in with a code sent by email, in two steps tracked by the isSendCode flag. While
 * the flag is false, the form shows an email field and Submit requests a code through
 * SendCodeAsync. Once the server reports success, the flag is set, a one-second countdown starts,
 * and the form shows a code field whose adornment resends the code. From then on Submit goes to
 * LoginAsync. LoginAsync posts the model, signs in with the returned ticket, stores the ticket,
 * and reloads the app at ReturnUrl when that address is on the app's own origin, or at the base
 * address otherwise. Errors go into err, which the form shows and a snackbar repeats.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MudBlazor;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Base.Pages.Login
{
    public class EmailCode : ComponentBase, IDisposable
    {
        /// <summary>
        /// Last error text; it is cleared at the start of each send or login attempt and passed to
        /// the form as its error message.
        /// </summary>
        private string err;
        /// <summary>
        /// Guards against overlapping submits; it changes only through the callback handed to
        /// MyDisposableService in Submit.
        /// </summary>
        private bool issubmitting;
        private bool isSendCode;
        /// <summary>
        /// Seconds left on the resend countdown; null means no countdown is running, which renders
        /// no adornment text at all.
        /// </summary>
        private int? timerCount;
        /// <summary>
        /// Countdown timer; it is replaced on each successful send and disposed when the count ends
        /// or the component is disposed.
        /// </summary>
        Timer timer;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Builds the form around user; the child content picks exactly one field by
            // isSendCode, so setting that flag swaps the email field for the code field on the
            // next render.
            __Blazor.BELVIRIA.Shared.Base.Pages.Login.EmailCode.TypeInference.CreateMyEditForm_0(__builder, 0, 1, user, 2, err, 3, issubmitting,
                4, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Forms.EditContext>(this, Submit),
                5, false, 6, (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
    if (isSendCode)
    {
                // Code field: after 500 ms without typing, HandleIntervalElapsed runs and can
                // submit on its own; clicking the mail icon calls SendCodeAsync again; input is
                // capped at 6 characters.
                __Blazor.BELVIRIA.Shared.Base.Pages.Login.EmailCode.TypeInference.CreateMudNumericField_1(__builder2, 7, 8, 500d,
                    9, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, HandleIntervalElapsed),
                    10, true,
                    11, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SendCodeAsync),
                    12, Adornment.End,
                    13, !timerCount.HasValue ? null : $"重发（{timerCount}）",
                    14, "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M22 6c0-1.1-.9-2-2-2H4c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V6zm-2 0l-8 5-8-5h16zm0 12H4V8l8 5 8-5v10z\"/>", 15, "重发验证码", 16, true,
                    17, 6,
                    18, (System.Linq.Expressions.Expression<System.Func<System.String>>)(() => user.Code), 19, "验证码",
                    20, Variant.Outlined,
                    21, true,
                    22, user.Code,
                    23, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => user.Code = __value, user.Code)));
    }   
    else
    {
                // Email field bound two-way to user.Email, marked required and clearable, with the
                // email keyboard mode.
                __Blazor.BELVIRIA.Shared.Base.Pages.Login.EmailCode.TypeInference.CreateMudTextField_2(__builder2, 24, 25, true,
                    26, true, 27, (System.Linq.Expressions.Expression<System.Func<System.String>>)(() => user.Email),
                    28, InputType.Email,
                    29, InputMode.email,
                    30, "邮箱地址",
                    31, Variant.Outlined,
                    32, user.Email,
                    33, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => user.Email = __value, user.Email)));
    }
            }));
        }

    [Parameter][SupplyParameterFromQuery] public string ReturnUrl { get; set; }
    [CascadingParameter] public LoginDialog? loginDialog { get; set; }
    /// <summary>
    /// Stops the countdown so its callback no longer asks this component to re-render once the
    /// component is gone.
    /// </summary>
    public void Dispose()
    {
        timer?.Dispose();
    }

    [Inject] IConfiguration _config { get; set; } = default!;
    [Inject] ISnackbar _snack { get; set; } = default!;
    [Inject] NavigationManager _nav { get; set; } = default!;
    [Inject] ISystemAPI _sys { get; set; } = default!;
    [Inject] IHttpClient _ihttp { get; set; } = default!;
    ModelEmailCodePostModel user = new ModelEmailCodePostModel() { ProductId = 1 };


    protected override void OnInitialized()
    {
        // Replaces the default ProductId of 1 with the configured value; a missing
        // CurrentProductId gives 0 through Convert.ToInt32, and a non-numeric one throws.
        user = new ModelEmailCodePostModel() { ProductId = Convert.ToInt32(_config["CurrentProductId"]) };
    }


    /// <summary>
    /// Auto-submit for the code step: typing a sixth digit and pausing 500 ms calls Submit, which
    /// goes to LoginAsync because a code was already sent.
    /// </summary>
    private async Task HandleIntervalElapsed(string debouncedText)
    {
        if (!string.IsNullOrEmpty(debouncedText) && user.Code.Length == 6)
        {
            await Submit();
        }
    }

    private async Task SendCodeAsync()
    {
        err = string.Empty;
        // The email is escaped so characters such as + or & stay inside the query value instead of
        // splitting it.
        string ajaxurl = "api/sendemailcode?email=" + Uri.EscapeDataString(user.Email) + "&productId=" + user.ProductId;
        try
        {
            var resultData = await _ihttp.GetAsync<ErrMessage?>(ajaxurl);
            if (resultData?.IsSuccess == true)
            {
                // Setting isSendCode switches the form to the code step, and from then on Submit
                // calls LoginAsync. The countdown starts at 60 and ticks once a second, so the
                // resend label counts 60, 59 … 1. A resend replaces the timer of the earlier send.
                isSendCode = true;
                timerCount = 60;                         
                timer?.Dispose();
                timer = new Timer(handleRefreshStatus);
                timer.Change(1000, 1000);
            }
            else
            {
                // A failed or null reply falls back to a fixed message when the server gives none.
                err = resultData?.ErrMsg ?? "发送验证码失败。";
            }
        }
        catch (Exception ex)
        {
            err = ex.Message;
        }

        // Errors from the server and from exceptions both reach the snackbar here, as well as the
        // form through err.
        if (!string.IsNullOrEmpty(err))
        {
            _snack.Add(err, Severity.Error);
        }
    }

    /// <summary>
    /// Timer callback, run off the rendering context. Each tick lowers the count; when it reaches 0
    /// it is set to null to hide the label and the timer is disposed. InvokeAsync then re-renders
    /// on the component's context, so each new count shows.
    /// </summary>
    public async void handleRefreshStatus(object? state)
    {
        timerCount -= 1;

        if (timerCount == 0)
        {
            timerCount = null;
            if (state != null)
            {
                ((Timer)state).Dispose();
            }
            timer?.Dispose();
        }

        await InvokeAsync(() => StateHasChanged());
    }

    private async Task LoginAsync()
    {
        err = string.Empty;
        // A code is required before anything is posted; this early return skips the snackbar, so
        // the message appears only in the form.
        if (string.IsNullOrEmpty(user.Code))
        {
            err = "验证码不能为空。";
            return;
        }

        // The reply's UserData carries the ticket; a success reply with an empty ticket is treated
        // as a wrong code.
        var resultData = await _ihttp.PostAsync<ModelEmailCodePostModel?>("api/SendEmailCode", user);
        if (resultData != null && resultData.IsSuccess)
        {
            var ticket = resultData.UserData;
            if (string.IsNullOrEmpty(ticket))
            {
                err = "请输入正确的验证码。";
            }
            else if (await _ihttp.LoginFromTicket(ticket))
            {
                _snack.Add("登录成功。", Severity.Success);
                // The ticket is stored only after LoginFromTicket has accepted it.
                await _sys.SetSecureStorageAsync(MySettings.Ticket, ticket);
                // ReturnUrl is unescaped before being resolved, so a relative value becomes an
                // absolute address on the base; any value containing logout is not followed.
                var returnUri = !string.IsNullOrEmpty(ReturnUrl) && !ReturnUrl.Contains("logout")
                    ? _nav.ToAbsoluteUri(Uri.UnescapeDataString(ReturnUrl))
                    : null;
                // Only a target with the app's own scheme, host and port is followed; anything
                // else, or no target, loads the base address. Passing true forces a full page
                // load.
                if (returnUri != null && IsSameOrigin(returnUri))
                {
                    _nav.NavigateTo(returnUri.AbsoluteUri, true);
                }
                else
                {
                    _nav.NavigateTo(_nav.BaseUri, true);
                }
            }
            else
            {
                err = MySettings.FailedString;
            }
        }
        else
        {
            // Null or failed reply: use the server's message if present, else a fixed one.
            err = resultData?.ErrMsg ?? "验证码错误。";
        }
        if (!string.IsNullOrEmpty(err))
        {
            _snack.Add(err, Severity.Error);
        }
    }

    /// <summary>
    /// Compares only scheme, host and port, ignoring case; path and query play no part.
    /// </summary>
    private bool IsSameOrigin(Uri uri)
    {
        return Uri.Compare(uri, new Uri(_nav.BaseUri), UriComponents.SchemeAndServer,
            UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
    }

    private async Task Submit()
    {
        // Validation comes from the enclosing LoginDialog; with no dialog cascaded the check is
        // skipped.
        if (loginDialog?.ValidForm() == false)
        {
            return;
        }
        // A second click, or a debounce firing while a request is running, is dropped here.
        if (issubmitting)
        {
            return;
        }

        // issubmitting is set through this callback for the duration of the request and is passed
        // to the form on each render.
        using var _ = new MyDisposableService((value) =>
        {
            issubmitting = value;
        });
        // The same flag that picks the rendered field decides whether this submit sends a code or
        // logs in.
        if (!isSendCode)
        {
            await SendCodeAsync();
        }
        else
        {
            await LoginAsync();
        }

        // Re-renders after either step so the new err text and any switched field appear.
        StateHasChanged();
    }
    }
}

namespace __Blazor.BELVIRIA.Shared.Base.Pages.Login.EmailCode
{
    /// <summary>
    /// Builders for the generic components that EmailCode renders, written as SmsCode's are.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Opens MyEditForm&lt;TModel&gt; and sets model, error text, busy flag, valid-submit
        /// callback and child content at the sequence numbers the caller supplies.
        /// </summary>
        public static void CreateMyEditForm_0<TModel>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, TModel __arg0, int __seq1, string __arg1, int __seq2, bool __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Forms.EditContext> __arg3, int __seq4, bool __arg4, int __seq5, global::Microsoft.AspNetCore.Components.RenderFragment __arg5)
        {
        __builder.OpenComponent<global::BELVIRIA.Shared.Base.Shared.MyComponents.MyEditForm<TModel>>(seq);
        __builder.AddComponentParameter(__seq0, "Model", __arg0);
        __builder.AddComponentParameter(__seq1, "ErrMsg", __arg1);
        __builder.AddComponentParameter(__seq2, "issubmitting", __arg2);
        __builder.AddComponentParameter(__seq3, "OnValidSubmit", __arg3);
        __builder.AddAttribute(__seq5, "ChildContent", __arg5);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Sets each MudNumericField parameter at its own caller-supplied sequence number, in the
        /// same order the call lists them.
        /// </summary>
        public static void CreateMudNumericField_1<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, System.Double __arg0, int __seq1, global::Microsoft.AspNetCore.Components.EventCallback<T> __arg1, int __seq2, System.Boolean __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs> __arg3, int __seq4, global::MudBlazor.Adornment __arg4, int __seq5, System.String __arg5, int __seq6, System.String __arg6, int __seq7, System.String __arg7, int __seq8, System.Boolean __arg8, int __seq9, System.Nullable<System.Int32> __arg9, int __seq10, global::System.Linq.Expressions.Expression<global::System.Func<T>> __arg10, int __seq11, System.String __arg11, int __seq12, global::MudBlazor.Variant __arg12, int __seq13, System.Boolean __arg13, int __seq14, T __arg14, int __seq15, global::Microsoft.AspNetCore.Components.EventCallback<T> __arg15)
        {
        __builder.OpenComponent<global::MudBlazor.MudNumericField<T>>(seq);
        __builder.AddComponentParameter(__seq0, "DebounceInterval", __arg0);
        __builder.AddComponentParameter(__seq1, "OnDebounceIntervalElapsed", __arg1);
        __builder.AddComponentParameter(__seq2, "Immediate", __arg2);
        __builder.AddComponentParameter(__seq3, "OnAdornmentClick", __arg3);
        __builder.AddComponentParameter(__seq4, "Adornment", __arg4);
        __builder.AddComponentParameter(__seq5, "AdornmentText", __arg5);
        __builder.AddComponentParameter(__seq6, "AdornmentIcon", __arg6);
        __builder.AddComponentParameter(__seq7, "AdornmentAriaLabel", __arg7);
        __builder.AddComponentParameter(__seq8, "Required", __arg8);
        __builder.AddComponentParameter(__seq9, "MaxLength", __arg9);
        __builder.AddComponentParameter(__seq10, "For", __arg10);
        __builder.AddComponentParameter(__seq11, "Label", __arg11);
        __builder.AddComponentParameter(__seq12, "Variant", __arg12);
        __builder.AddComponentParameter(__seq13, "HideSpinButtons", __arg13);
        __builder.AddComponentParameter(__seq14, "Value", __arg14);
        __builder.AddComponentParameter(__seq15, "ValueChanged", __arg15);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Same pattern for MudTextField: required, clearable, binding expression, input type and
        /// mode, label, variant, value and change callback.
        /// </summary>
        public static void CreateMudTextField_2<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, System.Boolean __arg0, int __seq1, System.Boolean __arg1, int __seq2, global::System.Linq.Expressions.Expression<global::System.Func<T>> __arg2, int __seq3, global::MudBlazor.InputType __arg3, int __seq4, global::MudBlazor.InputMode __arg4, int __seq5, System.String __arg5, int __seq6, global::MudBlazor.Variant __arg6, int __seq7, T __arg7, int __seq8, global::Microsoft.AspNetCore.Components.EventCallback<T> __arg8)
        {
        __builder.OpenComponent<global::MudBlazor.MudTextField<T>>(seq);
        __builder.AddComponentParameter(__seq0, "Required", __arg0);
        __builder.AddComponentParameter(__seq1, "Clearable", __arg1);
        __builder.AddComponentParameter(__seq2, "For", __arg2);
        __builder.AddComponentParameter(__seq3, "InputType", __arg3);
        __builder.AddComponentParameter(__seq4, "InputMode", __arg4);
        __builder.AddComponentParameter(__seq5, "Label", __arg5);
        __builder.AddComponentParameter(__seq6, "Variant", __arg6);
        __builder.AddComponentParameter(__seq7, "Value", __arg7);
        __builder.AddComponentParameter(__seq8, "ValueChanged", __arg8);
        __builder.CloseComponent();
        }
    }
}
