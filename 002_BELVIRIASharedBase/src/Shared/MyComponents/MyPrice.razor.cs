/*
 * Shows an optional decimal as currency-formatted text whose color reflects its sign; the color is
 * recomputed from num in OnParametersSet, before each render that follows a parameter change.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using BELVIRIA.Shared.Models.Statics;

namespace BELVIRIA.Shared.Base.Shared.MyComponents
{
    public class MyPrice : ComponentBase
    {
        [Parameter]
        public decimal? num { get; set; }
        Color color;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Color", color);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(3, num.HasValue ? num.Value.ToString(MySettings.CurrencyFormatString) : "");
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Lifted comparisons on a null num are false for both tests, so null gets Color.Default
        /// and renders as empty text. For example, -3 gives Warning, 0 gives Error and 12.5 gives
        /// Default.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (num < 0)
            {
                color = Color.Warning;
            }
            else if (num == 0)
            {
                color = Color.Error;
            }
            else
            {
                color = Color.Default;
            }
        }
    }
}
