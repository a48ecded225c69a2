/*
 * Shows a WeChat login QR code and polls the server once a second until the code has been used,
 * then signs the user in and navigates away. RefreshQR makes a fresh Ticket and asks api/getqr for
 * a code tied to that ticket and the configured product id. Once it has a code, it starts the
 * timer. On each tick, handleLoginStatus asks api/loginstatus whether that Ticket has logged in.
 * The render picks its state from loginProgessing, err and LoginImgUrl. IniTimer, the tick handler
 * and Dispose share the one timer field, and each refresh replaces the timer.
 */
#nullable disable
#pragma warning disable CS1591
#pragma warning disable 1573, 467
using System;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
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
    public partial class QrScan : ComponentBase, IDisposable
    {
        #pragma warning disable 1998
        /// <summary>
        /// The checks run in order of precedence: a login in progress outranks an error, and an
        /// error outranks the wait for the first code. The instruction text after the branches is
        /// drawn in every state.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (loginProgessing) {
                __builder.OpenComponent<Loading>(0);
                __builder.CloseComponent();
            } else if (!string.IsNullOrEmpty(err)) {
                // An error shows its message together with a refresh ("刷新") button. That button is
                // the way out of the error state, because RefreshQR clears err before it fetches
                // again.
                __builder.OpenComponent<global::MudBlazor.MudAlert>(1);
                __builder.AddAttribute(2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
                    __builder2.AddContent(3, err);
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(4, "\r\n        ");
                __builder.OpenComponent<global::MudBlazor.MudButton>(5);
                __builder.AddComponentParameter(6, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, RefreshQR)));
                __builder.AddAttribute(7, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
                    __builder2.AddMarkupContent(8, "刷新");
                }
                ));
                __builder.CloseComponent();
            } else if (LoginImgUrl == null) {
                // LoginImgUrl is null only until the first RefreshQR finishes. After that it holds
                // either a URL or an empty string, so this spinner appears only while the page
                // first opens.
                __builder.OpenComponent<Loading>(9);
                __builder.CloseComponent();
            } else {
                __builder.OpenComponent<global::MudBlazor.MudText>(10);
                __builder.AddComponentParameter(11, "Align", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Align>(Align.Center));
                __builder.AddAttribute(12, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
                    __builder2.OpenComponent<global::MudBlazor.MudImage>(13);
                    __builder2.AddComponentParameter(14, "Src", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>(LoginImgUrl));
                    // Tapping the image also fetches a new code under a new ticket, and the
                    // polling restarts on that ticket.
                    __builder2.AddComponentParameter(15, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, RefreshQR));
                    __builder2.AddComponentParameter(16, "Fluid", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(true));
                    __builder2.CloseComponent();
                }
                ));
                __builder.CloseComponent();
            }
            __builder.OpenComponent<global::MudBlazor.MudText>(17);
            __builder.AddComponentParameter(18, "Align", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Align>(Align.Center));
            __builder.AddAttribute(19, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
                // The text asks the user to scan with WeChat and follow the official account, and
                // says a screenshot of the code can be scanned.
                __builder2.AddMarkupContent(20, "请用微信扫码关注公众号，可截图扫码。");
            }
            ));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998
        [Inject] private IConfiguration _config { get; set; }
        [Inject] private ISystemAPI _sys { get; set; }
        [Inject] private AuthenticationStateProvider _auth { get; set; }
        [Inject] private ISnackbar _snackbar { get; set; }
        [Inject] private HttpClient http { get; set; }
        [Inject] private NavigationManager _nav { get; set; }

        /// <summary>
        /// Ticket identifies this login attempt to both api/getqr and api/loginstatus. RefreshQR
        /// replaces it, so the polling asks about the newest code.
        /// </summary>
        public Guid Ticket { get; set; } = Guid.NewGuid();

        /// <summary>
        /// ReturnUrl is read from the query string. It is used only after a successful login, and
        /// only if it resolves to a URL under BaseUri.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public string ReturnUrl { get; set; }

        private Timer _timer = null;
        /// <summary>
        /// ishanding keeps timer ticks from overlapping. A tick that fires while an earlier request
        /// is still awaiting does nothing.
        /// </summary>
        private bool ishanding = false;
        /// <summary>
        /// loginProgessing is true while the login steps run. It blocks a second login and switches
        /// the page to the spinner.
        /// </summary>
        private bool loginProgessing = false;
        private string err;
        /// <summary>
        /// LoginImgUrl is null before the first fetch, an empty string after a fetch that produced
        /// no code, and otherwise the image address.
        /// </summary>
        private string LoginImgUrl;
        void IniTimer(int dueTime)
        {
            // With this constructor the timer passes itself as the callback state, which is why
            // handleLoginStatus can cast state back to Timer. The timer of an earlier call is
            // stopped first, so only the current code is polled.
            _timer?.Dispose();
            _timer = new Timer(new TimerCallback(handleLoginStatus));
            _timer.Change(dueTime, dueTime);
        }

        protected override async Task OnInitializedAsync()
        {

           // The first code is fetched as the component initialises. Polling cannot start before
           // this, because the timer is created only once a code exists.
           await RefreshQR();
        }
        /// <summary>
        /// Dispose stops the polling. It is called when the component is removed, when a login is
        /// detected and when a fetch throws.
        /// </summary>
        public void Dispose()
        {
            _timer?.Dispose();
        }
        /// <summary>
        /// The method is async void because TimerCallback returns void. Any exception inside the
        /// try becomes err rather than escaping to the timer thread.
        /// </summary>
        public async void handleLoginStatus(object state)
        {
            if (!ishanding)
            {
                Console.WriteLine("handleLoginStatus");
                // MyDisposableService is handed a setter for ishanding, and the skip check above
                // relies on that flag covering the awaited request.
                using (new MyDisposableService(value => this.ishanding = value))
                {
                    try
                    {
                        // An empty response means the ticket has not been used yet. The tick then
                        // ends and the next tick asks again.
                        var responseJson = await http.GetStringAsync($"api/loginstatus?ticket={Ticket}");
                        if (!string.IsNullOrEmpty(responseJson))
                        {
                            // A tick that also gets a response while a login is already running
                            // returns here, so the login steps run once.
                            if (this.loginProgessing)
                            {
                                return;
                            }
                            using (new MyDisposableService(value => this.loginProgessing = value))
                            {
                                // On the timer thread, so the spinner is drawn through InvokeAsync.
                                await InvokeAsync(StateHasChanged);
                                await _sys.SetSecureStorageAsync(MySettings.Ticket, this.Ticket.ToString());
                                _snackbar.Add("登录成功。", Severity.Success);
                                // The timer passed in as state and the field timer are both
                                // stopped before the slow login call. This keeps a later tick from
                                // reaching the login steps again.
                                if (state != null)
                                {
                                    ((Timer)state).Dispose();
                                }
                                Dispose();
                                // The raw response body is passed to LogInAsync. The cast requires
                                // the registered AuthenticationStateProvider to be an
                                // ExternalAuthStateProvider.
                                if (await ((ExternalAuthStateProvider)_auth).LogInAsync(responseJson))
                                {
                                    // Example: a ReturnUrl of "orders%2F5" unescapes to "orders/5"
                                    // and resolves under BaseUri, so it is kept. An absolute
                                    // address on another host fails the prefix check and is
                                    // replaced by BaseUri. Any value containing "logout" goes
                                    // straight to BaseUri.
                                    if (!string.IsNullOrEmpty(ReturnUrl) && !ReturnUrl.Contains("logout"))
                                    {
                                        var url = _nav.ToAbsoluteUri(Uri.UnescapeDataString(ReturnUrl)).AbsoluteUri;
                                        if (!url.StartsWith(_nav.BaseUri, StringComparison.OrdinalIgnoreCase))
                                        {
                                            url = _nav.BaseUri;
                                        }
                                        // forceLoad and replace are both false, so navigation
                                        // stays inside the running app and adds a history entry.
                                        _nav.NavigateTo(url, false,false);
                                    }
                                    else
                                    {
                                        _nav.NavigateTo(_nav.BaseUri, false,false);
                                    }
                                }
                                else
                                {
                                    // err is normally null at this point, so the shared
                                    // FailedString text is what appears.
                                    _snackbar.Add(err ?? MySettings.FailedString, Severity.Error);
                                    _nav.NavigateTo(_nav.BaseUri, false,false);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Setting err replaces the code with the alert and refresh button on the
                        // next render.
                        err = ex.Message;
                        await InvokeAsync(StateHasChanged);
                    }
                }
            }

        }




        /// <summary>
        /// RefreshQR stores the resulting address in LoginImgUrl and also returns it. The address
        /// is empty when no code was obtained.
        /// </summary>
        async Task<string> RefreshQR()
        {
            var url = string.Empty;
            // A new fetch clears the error of an earlier one, so a success shows the new code.
            err = null;
            try
            {
                var productId = _config["CurrentProductId"];
                // Each refresh gets a new ticket, so a login through an older code is no longer
                // polled for.
                Ticket = Guid.NewGuid();
                string[] parts = { Ticket.ToString(), productId };
                // The ticket and product id are joined as "{ticket}!{productId}" and URL-encoded
                // into a single query value.
                var idString = System.Net.WebUtility.UrlEncode(string.Join("!", parts));
                var model = await http.GetFromJsonAsync<ErrMessage>(
                "api/getqr?idstring=" + idString);
                // ErrCode 0 means success. Any other code, or a null body, leaves url empty and
                // starts no timer.
                if (model!= null && model.ErrCode == 0)
                {
                    // RspData must be JSON text with a string "ticket" property. If it is not,
                    // parsing throws and the catch below records the message.
                    var json = System.Text.Json.JsonDocument.Parse(Convert.ToString(model.RspData));
                    url = "https://mp.weixin.qq.com/cgi-bin/showqrcode?ticket=" + json.RootElement.GetProperty("ticket").GetString();

                    // The timer polls every 1000 ms, with its first tick after one second.
                    IniTimer(1000);
                }
            }
            catch (Exception ex)
            {

                // When a fetch throws, polling of the previous ticket stops too, because no code
                // is shown any more.
                err = ex.Message; Dispose();
            }
            // This assignment runs on failure as well, so LoginImgUrl becomes an empty string
            // rather than staying null.
            LoginImgUrl = url;
            return url;
        }

    }
}
#pragma warning restore 1591
