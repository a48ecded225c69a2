/*
 * Dialog body that shows a product image, fluid and rounded, hosted by the MudBlazor dialog
 * service with ImageUrl passed in by the caller. Clicking the image cancels the dialog, the first
 * action button hands ImageUrl to ISystemAPI.BrowerOpenAsync, and the primary button closes the
 * dialog with an Ok(true) result. Closing and cancelling go through the cascaded dialog instance,
 * so they do nothing when the component is not hosted in a dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Threading.Tasks;
using BELVIRIA.Shared.Services.Interface;

namespace BELVIRIA.Shared.Base.Shared.MyComponents
{
    public class MyProductImageDialog : ComponentBase
    {
        /// <summary>
        /// Cascaded by the dialog service when the component is shown through IDialogService and
        /// null otherwise, which is why every call on it is null-conditional.
        /// </summary>
        [CascadingParameter]
        IMudDialogInstance? MudDialog { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudImage>(2);
                content.AddComponentParameter(3, "Elevation", 25);
                content.AddComponentParameter(4, "Class", "rounded-lg");
                content.AddComponentParameter(5, "Fluid", true);
                content.AddComponentParameter(6, "Src", ImageUrl);
                content.AddComponentParameter(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                content.CloseComponent();
            }));
            builder.AddAttribute(8, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(9);
                actions.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
                actions.AddAttribute(11, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(12, "打开");
                }));
                actions.CloseComponent();
                actions.AddMarkupContent(13, "\r\n        ");
                actions.OpenComponent<MudButton>(14);
                actions.AddComponentParameter(15, "Color", Color.Primary);
                actions.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                actions.AddAttribute(17, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(18, "关闭");
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Closes with an Ok result carrying true, which a caller awaiting the dialog result can
        /// tell apart from the cancel path.
        /// </summary>
        private void Submit() => MudDialog?.Close(DialogResult.Ok(true));

        /// <summary>
        /// Cancelling marks the dialog result as canceled instead of Ok.
        /// </summary>
        private void Cancel() => MudDialog?.Cancel();
        [Parameter]
        public string? ImageUrl { get; set; }
        [Inject]
        private ISystemAPI _sys { get; set; }
        /// <summary>
        /// Does nothing for a null or empty ImageUrl; the dialog stays open after the call either
        /// way.
        /// </summary>
        private async Task Open()
        {
            if (!string.IsNullOrEmpty(ImageUrl))
            {
                await _sys.BrowerOpenAsync(ImageUrl);
            }
        }
    }
}
