/*
 * Renders two links, one for the user agreement and one for the privacy policy. Each link opens
 * PrivacyDialog with a flag that tells the dialog which text to show.
 */
#nullable disable
#pragma warning disable CS1591
#pragma warning disable 1573, 467
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using MudBlazor;
namespace BELVIRIA.Shared.Base.Pages.Login
{
    public partial class ShowPrivacy : ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::MudBlazor.MudLink>(0);
            // The user agreement ("用户协议") link passes flag 2.
            __builder.AddComponentParameter(1, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenDialogAsync(2))));
            __builder.AddAttribute(2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
                __builder2.AddMarkupContent(3, "用户协议");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(4, "\r\n");
            __builder.OpenComponent<global::MudBlazor.MudLink>(5);
            // The privacy policy ("隐私政策") link passes flag 1.
            __builder.AddComponentParameter(6, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenDialogAsync(1))));
            __builder.AddAttribute(7, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
                __builder2.AddMarkupContent(8, "隐私政策");
            }
            ));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998
        [Inject] private IBrowserViewportService _browser { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        DialogOptions options = null;

        /// <summary>
        /// The browser breakpoint is read on every open, so the dialog matches the viewport width
        /// at that moment.
        /// </summary>
        private async Task OpenDialogAsync(int flag)
        {
            var breakpoint = await _browser.GetCurrentBreakpointAsync();
            // The options are rebuilt on each call. The dialog is full screen only at the Xs
            // breakpoint. Escape, the close button and a backdrop click are all disabled, so none
            // of these built-in ways closes it.
            options = new DialogOptions()
            {
                FullScreen = breakpoint  == Breakpoint.Xs,
                CloseOnEscapeKey = false,
                CloseButton = false,
                BackdropClick = false//禁止点击背景关闭对话框
            };
            var parameters = new DialogParameters<PrivacyDialog>
                {
                    { x => x.flag, flag }
                };
            // The title follows the flag: 1 gives the privacy policy title, and any other value
            // gives the user agreement title.
            await DialogService.ShowAsync<PrivacyDialog>(flag == 1 ? "隐私政策" : "用户协议", parameters, options);
        }
    }
}
#pragma warning restore 1591
