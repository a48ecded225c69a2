/*
 * Shows a month's salary rows: each parameter change fetches the list for dt from the server, and
 * a search string filters it by staff name or ID.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Net.Http.Json;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Pages.Salary
{
    [Route("/salary/month/{dt:datetime?}")]
    public partial class Month
    {
        [Inject] private IHttpClient _http { get; set; }
        [Parameter] public DateTime? dt { get; set; } = DateTime.Today;
        bool loading;
        protected override async Task OnParametersSetAsync()
        {
            // The date segment is optional, so dt can arrive null; it is defaulted before being
            // formatted into the query.
            dt ??= DateTime.Today;
            await hander();
        }

        private async Task hander()
        {
            // A running request makes later calls return without fetching; loading changes only
            // through the MyDisposableService callback.
            if (loading) return;
            using var sc = new MyDisposableService(value => { loading = value; });
            Salarys = null;
            Salarys = await _http.GetAsync<IList<SalaryClassMonth>>($"evtano/salary/month?dt={dt:yyyy-MM-dd}");
        }
        private string searchString1 = "";
        private IList<SalaryClassMonth> Salarys;
        private bool FilterFunc1(SalaryClassMonth element) => FilterFunc(element, searchString1);
        private bool FilterFunc(SalaryClassMonth element, string searchString)
        {
            if (string.IsNullOrWhiteSpace(searchString))
                return true;
            if (element.StaffName.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                return true;
            // Unlike the name check, this one is case-sensitive and lets a search span both parts,
            // e.g. 'B 12' matches name 'AB' with ID 12.
            if ($"{element.StaffName} {element.StaffID}".Contains(searchString))
                return true;
            return false;
        }

    }
}
