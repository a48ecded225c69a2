/*
 * Backs a staff edit form by loading the group list through the client's cached GET and giving a
 * model with no group a default one. A GroupId of zero or less becomes the first group's Id, or 1
 * when no groups come back. togroupstring maps an id to its group name for display.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using BELVIRIA.Shared.Base;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Pages.Staff;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Pages.Staff
{
    public partial class StarffUpdateTemplate
    {
        [Parameter] public Models.DB.Staff? Model { get; set; }
        [Parameter] public EventCallback<Models.DB.Staff> ModelChanged { get; set; }
        [CascadingParameter] public MainTemplete MainTemplete { get; set; }
        [Inject]  private IHttpClient _http { get; set; }

        IList<Models.DB.Group>? groups;
        protected override async Task OnInitializedAsync()
        {
            // Keeps an already loaded list instead of fetching it again.
            if (groups != null)
            {
                return;
            }
            groups = await _http.GetMemoryCacheAsync<IList<Models.DB.Group>>("evtano/group");
            if (Model != null && Model.GroupId <= 0)
            {
                Model.GroupId = groups?.FirstOrDefault()?.Id ?? 1;
            }
        }
        private string togroupstring(int groupId)
        {
            // Before the list has loaded, the name is empty.
            if (groups == null)
            {
                return string.Empty;
            }
            // An id with no matching group also yields an empty string rather than null.
            return groups.FirstOrDefault(f => f.Id == groupId)?.Name ?? string.Empty;
        }
    }
}
