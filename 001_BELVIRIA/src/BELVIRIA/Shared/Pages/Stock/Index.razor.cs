using Microsoft.AspNetCore.Components;
#if !MAUI
using Microsoft.AspNetCore.Components.Web;
#endif
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Utilities;
using System.Collections.Concurrent;
using System.Reflection.Metadata;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Services.Extensions;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Pages.Stock
{
    [Route("/stock")]
    [Route("/stock/{id:int}")]
    [Route("/stock/{id:int}/{dt1:datetime}/{dt2:datetime}")]
    public partial class Index
    {
        [Inject] IBrowserViewportService _browser { get; set; } = null;

        [Inject] IHttpClient _http { get; set; } = null;
        [Parameter] public int id { get; set; }
        [Parameter] public DateTime? dt1 { get; set; }
        [Parameter] public DateTime? dt2 { get; set; }

        string searchString1 = "";
        private bool loading;
        IList<Models.DB.Stock> entitys;

        MudDateRangePicker dtpicker { get; set; }
        DateRange _dateRange = new(DateTime.Today.AddDays(1 - DateTime.Today.Day), DateTime.Today.AddDays(1 - DateTime.Today.Day).AddMonths(1).AddDays(-1));

        PickerVariant pickerVariant = PickerVariant.Inline;
        protected override async Task OnParametersSetAsync()
        {
            if (await _browser.GetCurrentBreakpointAsync() is Breakpoint.Xs)
            {
                pickerVariant = PickerVariant.Dialog;
            }

            await Show();
        }

        CancellationTokenSource cts;

        private async Task Show()
        {
            // A newer call cancels the request still running; only the newest call sets the list
            // and clears loading when it ends.
            cts = cts.HandleCancelToken();
            var token = cts.Token;
            using (var service = new MyDisposableService(value => { if (!token.IsCancellationRequested) loading = value; }))
            {
                if (dt1 == null) dt1 = _dateRange.Start;
                if (dt2 == null) dt2 = _dateRange.End;
                _dateRange = new(dt1, dt2);
                var url = $"evtano/stock/where?date1={dt1:yyyy-MM-dd}&date2={dt2:yyyy-MM-dd}&productid={id}&search={Uri.EscapeDataString(searchString1 ?? string.Empty)}";
                try
                {
                    var result = await _http.GetAsync<IList<Models.DB.Stock>>(url, token);
                    if (!token.IsCancellationRequested) entitys = result;
                }
                catch (Exception)
                {
                }
                if (entitys != null) entitys = entitys.OrderByDescending(d => d.Timestamp).ToList();
            }
        }

        private async Task Search(string v)
        {
            searchString1 = v;
            await Show();
        }

        private async Task dateragechanged()
        {
            if (_dateRange.Start != null)
                if (_dateRange.End != null)
                {
                    dt1 = _dateRange.Start;
                    dt2 = _dateRange.End;
                    await Show();
                }
        }
    }
}
