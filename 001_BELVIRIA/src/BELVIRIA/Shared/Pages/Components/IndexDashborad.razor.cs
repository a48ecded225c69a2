using Microsoft.AspNetCore.Components;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Pages.Components;

/// <summary>
/// Today's production on the home page: the day's piece entries summed by product, by category
/// and by day.
/// </summary>
public partial class IndexDashborad
{
    [Inject]
    private IHttpClient _http { get; set; } = null!;

    private IList<Models.DB.Piece>? pieces;
    private bool loading;

    protected override async Task OnInitializedAsync()
    {
        using var _ = new MyDisposableService(value => loading = value);
        var today = DateTime.Today;
        var items = await _http.GetAsync<IEnumerable<Models.DB.Piece>>($"evtano/piece/wherebydates?dt1={today:yyyy-MM-dd}&dt2={today:yyyy-MM-dd}&search=");
        pieces = items?.ToList() ?? [];
    }
}
