/*
 * Renders a table cell of row actions plus a confirmation message box placed next to it. An edit
 * icon button linking to EditUrl appears only when EditUrl is non-empty, and a delete icon button
 * appears only when the parent binds deleteEvent. Each button sits inside MyAuthorizedView with
 * the Update or Delete permission. The message box is rendered on every pass and captured into
 * mbox, so a delete click goes through OnButtonClicked, which shows the box and calls deleteEvent
 * only after confirmation.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Models.Statics;

namespace BELVIRIA.Shared.Base.Shared.MyComponents
{
    public class MyOpratorButtons : ComponentBase
    {
        /// <summary>
        /// Callback the parent supplies to perform the delete; its HasDelegate decides whether the
        /// delete button renders at all. It is invoked without an argument, so the string it
        /// receives is the default value, null.
        /// </summary>
        [Parameter]
        public EventCallback<string> deleteEvent { get; set; }
        [Parameter]
        public string EditUrl { get; set; }
        /// <summary>
        /// Set by the reference capture once the message box has rendered; it is null until then,
        /// which OnButtonClicked checks.
        /// </summary>
        private MudMessageBox mbox { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so the renderer can match frames between
            // renders; each conditional block keeps its own range, so new frames need values not
            // used elsewhere in this method.
            builder.OpenComponent<MudTd>(0);
            builder.AddComponentParameter(1, "DataLabel", "操作");
            builder.AddComponentParameter(2, "id", MySettings.CaptureIgnoredElementId);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudSpacer>(4);
                cell.CloseComponent();
                // No edit button is shown without a URL, since that button only navigates through
                // Href.
                if (!string.IsNullOrEmpty(EditUrl))
                {
                    cell.OpenComponent<MyAuthorizedView>(5);
                    cell.AddComponentParameter(6, "Permissions", Permissions.Update);
                    cell.AddAttribute(7, "Authorized", (RenderFragment)(authorized =>
                    {
                        authorized.OpenComponent<MudTooltip>(8);
                        authorized.AddComponentParameter(9, "Text", "修改");
                        authorized.AddAttribute(10, "ChildContent", (RenderFragment)(tooltip =>
                        {
                            tooltip.OpenComponent<MudIconButton>(11);
                            tooltip.AddComponentParameter(12, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
                            tooltip.AddComponentParameter(13, "Color", Color.Primary);
                            tooltip.AddComponentParameter(14, "Href", EditUrl);
                            tooltip.CloseComponent();
                        }));
                        authorized.CloseComponent();
                    }));
                    cell.CloseComponent();
                }
                // HasDelegate is false when the parent did not bind deleteEvent, so the delete
                // button and its confirmation path are left out entirely.
                if (deleteEvent.HasDelegate)
                {
                    cell.OpenComponent<MyAuthorizedView>(15);
                    cell.AddComponentParameter(16, "Permissions", Permissions.Delete);
                    cell.AddAttribute(17, "Authorized", (RenderFragment)(authorized =>
                    {
                        authorized.OpenComponent<MudTooltip>(18);
                        authorized.AddComponentParameter(19, "Text", "删除");
                        authorized.AddAttribute(20, "ChildContent", (RenderFragment)(tooltip =>
                        {
                            tooltip.OpenComponent<MudIconButton>(21);
                            tooltip.AddComponentParameter(22, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13H5v-2h14v2z\"/>");
                            tooltip.AddComponentParameter(23, "Color", Color.Primary);
                            // The click does not delete directly; it goes through OnButtonClicked
                            // so the user confirms first.
                            tooltip.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnButtonClicked));
                            tooltip.CloseComponent();
                        }));
                        authorized.CloseComponent();
                    }));
                    cell.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(25, "\r\n\r\n\r\n");
            // The message box sits outside the cell and is rendered even when no delete button is
            // shown, so mbox is already set by the time a click can arrive.
            builder.OpenComponent<MudMessageBox>(26);
            builder.AddComponentParameter(27, "Title", "警告");
            builder.AddComponentParameter(28, "CancelText", "取消");
            builder.AddAttribute(29, "MessageContent", (RenderFragment)(message =>
            {
                message.AddMarkupContent(30, "\r\n        删除后 ");
                message.AddMarkupContent(31, "<b><i>不可</i></b> 恢复!\r\n        相关的所有数据会一并删除，请谨慎操作！！！\r\n    ");
            }));
            builder.AddAttribute(32, "YesButton", (RenderFragment)(yes =>
            {
                yes.OpenComponent<MudButton>(33);
                yes.AddComponentParameter(34, "Variant", Variant.Filled);
                yes.AddComponentParameter(35, "Color", Color.Error);
                yes.AddComponentParameter(36, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zm2.46-7.12l1.41-1.41L12 12.59l2.12-2.12 1.41 1.41L13.41 14l2.12 2.12-1.41 1.41L12 15.41l-2.12 2.12-1.41-1.41L10.59 14l-2.13-2.12zM15.5 4l-1-1h-5l-1 1H5v2h14V4z\"/>");
                yes.AddAttribute(37, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(38, "删除");
                }));
                yes.CloseComponent();
            }));
            // Stores the rendered instance in mbox; the assignment happens after this render
            // completes, not while BuildRenderTree runs.
            builder.AddComponentReferenceCapture(39, value => mbox = (MudMessageBox)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows the box and waits for the user. Choosing the Yes button gives a non-null result
        /// and runs the delete, while cancelling returns null and skips it. StateHasChanged then
        /// rerenders this component whether or not the delete ran.
        /// </summary>
        private async void OnButtonClicked()
        {
           
            // A click that arrives before the reference capture has run does nothing.
            if (mbox is null)
            {
                return; // 如果 mbox 是 null 直接返回
            }

            var result = await mbox.ShowAsync();
            if (result != null)
            {
                await deleteEvent.InvokeAsync();
            }
            StateHasChanged();
        }
    }
}
