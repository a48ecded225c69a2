/*
 * Renders the app-wide layout without markup: a MudBlazor RTL provider set to left-to-right wraps
 * dialog, snackbar and popover providers, followed by a breakpoint provider. Inside the breakpoint
 * provider, MainTemplete receives the routed page Body as its child content. Dialogs opened
 * anywhere default to full width, capped at the extra-small maximum width.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace BELVIRIA.Shared.Base.Shared
{
    public class MainLayout : LayoutComponentBase
    {
        [Inject] NavigationManager NavigationManager { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudRTLProvider>(0);
            builder.AddComponentParameter(1, "RightToLeft", false);
            // Child content is passed as a RenderFragment lambda. The sequence numbers stay fixed
            // per source position so Blazor's diff can match frames between renders.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(providers =>
            {
                providers.OpenComponent<MudDialogProvider>(3);
                providers.AddComponentParameter(4, "FullWidth", true);
                providers.AddComponentParameter(5, "MaxWidth", MaxWidth.ExtraSmall);
                providers.CloseComponent();
                providers.AddMarkupContent(6, "\r\n    ");
                providers.OpenComponent<MudSnackbarProvider>(7);
                providers.CloseComponent();
                providers.AddMarkupContent(8, "\r\n    ");
                providers.OpenComponent<MudPopoverProvider>(9);
                providers.CloseComponent();
                providers.AddMarkupContent(10, "\r\n    ");
                providers.OpenComponent<MudBreakpointProvider>(11);
                providers.AddAttribute(12, "ChildContent", (RenderFragment)(breakpoints =>
                {
                    breakpoints.OpenComponent<MainTemplete>(13);
                    breakpoints.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
                    {
                        // Body is the page the router picked, so each page ends up nested three
                        // components deep: RTL provider, breakpoint provider, then MainTemplete.
                        content.AddContent(15, Body);
                    }));
                    breakpoints.CloseComponent();
                }));
                providers.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
