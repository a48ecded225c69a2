/*
 * A two-step SMS login form: it first takes a phone number and sends a code to it, then takes the
 * six-digit code and exchanges it for a login ticket. Submit drives both steps and chooses between
 * them by isSendCode: SendCodeAsync before a code has been sent, LoginAsync after. A successful
 * send switches the form to the code field. It also starts a one-second timer that counts the
 * resend label down from 60. The code field submits by itself once six digits are typed. A
 * successful login stores the ticket and navigates away with a full reload.
 */
#nullable disable
#pragma warning disable CS1591
#pragma warning disable 1573, 467
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using MudBlazor;
using BELVIRIA.Shared.Base.Pages.Login;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;
namespace BELVIRIA.Shared.Base.Pages.Login
{
    public partial class SmsCode : ComponentBase, IDisposable
    {
        #pragma warning disable 1998
        /// <summary>
        /// The form is bound to user and receives err and issubmitting. It calls Submit on a valid
        /// submit, and RenderFormFields supplies its fields.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __Blazor.BELVIRIA.Shared.Base.Pages.Login.SmsCode.TypeInference.CreateMyEditForm_0<global::BELVIRIA.Shared.Models.Models.ModelSmsCodePostModel>(__builder, 0,
                1, user,
                2, err,
                3, issubmitting,
                4, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Forms.EditContext>(this, Submit),
                5, new bool (),
                6, new global::Microsoft.AspNetCore.Components.RenderFragment(RenderFormFields));
        }
        #pragma warning restore 1998
        private void RenderFormFields(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2)
        {
            // isSendCode is set only to true in this code, so after the first successful send the
            // form keeps showing the code field.
            if (isSendCode)
            {
                // The code field waits 500 ms after typing stops before calling
                // HandleIntervalElapsed. Its MaxLength of 6 matches the length check there.
                // Clicking the adornment calls SendCodeAsync to resend the code. The adornment
                // text shows the countdown: for example, timerCount 42 gives "重发（42）", and null
                // hides it.
                __Blazor.BELVIRIA.Shared.Base.Pages.Login.SmsCode.TypeInference.CreateMudNumericField_1<string>(__builder2, 7,
                    8, 500d,
                    9, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, HandleIntervalElapsed),
                    10, true,
                    11, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SendCodeAsync),
                    12, Adornment.End,
                    13, timerCount.HasValue ? $"重发（{timerCount}）" : null,
                    14, "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 2H4c-1.1 0-2 .9-2 2v18l4-4h14c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm0 14H5.17L4 17.17V4h16v12zM7 9h2v2H7zm8 0h2v2h-2zm-4 0h2v2h-2z\"/>",
                    15, "重发验证码",
                    16, true,
                    17, 6,
                    18, () => user.Code,
                    19, "验证码",
                    20, Variant.Outlined,
                    21, true,
                    22, user.Code,
                    23, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>(this, __value => user.Code = __value, user.Code)));
            }
            else
            {
                // The phone field uses the tel input mode, can be cleared and is bound to
                // user.Phone. It is the only field shown before a code has been sent.
                __Blazor.BELVIRIA.Shared.Base.Pages.Login.SmsCode.TypeInference.CreateMudNumericField_2<string>(__builder2, 24,
                    25, true,
                    26, true,
                    27, () => user.Phone,
                    28, InputMode.tel,
                    29, "手机号码",
                    30, Variant.Outlined,
                    31, user.Phone,
                    32, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>(this, __value => user.Phone = __value, user.Phone)));
            }
        }
        [Inject] private IConfiguration _config { get; set; }
        [Inject] private ISnackbar _snack { get; set; }
        [Inject] private NavigationManager _nav { get; set; }
        [Inject] private ISystemAPI _sys { get; set; }
        [Inject] private IHttpClient _ihttp { get; set; }

        /// <summary>
        /// This instance holds only until OnInitialized replaces it. Until then, ProductId 1
        /// applies.
        /// </summary>
        private ModelSmsCodePostModel user = new ModelSmsCodePostModel() { ProductId = 1 };
        /// <summary>
        /// loginDialog comes from a cascading value and is used only for validation in Submit. It
        /// may be null.
        /// </summary>
        [CascadingParameter] public LoginDialog loginDialog { get; set; }
        [Parameter]
        [SupplyParameterFromQuery]
        public string ReturnUrl { get; set; }

        private string err;
        private bool issubmitting = false;
        private bool isSendCode = false;
        /// <summary>
        /// timerCount holds the seconds left on the resend countdown. It is null when no countdown
        /// is running.
        /// </summary>
        private int? timerCount = null;
        private System.Threading.Timer timer = null;
        protected override void OnInitialized()
        {
            // Convert.ToInt32 turns a missing config key (null) into 0. A non-numeric value throws
            // instead.
            user = new ModelSmsCodePostModel() { ProductId = Convert.ToInt32(_config["CurrentProductId"]) };
        }
        /// <summary>
        /// Disposing stops the countdown timer, so it does not keep firing after the component is
        /// gone.
        /// </summary>
        public void Dispose()
        {
            timer?.Dispose();
        }
        /// <summary>
        /// Example: after a pause in typing, "12345" does nothing, while "123456" submits. The
        /// length check reads the bound user.Code, not debouncedText.
        /// </summary>
        async Task HandleIntervalElapsed(string debouncedText)
        {
            if (!string.IsNullOrEmpty(debouncedText) && user.Code.Length == 6)
            {
                await Submit();
            }

        }
        async Task SendCodeAsync()
        {
            // err is cleared first, so a message left from an earlier attempt is not shown again
            // below.
            err = string.Empty;
            // The phone number is escaped so that characters such as '+' reach the server intact.
            var url = "api/sendsmscode?phone=" + Uri.EscapeDataString(user.Phone) + "&productId=" + user.ProductId;
            try
            {

                // A null response fails the IsSuccess check and is reported with the network-error
                // text ("网络错误，请稍后重试。").
                var model = await _ihttp.GetAsync<ErrMessage>(url);
                if (model?.IsSuccess == true)
                {
                    // A successful send starts a 60-step countdown ticking once a second, so the
                    // resend label reads "重发（60）" down to "重发（1）". A resend replaces the timer of
                    // the earlier send.
                    isSendCode = true;
                    timerCount = 60;
                    timer?.Dispose();
                    timer = new Timer(new TimerCallback(this.handleRefreshStatus));
                    timer.Change(1000, 1000);
                }
                else
                    err = model?.ErrMsg ?? "网络错误，请稍后重试。";


            }
            catch (System.Exception ex)
            {
                err = ex.Message;
            }
            // Any error from the send, whether returned by the server or thrown, is also raised as
            // a snackbar.
            if (!string.IsNullOrEmpty(err))
            {
                _snack.Add(err, Severity.Error);

            }

        }
        /// <summary>
        /// This runs on the timer thread once a second, which is why the re-render goes through
        /// InvokeAsync.
        /// </summary>
        public async void handleRefreshStatus(object state)
        {
            // The count runs 60, 59, … 1. When it reaches 0 it becomes null, which hides the
            // label, and both timer references are disposed.
            timerCount--;
            if (timerCount == 0)
            {
                timerCount = null;


                if (state != null)
                    ((Timer)state)?.Dispose();
                timer?.Dispose();
            }

           await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// LoginAsync checks that a code was entered and exchanges it for a ticket. It signs in
        /// with that ticket and stores it, then navigates away. Every failure ends in err and a
        /// snackbar.
        /// </summary>
        async Task LoginAsync()
        {

            err = string.Empty;
            if (string.IsNullOrEmpty(user.Code))
            { err = "验证码不能为空。"; return; }
            // The whole user model (phone, code and product id) is posted. On success the server
            // returns the ticket in UserData.
            var model = await _ihttp.PostAsync<ModelSmsCodePostModel>("api/SendsmsCode", user);

            if (model != null && model.IsSuccess)
            {
                var ticket = model.UserData;
                // A successful reply with an empty ticket is treated as a wrong code
                // ("请输入正确的验证码。").
                if (string.IsNullOrEmpty(ticket))
                {
                    err = "请输入正确的验证码。";
                }
                else if (await _ihttp.LoginFromTicket(ticket))
                {
                    _snack.Add("登录成功。", Severity.Success);
                    // The ticket is stored under MySettings.Ticket, the same key the QR login
                    // writes.
                    await _sys.SetSecureStorageAsync(MySettings.Ticket, ticket);
                    // This follows the same ReturnUrl rule as the QR login. A value containing
                    // "logout" is ignored, and a resolved address outside BaseUri falls back to
                    // BaseUri.
                    if (!string.IsNullOrEmpty(ReturnUrl) && !ReturnUrl.Contains("logout"))
                    {
                        var url = _nav.ToAbsoluteUri(Uri.UnescapeDataString(ReturnUrl)).AbsoluteUri;
                        if (!url.StartsWith(_nav.BaseUri, StringComparison.OrdinalIgnoreCase))
                        {
                            url = _nav.BaseUri;
                        }
                        // forceLoad: true reloads the app from the server at the target address.
                        _nav.NavigateTo(url, forceLoad: true);
                    }
                    else
                    {
                        _nav.NavigateTo(_nav.BaseUri, forceLoad: true);
                    }
                }
                else
                {
                    // The ticket came back but signing in with it failed, so the shared failure
                    // text is used.
                    err = MySettings.FailedString;
                }
            }
            else
            {
                err = model?.ErrMsg ?? "网络错误，请稍后重试。";
            }
            if (!string.IsNullOrEmpty(err))
                _snack.Add(err, Severity.Error);

        }
        async Task Submit()
        {
            // When loginDialog is null, ValidForm() yields null rather than false, so validation
            // is skipped and the submit goes ahead.
            if (loginDialog?.ValidForm() == false)
                return;
            // A submit that arrives while another is running, for example the debounce auto-submit
            // and a manual submit together, returns here.
            if (issubmitting)
                return;
            // MyDisposableService receives a setter for issubmitting, the same flag the form is
            // given.
            using (new MyDisposableService(value => issubmitting = value))
            {
                if (!isSendCode)
                {
                    await SendCodeAsync();
                }
                else
                {
                    await LoginAsync();
                }
                // The explicit re-render shows the new stage or error once the awaited step
                // finishes.
                StateHasChanged();
            }
        }
    }
}
#pragma warning restore 1591

