/*
 * Posts the bound staffModel to the staff create endpoint and navigates to the staff route only
 * when the returned ErrMessage reports success; otherwise err keeps the result.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Services.Extensions;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Pages.Staff
{
    public partial class Add
    {
        [Inject] private NavigationManager _nav { get; set; }
        [Inject] private IHttpClient _http { get; set; }
        private ErrMessage err;

        bool issubmitting;
        Models.DB.Staff staffModel = new Models.DB.Staff();
        private async Task submit(EditContext editContext)
        {
            err = null;
            if (!issubmitting)
            {
                // The helper receives a setter for issubmitting, which is the flag the guard above
                // reads.
                using (new MyDisposableService(value => issubmitting = value))
                {
                    err = await _http.PostAsync("evtano/staff/create", staffModel);
                    // A null result counts as failure, so navigation is skipped.
                    if (err?.IsSuccess ?? false)
                    {
                        _nav.NavigateTo("staff");
                    }
                }
            }
        }
    }
}
