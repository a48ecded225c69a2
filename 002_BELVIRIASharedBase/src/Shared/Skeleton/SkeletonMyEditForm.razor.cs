/*
 * Shows a loading placeholder shaped like a form. It wraps Count rectangular skeleton bars, each
 * 20px high and in its own div, in a MyEditForm bound to a dummy int model.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using BELVIRIA.Shared.Base.Shared.MyComponents;

namespace BELVIRIA.Shared.Base.Shared.Skeleton
{
    public class SkeletonMyEditForm : ComponentBase
    {
        [Parameter]
        public int Count { get; set; } = 3;

        /// <summary>
        /// Placeholder model that only exists to satisfy MyEditForm's Model parameter.
        /// </summary>
        private int model = 1;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MyEditForm<int>>(0);
            builder.AddComponentParameter(1, "Model", model);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
            {
                // Runs from 1 through Count inclusive, so the default of 3 draws three bars. With
                // zero or a negative value, an empty form is drawn.
                for (int e = 1; e <= Count; e++)
                {
                    content.OpenElement(3, "div");
                    content.OpenComponent<MudSkeleton>(4);
                    content.AddComponentParameter(5, "SkeletonType", SkeletonType.Rectangle);
                    content.AddComponentParameter(6, "Height", "20px");
                    content.CloseComponent();
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();
        }
    }
}
