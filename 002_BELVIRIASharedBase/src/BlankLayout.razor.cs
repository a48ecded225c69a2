/*
 * Renders a page layout with no navigation chrome. From the outside in, the routed page's Body is
 * wrapped by MudLayout, MudMainContent, an extra-extra-large MudContainer and an ErrorBoundary.
 * BuildRenderTree builds the outer three levels as nested fragments and hands the innermost
 * content to BuildContent. An exception thrown while rendering the page is therefore caught there
 * and replaced by an error alert, while the surrounding layout stays in place.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace BELVIRIA.Shared.Base
{
    public class BlankLayout : LayoutComponentBase
    {
        /// <summary>
        /// The integer first arguments are sequence numbers that the renderer uses to match frames
        /// between renders, so each one stays a fixed literal at its call site.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudLayout>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(layout =>
            {
                layout.OpenComponent<MudMainContent>(2);
                layout.AddComponentParameter(3, "ChildContent", (RenderFragment)(main =>
                {
                    main.OpenComponent<MudContainer>(4);
                    main.AddComponentParameter(5, "MaxWidth", MaxWidth.ExtraExtraLarge);
                    main.AddComponentParameter(6, "ChildContent", (RenderFragment)BuildContent);
                    main.CloseComponent();
                }));
                layout.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ErrorBoundary>(7);
            builder.AddComponentParameter(8, "ErrorContent", (RenderFragment<Exception>)(exception => alert =>
            {
                alert.OpenComponent<MudAlert>(9);
                alert.AddComponentParameter(10, "Severity", Severity.Error);
                alert.AddComponentParameter(11, "ChildContent", (RenderFragment)(message => message.AddMarkupContent(12, "出现了未处理的错误。")));
                alert.CloseComponent();
            }));
            builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(content => content.AddContent(14, Body)));
            builder.CloseComponent();
        }
    }
}
