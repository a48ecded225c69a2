/*
 * Logs the user out when the /logout page initializes, then forces a full reload at the app's base
 * URI.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Base.Pages
{
    [Route("/logout")]
    public class Logout : ComponentBase
    {
        protected override async Task OnInitializedAsync()
        {
            // The cast requires the registered AuthenticationStateProvider to be an
            // ExternalAuthStateProvider; any other type throws InvalidCastException.
            await ((ExternalAuthStateProvider)_auth).LogoutAsync();

            _nav.NavigateTo("", forceLoad: true);
        }
        
        #region 构造函数

        [Inject]
        private AuthenticationStateProvider _auth { get; set; }
        [Inject]
        private NavigationManager _nav { get; set; }
        #endregion
    }
}
