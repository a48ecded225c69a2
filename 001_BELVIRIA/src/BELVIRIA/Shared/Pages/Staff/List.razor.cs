/*
 * Loads the staff list from "evtano/staff" when the page initializes, caches a non-empty result,
 * and lets the user delete entries and filter them by search text. A loading flag, set through the
 * callback given to MyDisposableService, makes delete return a wait message instead of sending
 * another request.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Models;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Pages.Staff;

[Route("/staff/list")]
public partial class List
{
    private IList<Models.DB.Staff> staffs;
    private bool loading;

    [CascadingParameter]
    public MainTemplete MainTemplete { get; set; }
    protected override async Task OnInitializedAsync()
    {
        if (!loading)
        {
            using var u = new MyDisposableService(value => { loading = value; });
            string url = "evtano/staff";
            staffs = await _http.GetAsync<IList<Models.DB.Staff>>(url);
            // Only a non-empty result is cached, so a null or empty response is never stored.
            if (staffs?.Any() == true)
            {
                _http.SetMemoryCache(staffs, url);
            }
        }
    }

    /// <summary>
    /// A null or empty phone gives an empty string rather than a bare "tel:" link; "123" gives
    /// "tel:123".
    /// </summary>
    string teltourl(string tel)
    {
        if (string.IsNullOrEmpty(tel))
        {
            return "";
        }
        return "tel:" + tel;
    }

    protected async Task<string> delete(int id)
    {
        if (loading)
        {
            return "请稍候！";
        }
        using var u = new MyDisposableService(value => { loading = value; });
        ErrMessage? respond = await _http.DeleteAsync($"evtano/staff/{id}");
        if (respond?.IsSuccess == true)
        {
            // Only a successful delete removes the record from the local list, so the table
            // updates without reloading.
            var staff = staffs?.SingleOrDefault(s => s.Id == id);
            if (staff is not null)
            {
                staffs?.Remove(staff);
                Snackbar.Add($"{staff.Name}已经被删除", Severity.Success);
            }
        }
        else
        {
            Snackbar.Add(respond?.ErrMsg ?? MySettings.FailedString, Severity.Error);
        }
        return respond?.ErrMsg ?? string.Empty;
    }

    #region search

    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;
    [Inject]
    private IHttpClient _http { get; set; } = default!;

    private string searchString1 = string.Empty;
    private bool FilterFunc1(Models.DB.Staff element) => FilterFunc(element, searchString1);

    private bool FilterFunc(Models.DB.Staff element, string searchString)
    {
        if (string.IsNullOrWhiteSpace(searchString))
        {
            return true;
        }

        // StaffID must match the whole text, so "12" matches 12 but not 123.
        if (element.StaffID.ToString() == searchString)
        {
            return true;
        }

        // Fields are joined with spaces, so a search can also span two of them, such as the end of
        // a name and the start of a phone number.
        if ($"{element.Name} {element.Tel} {element.GroupName} {element.Oprator}".Contains(searchString, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return false;
    }
    #endregion
}
