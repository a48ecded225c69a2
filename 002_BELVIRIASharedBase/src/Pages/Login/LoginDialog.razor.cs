/*
 * Code-behind for the login dialog content; it holds the cascaded dialog instance, the form
 * reference and an agreement flag.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Services.Interface;
using System.Net.Http;
using System.Text.Json;
namespace BELVIRIA.Shared.Base.Pages.Login
{
    public partial class LoginDialog : ComponentBase
    {
        [CascadingParameter] private IMudDialogInstance  MudDialog { get; set; }
        public MudForm form;
        public bool IsAgree { get; set; } = false;


        /// <summary>
        /// Runs validation first, then reads IsValid; returns false when the form reference is
        /// null.
        /// </summary>
        public bool ValidForm()
        {

            form?.Validate();
            return form?.IsValid??false;
        }

        [Inject]
        private IConfiguration _config { get; set; }
    }
}
