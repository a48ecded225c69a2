/*
 * Parameters for rendering one category entry: the Category itself, a string to highlight in it,
 * and a link target.
 */
using Microsoft.AspNetCore.Components;
using BELVIRIA.Shared.Models.DB;

namespace BELVIRIA.Shared.Base.Shared.MyComponents
{
    public partial class MyCategory : ComponentBase
    {
        [Parameter]
        public Category Category { get; set; }
        [Parameter]
        public string HighliterString { get; set; }
        [Parameter]
        public string Href { get; set; }
    }
}
