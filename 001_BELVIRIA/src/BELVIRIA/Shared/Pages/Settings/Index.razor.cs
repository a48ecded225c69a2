/*
 * Settings page that edits a private copy of the shared database settings, with the overtime start
 * time held separately as a TimeSpan. On submit the TimeSpan is written back into OverTimeStart
 * and the model is sent with a PUT. Only on success does a fresh copy go to the main template,
 * with a success snackbar; otherwise an error snackbar is shown.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using BELVIRIA.Shared.Base;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;
namespace BELVIRIA.Shared.Pages.Settings
{
    [Route("/settings")]
    public partial class Index
    {
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IHttpClient _http { get; set; }
        [CascadingParameter] public MainTemplete MainTemplete { get; set; }
        ErrMessage err;
        bool issubmitting = false;


        BELVIRIA.Shared.Models.DB.Settings? model = null;
        TimeSpan? starttime = new TimeSpan();
        protected override async Task OnInitializedAsync()
        {
            // Uses the cached settings when present; otherwise loads them from the database
            // through the main template. The page edits its own copy, so the shared settings
            // change only when a save succeeds.
            if (MainTemplete?.settings == null)
            {
                if (MainTemplete != null)
                {
                    model = copy(await MainTemplete.GetDbSettings());
                }
            }
            else
            {
                model = copy(MainTemplete?.settings);
            }
            if(model!=null)
                starttime = model.OverTimeStart.ToTimeSpan();
        }
        /// <summary>
        /// Deep-copies through a JSON round trip, so edits on the copy never reach the cached
        /// instance it came from.
        /// </summary>
        static Models.DB.Settings? copy(Models.DB.Settings? s) => s == null ? null : JsonSerializer.Deserialize<Models.DB.Settings>(JsonSerializer.Serialize(s));
        /// <summary>
        /// Every value of the plan enum, listed once for the selector; tostring supplies the label
        /// shown for each.
        /// </summary>
        IEnumerable<Models.DB.Settings.OverTimePlanOptions> planOptions = Enum.GetValues(typeof(Models.DB.Settings.OverTimePlanOptions)).Cast<Models.DB.Settings.OverTimePlanOptions>();
        private string tostring(Models.DB.Settings.OverTimePlanOptions op)
        {
            // Only add gets the fixed-amount label; any other enum value falls through to the
            // percentage label.
            if (op == Models.DB.Settings.OverTimePlanOptions.add)
                return "单价加固定金额";
            else
                return "单价加单价乘以百分比";
        }
        private async Task submit()
        {
            if (issubmitting || model == null)
                return;
            // The delegate lets the helper toggle issubmitting around this block, and the guard
            // above reads that flag to drop repeated submits.
            using (MyDisposableService myDisposable = new(b => issubmitting = b))
            {
                // Writes starttime back into the model before sending, since the time is edited
                // apart from the model.
                model.OverTimeStart = TimeOnly.FromTimeSpan(starttime.Value);
                err = await _http.PutAsync("evtano/settings/1", model);
                if (err?.IsSuccess ?? false)
                {
                    // Passes another copy, so further edits on this page leave the shared settings
                    // alone until the next successful save.
                    MainTemplete?.SetDbSettings(copy(model)!);
                    Snackbar.Add("操作成功！", Severity.Success);
                }
                else
                {
                    // A null result, or one without a message, falls back to the shared failure
                    // text.
                    Snackbar.Add(err?.ErrMsg ?? MySettings.FailedString, Severity.Error);
                }
            }
        }
    }
}
