/*
 * Adds a piece record for a staff member. The optional staff name from the route pre-fills the
 * form model, and submit posts that model to evtano/piece/create. On success, the model is cached
 * in local storage under the staff name, and the page then navigates to that staff member's record
 * for the chosen date. The err field keeps the last response, and issubmitting blocks overlapping
 * submits.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Pages.Piece
{
    [Route("/piece/add/{staffName?}")]
    public partial class Add
    {
        [Inject]
        private ILocalStorageService _localstorage { get; set; }

        [Inject]
        private NavigationManager _nav { get; set; }

        Models.DB.Piece model { get; set; } = new Models.DB.Piece();

        [Inject]
        private IHttpClient _http { get; set; }

        [Parameter]
        public string? staffName { get; set; }

        /// <summary>
        /// This runs on every parameter update. A segment like "Alice,Bob" sets StaffName to
        /// "Alice", while an empty segment leaves any earlier StaffName unchanged.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (!string.IsNullOrEmpty(this.staffName))
            {
                string[] staffNames = this.staffName.Split(',');
                if (staffNames.Any())
                {
                    this.model.StaffName = staffNames.FirstOrDefault() ?? string.Empty;
                }
            }

            base.OnParametersSet();
        }

        ErrMessage err;

        bool issubmitting = false;
        private async Task submit()
        {
            // This returns at once while a submit is in flight. In this code, issubmitting changes
            // only through the delegate handed to MyDisposableService.
            if (issubmitting is true) return;

            using (var d = new MyDisposableService(t => issubmitting = t))
            {
                err = await _http.PostAsync("evtano/piece/create", model);
                if (err?.IsSuccess ?? false)
                {
                    // On this branch err is non-null, so a storage failure replaces its message
                    // and returns before any navigation happens.
                    try
                    {
                        await _localstorage.SetItemAsync(model.StaffName, model);
                    }
                    catch (Exception ex)
                    {
                        err.ErrMsg = ex.Message;
                        return;
                    }

                    // The daily record route needs a date; without one the server stored today,
                    // e.g. 2024-03-05 becomes "piece/2024-03-05/Alice".
                    _nav.NavigateTo($"piece/{model.DateTime ?? DateTime.Today:yyyy-MM-dd}/{model.StaffName}");
                }
            }
        }
    }
}
