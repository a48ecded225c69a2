/*
 * Renders a print icon button, but only when uniquId is non-empty. Clicking it calls the browser
 * function printCurrentTable through JS interop, with uniquId as the argument. The loading flag
 * disables the button and guards capture against repeat calls; its value is written only through
 * the setter that MyDisposableService receives.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System;
using System.Threading.Tasks;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Base.Shared.MyComponents
{
    public class MyPrintButton : ComponentBase
    {
        /// <summary>
        /// Passed unchanged to the printCurrentTable JavaScript function; an empty value renders
        /// nothing, so no click can reach capture.
        /// </summary>
        [Parameter,EditorRequired]
        public required string uniquId { get; set; }
        [Inject]
        private IJSRuntime _js { get; set; }
        private bool loading;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!string.IsNullOrEmpty(uniquId))
            {
                builder.OpenComponent<MudTooltip>(0);
                builder.AddComponentParameter(1, "Text", "打印");
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(3);
                    // Disabled follows loading, so the button is inactive whenever loading is true
                    // at render time.
                    tooltip.AddComponentParameter(4, "Disabled", loading);
                    tooltip.AddComponentParameter(5, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>");
                    tooltip.AddComponentParameter(6, "Color", Color.Primary);
                    tooltip.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, capture));
                    tooltip.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Skips the call while loading is true. The interop call runs inside a using block, so
        /// MyDisposableService is disposed whether the call completes or throws.
        /// </summary>
        private async Task capture()
        {
            if (!loading)
            {
                using(MyDisposableService d = new MyDisposableService(V => loading=V))
                {
                    await _js.InvokeVoidAsync("printCurrentTable", uniquId);
                }
            }
        }
    }
}
