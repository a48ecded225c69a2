using Microsoft.AspNetCore.Components;

namespace BELVIRIA.Shared.Base
{
    /// <summary>
    /// Sends a signed-out visitor to the login page, carrying the current address as ReturnUrl so
    /// that RedirectToReturUrl can bring them back after sign-in.
    /// </summary>
    public class RedirectToLogin : ComponentBase
    {
        [Inject]
        private NavigationManager _nav { get; set; }

        protected override void OnInitialized()
        {
            _nav.NavigateTo($"login?ReturnUrl={Uri.EscapeDataString(_nav.ToBaseRelativePath(_nav.Uri))}");
        }
    }
}
