/*
 * Redirects /reports to the today's-products report when the component initializes.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BELVIRIA.Shared.Pages.Reports
{
    [Route("/reports")]
    public partial class Index : ComponentBase
    {
        [Inject]
        NavigationManager NavigationManager { get; set; } = null!;

        protected override void OnInitialized()
        {
            // Resolved against the base URI, without a full reload, adding a history entry.
            NavigationManager.NavigateTo("reports/todaysproducts",false,false);
        }
    }
}
