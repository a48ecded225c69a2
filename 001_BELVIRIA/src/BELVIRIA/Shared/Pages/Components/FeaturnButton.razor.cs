/*
 * Renders a large, filled, full-width MudButton 100 pixels tall. The Icon, Url and ChildContent
 * parameters supply its start icon, link target and label. The button is rebuilt from the current
 * parameter values on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor;

namespace BELVIRIA.Shared.Pages.Components
{
    public class FeaturnButton : ComponentBase
    {
       

        [Parameter]
        public RenderFragment ChildContent { get; set; }


        
        [Parameter]
        public string Icon { get; set; }

        [Parameter]
        public string Url { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "IconSize", Size.Large);
            builder.AddComponentParameter(2, "Size", Size.Large);
            builder.AddComponentParameter(3, "StartIcon", Icon);
            builder.AddComponentParameter(4, "Class", "pa-2");
            builder.AddComponentParameter(5, "Variant", Variant.Filled);
            builder.AddComponentParameter(6, "FullWidth", true);
            builder.AddComponentParameter(7, "Style", "height:100px;");
            builder.AddComponentParameter(8, "Href", Url);
            // ChildContent is forwarded through a new fragment into the button body; a null
            // ChildContent adds nothing and leaves only the icon.
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(10, ChildContent)));
            builder.CloseComponent();
        }
    }
}
