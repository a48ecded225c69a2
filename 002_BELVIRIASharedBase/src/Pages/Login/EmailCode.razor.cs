using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MudBlazor;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Base.Pages.Login
{
    /// <summary>
    /// Two-step sign-in form: the first submit sends a code to the email address, later submits
    /// check the code. The resend countdown runs on a System.Threading.Timer, so Dispose must stop
    /// it when the page goes away.
    /// </summary>
    public class EmailCode : ComponentBase, IDisposable
    {
        private string err;
        private bool issubmitting;
        private bool isSendCode;
        private int? timerCount;
        Timer timer;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __Blazor.BELVIRIA.Shared.Base.Pages.Login.EmailCode.TypeInference.CreateMyEditForm_0(__builder, 0, 1, user, 2, err, 3, issubmitting,
                4, Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Forms.EditContext>(this, Submit),
                5, false, 6, (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
    if (isSendCode)
    {
                // Once a code has been sent, the email field is swapped for a six-digit code field
                // whose adornment resends the code. The adornment text shows the seconds left and
                // is null when no countdown runs.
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
        user = new ModelEmailCodePostModel() { ProductId = Convert.ToInt32(_config["CurrentProductId"]) };
    }


    /// <summary>
    /// Fires from the debounced code field, so a full six-character code submits without pressing
    /// the button. Shorter input waits for more typing.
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
        // The email is escaped so that characters such as '+' or '&' reach the server intact
        // rather than splitting the query string.
        string ajaxurl = "api/sendemailcode?email=" + Uri.EscapeDataString(user.Email) + "&productId=1";
        try
        {
            var resultData = await _ihttp.GetAsync<ErrMessage?>(ajaxurl);
            if (resultData?.IsSuccess == true)
            {
                // Setting isSendCode switches the form to the code step, and from then on Submit
                // calls LoginAsync. The countdown starts at 60 and ticks once a second, so the
                // resend label counts 60, 59 … 1.
                isSendCode = true;
                timerCount = 60;                         
                timer = new Timer(handleRefreshStatus);
                timer.Change(1000, 1000);
            }
            else
            {
                err = resultData?.ErrMsg ?? "发送验证码失败。";
            }
        }
        catch (Exception ex)
        {
            err = ex.Message;
        }

        // Every failure path, whether a server message, the fallback text or an exception, ends up
        // in err, so one snackbar covers them all.
        if (!string.IsNullOrEmpty(err))
        {
            _snack.Add(err, Severity.Error);
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread, so the redraw is marshalled through InvokeAsync. When the
    /// count reaches 0 it becomes null, which hides the countdown label and stops the timer.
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
        // An empty code is rejected before any request is made. The message is only set in err,
        // and no snackbar is shown.
        if (string.IsNullOrEmpty(user.Code))
        {
            err = "验证码不能为空。";
            return;
        }

        string ajaxurl = "api/SendEmailCode";
        var resultData = await _ihttp.PostAsync<ModelEmailCodePostModel?>(ajaxurl, user);
        if (resultData != null && resultData.IsSuccess)
        {
            var ticket = resultData.UserData;
            // A success response without a ticket is still treated as a wrong code.
            if (string.IsNullOrEmpty(ticket))
            {
                err = "请输入正确的验证码。";
            }
            else if (await _ihttp.LoginFromTicket(ticket))
            {
                _snack.Add("登录成功。", Severity.Success);
                // The ticket is stored only after LoginFromTicket has accepted it.
                await _sys.SetSecureStorageAsync("ticket", ticket);
                // ReturnUrl arrives escaped in the query, so it is unescaped before being resolved
                // against the base URI. A target containing "logout" is dropped so that signing in
                // never lands on a logout page.
                var returnUri = !string.IsNullOrEmpty(ReturnUrl) && !ReturnUrl.Contains("logout")
                    ? _nav.ToAbsoluteUri(Uri.UnescapeDataString(ReturnUrl))
                    : null;
                // Only a return address with the same scheme, host and port as the app is
                // followed. Anything else goes to the base URI. The navigation forces a full
                // reload so the new ticket takes effect.
                if (returnUri != null && IsSameOrigin(returnUri))
                {
                    var absoluteReturnUri = returnUri.AbsoluteUri;
                    _nav.NavigateTo(absoluteReturnUri, true);
                }
                else
                {
                    _nav.NavigateTo(_nav.BaseUri, true);
                }
            }
        }
        else
        {
            err = resultData?.ErrMsg ?? "验证码错误。";
        }
        if (!string.IsNullOrEmpty(err))
        {
            _snack.Add(err, Severity.Error);
        }
    }

    private bool IsSameOrigin(Uri uri)
    {
        return Uri.Compare(uri, new Uri(_nav.BaseUri), UriComponents.SchemeAndServer,
            UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
    }

    /// <summary>
    /// Ignores the submit while the dialog form is invalid or a submit is already running. The
    /// disposable sets issubmitting for the duration of the call and clears it when the call
    /// returns, even after an exception.
    /// </summary>
    private async Task Submit()
    {
        if (loginDialog?.ValidForm() == false)
        {
            return;
        }
        if (issubmitting)
        {
            return;
        }

        using var _ = new MyDisposableService((value) =>
        {
            issubmitting = value;
        });
        if (!isSendCode)
        {
            await SendCodeAsync();
        }
        else
        {
            await LoginAsync();
        }

        StateHasChanged();
    }
    }
}
