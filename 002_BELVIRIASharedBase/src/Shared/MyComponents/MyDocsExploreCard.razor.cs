/*
 * Backs a card whose layout classes switch between tight padding at the extra-small breakpoint and
 * roomier padding at other sizes, and which navigates to a given link. brchange always replaces
 * both class strings together, so they stay matched.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace BELVIRIA.Shared.Base.Shared.MyComponents
{
    public partial class MyDocsExploreCard : ComponentBase
    {
        [Inject]
        private NavigationManager Nav { get; set; }
        [Parameter]
        public string Title { get; set; } = "";

        [Parameter]
        public string Link { get; set; } = "";

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Starts with the same values as the non-Xs branch of brchange.
        /// </summary>
        private string css = "d-flex justify-center align-center relative mud-height-full mud-width-full pa-8";


        private string papercss = "pa-2 rounded-lg d-flex flex-column";



        private void brchange(Breakpoint br)
        {
          
            if (br == Breakpoint.Xs)
            {
                this.css = "d-flex justify-center align-center relative mud-height-full mud-width-full pa-0";
                this.papercss = "pa-0 rounded-xs d-flex flex-column";
            }
            else
            {

                this.css = "d-flex justify-center align-center relative mud-height-full mud-width-full pa-8";
                this.papercss = "pa-2 rounded-lg d-flex flex-column";
            }
        }



        private void NavigateTo()
        {
            // An empty or whitespace-only Link, such as "  ", falls back to "index".
            string url = string.IsNullOrWhiteSpace(Link) ? "index" : Link;
            
            // Does not force a full page reload and does not replace the current history entry.
            Nav.NavigateTo(url, false, false);
        }

        
    }
}