namespace __Blazor.BELVIRIA.Shared.Base.Pages.Login.SmsCode
{
    /// <summary>
    /// Static helpers that open a generic component, with its type argument taken from the typed
    /// values passed in. Each helper attaches its sequence-number and value pairs as named
    /// parameters.
    /// </summary>
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal static class TypeInference
    {
        /// <summary>
        /// Opens MyEditForm&lt;TModel&gt;, with TModel given by the caller as
        /// ModelSmsCodePostModel. It sets Model, ErrMsg, issubmitting and OnValidSubmit, and passes
        /// the field fragment as ChildContent.
        /// </summary>
        public static void CreateMyEditForm_0<TModel>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Object __arg0, int __seq1, global::System.Object __arg1, int __seq2, global::System.Object __arg2, int __seq3, global::System.Object __arg3, int __seq4, global::System.Object __arg4, int __seq5, global::Microsoft.AspNetCore.Components.RenderFragment __arg5)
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
        /// Opens the code field as MudNumericField&lt;T&gt;, with T taken as string from the
        /// callback, the For expression and the value. It attaches sixteen parameters covering the
        /// debounce, the adornment, validation, the label and the two-way binding.
        /// </summary>
        public static void CreateMudNumericField_1<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, System.Double __arg0, int __seq1, global::Microsoft.AspNetCore.Components.EventCallback<T> __arg1, int __seq2, System.Boolean __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs> __arg3, int __seq4, global::MudBlazor.Adornment __arg4, int __seq5, System.String __arg5, int __seq6, System.String __arg6, int __seq7, System.String __arg7, int __seq8, System.Boolean __arg8, int __seq9, System.Nullable<System.Int32> __arg9, int __seq10, global::System.Linq.Expressions.Expression<global::System.Func<T?>> __arg10, int __seq11, System.String __arg11, int __seq12, global::MudBlazor.Variant __arg12, int __seq13, System.Boolean __arg13, int __seq14, T? __arg14, int __seq15, global::Microsoft.AspNetCore.Components.EventCallback<T?> __arg15)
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
        /// Opens the phone field as MudNumericField&lt;T&gt;. It attaches eight parameters:
        /// spin-button hiding, clearing, the For expression, the input mode, the label, the variant
        /// and the Value/ValueChanged binding pair.
        /// </summary>
        public static void CreateMudNumericField_2<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, System.Boolean __arg0, int __seq1, System.Boolean __arg1, int __seq2, global::System.Linq.Expressions.Expression<global::System.Func<T?>> __arg2, int __seq3, global::MudBlazor.InputMode __arg3, int __seq4, System.String __arg4, int __seq5, global::MudBlazor.Variant __arg5, int __seq6, T? __arg6, int __seq7, global::Microsoft.AspNetCore.Components.EventCallback<T?> __arg7)
        {
        __builder.OpenComponent<global::MudBlazor.MudNumericField<T>>(seq);
        __builder.AddComponentParameter(__seq0, "HideSpinButtons", __arg0);
        __builder.AddComponentParameter(__seq1, "Clearable", __arg1);
        __builder.AddComponentParameter(__seq2, "For", __arg2);
        __builder.AddComponentParameter(__seq3, "InputMode", __arg3);
        __builder.AddComponentParameter(__seq4, "Label", __arg4);
        __builder.AddComponentParameter(__seq5, "Variant", __arg5);
        __builder.AddComponentParameter(__seq6, "Value", __arg6);
        __builder.AddComponentParameter(__seq7, "ValueChanged", __arg7);
        __builder.CloseComponent();
        }
    }
}

#pragma warning restore 1591
