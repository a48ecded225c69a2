/*
 * Shows a farewell notice with one full-width button that sends the user back. The button goes to
 * ReturnUrl when that value is set, lacks logout and is on the app's own scheme, host and port.
 * Otherwise it goes to the base address, and either way the page is fully reloaded.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace BELVIRIA.Shared.Base.Pages.Login 
{
    [Route("/leave")]
    public class Leave : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Info alert with the farewell text, followed by the return button wired to Return.
            __builder.OpenComponent<global::MudBlazor.MudAlert>(0);
            __builder.AddComponentParameter(1, "Severity", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Severity>(global::MudBlazor.Severity.Info));
            __builder.AddAttribute(2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(3, "\r\n    期待您再次回来。\r\n\r\n");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(4, "\r\n");
            __builder.OpenComponent<global::MudBlazor.MudButton>(5);
            __builder.AddComponentParameter(6, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Return)));
            __builder.AddComponentParameter(7, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Filled));
            __builder.AddComponentParameter(8, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Primary));
            __builder.AddComponentParameter(9, "FullWidth", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
            __builder.AddAttribute(10, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(11, "我再看看");
            }
            ));
            __builder.CloseComponent();
        }


        [Parameter][SupplyParameterFromQuery] public string? ReturnUrl { get; set; }
        [Inject] NavigationManager _nav { get; set; } = default!;
        /// <summary>
        /// Unlike the email sign-in page, ReturnUrl is resolved as received, without unescaping. A
        /// relative path becomes the base address plus that path, passes the origin check and is
        /// loaded; an address on another host fails the check and the base address is loaded
        /// instead.
        /// </summary>
        void Return()
        {
            var returnUri = !string.IsNullOrEmpty(ReturnUrl) && !ReturnUrl.Contains("logout")
                ? _nav.ToAbsoluteUri(ReturnUrl)
                : null;
            if (returnUri != null && IsSameOrigin(returnUri))
            {
                _nav.NavigateTo(returnUri.AbsoluteUri, true);
            }
            else
            {
                _nav.NavigateTo(_nav.BaseUri, true);
            }
        }

        /// <summary>
        /// Equal only when scheme, host and port all match, with case ignored.
        /// </summary>
        private bool IsSameOrigin(Uri uri)
        {
            return Uri.Compare(uri, new Uri(_nav.BaseUri), UriComponents.SchemeAndServer,
                UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
