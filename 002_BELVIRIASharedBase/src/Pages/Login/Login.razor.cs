/*
 * Code-behind for a login page that opens the login dialog and later sends the browser on to a
 * return address. OpenLoginDialog reads the current viewport breakpoint to decide whether the
 * dialog fills the screen. Return takes the ReturnUrl query value, unescapes it and resolves it
 * against the app base. It follows that address only when its scheme and server match the base
 * URI, and otherwise goes to the base page.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Services.Interface;
using System.Threading.Tasks;
using System;
using System.Net.Http;

namespace BELVIRIA.Shared.Base.Pages.Login
{
    public partial class Login : ComponentBase
    {
        /// <summary>
        /// Filled from the query-string value with the same name.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public string  ReturnUrl { get; set; }
        DialogOptions options   { get; set; }
        bool isvisble { get; set; } = false;
        private void Return() 
        {
            // An empty value, or one containing "logout", sends the browser to the base page
            // instead.
            if (!string.IsNullOrEmpty(ReturnUrl) && !ReturnUrl.Contains("logout"))
            {
                // A relative value such as "%2Forders" unescapes to "/orders" and becomes an
                // absolute URI under the base address.
                var target = _nav.ToAbsoluteUri(Uri.UnescapeDataString(ReturnUrl));
                var url = IsSameOrigin(target) ? target.AbsoluteUri : _nav.BaseUri;
                // forceLoad reloads the whole page rather than routing inside the running app.
                _nav.NavigateTo(url,forceLoad:true);
            }
            else
            {
                _nav.NavigateTo(_nav.BaseUri,forceLoad:true);
            }
        }

        private bool IsSameOrigin(Uri target)
        {
            var baseUri = new Uri(_nav.BaseUri);
            // Only scheme, host and port are compared, ignoring case; a non-absolute URI never
            // matches.
            return target.IsAbsoluteUri
                && Uri.Compare(target, baseUri, UriComponents.SchemeAndServer, UriFormat.UriEscaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private async Task OpenLoginDialog()
        {
           
            var breakpoint = await _browser.GetCurrentBreakpointAsync();
            // Escape and backdrop clicks are turned off, so only the close button dismisses the
            // dialog.
            var option = new DialogOptions()
            {
                FullScreen = breakpoint == Breakpoint.Xs,
                CloseOnEscapeKey=false,
                CloseButton=true,
                BackdropClick=false,
                BackgroundClass= "my-login-back-class"
            };
            await _dialog.ShowAsync<LoginDialog>("", option);
        }

        //依赖注入
        [Inject] private IDialogService _dialog { get; set; }
        [Inject] private IBrowserViewportService _browser { get; set; }
        [Inject] private AuthenticationStateProvider _auth { get; set; }
        [Inject] private ISystemAPI _sys { get; set; }
        [Inject] private NavigationManager _nav { get; set; }
    }
}
