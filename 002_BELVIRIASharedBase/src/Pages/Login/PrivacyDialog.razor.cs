/*
 * Shows a privacy or terms document inside a MudBlazor dialog with two buttons, and can also be
 * reached directly through its route. On initialization it reads the viewport breakpoint to build
 * the dialog options, then picks a configuration key from the route flag and fetches that URL's
 * body as HTML. Until the body arrives, the Loading component renders in its place. The first
 * button closes the dialog with false and navigates to the leave page, and the second closes it
 * with true.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Services.Interface;

namespace BELVIRIA.Shared.Base.Pages.Login
{
    [Route("/privacy/{flag:int}")]
    public class PrivacyDialog : ComponentBase
    {
        /// <summary>
        /// Built in OnInitializedAsync, so the dialog is full screen only on the Xs breakpoint and
        /// can't be dismissed by Escape, a close button or a backdrop click.
        /// </summary>
        private DialogOptions options;

        [Parameter]
        public int flag { get; set; }

        [Parameter]
        [SupplyParameterFromQuery]
        public string ReturnUrl { get; set; }

        [CascadingParameter]
        private MudBlazor.IMudDialogInstance MudDialog { get; set; }
        [Inject]
        private IHttpClient _ihttp { get; set; }
        [Inject]
        private Microsoft.Extensions.Configuration.IConfiguration _configuration { get; set; }
        [Inject]
        private MudBlazor.IBrowserViewportService _browser { get; set; }
        [Inject]
        private NavigationManager _nav { get; set; }

        private Breakpoint MyBreakpoint { get; set; }
        private string Url { get; set; }
        private string PageContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position so the renderer can diff the output.
            // The fragment methods continue this numbering instead of restarting it.
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddComponentParameter(1, "Visible", true);
            builder.AddComponentParameter(2, "Class", "ma-0 pa-0");
            builder.AddComponentParameter(3, "Options", options);
            builder.AddAttribute(4, "DialogContent", (RenderFragment)RenderDialogContent);
            builder.AddAttribute(7, "DialogActions", (RenderFragment)RenderDialogActions);
            builder.CloseComponent();
        }

        private void RenderDialogContent(RenderTreeBuilder content)
        {
            // A null or empty body both count as not loaded yet.
            if (string.IsNullOrEmpty(PageContent))
            {
                content.OpenComponent<Loading>(5);
                content.CloseComponent();
            }
            else
            {
                // The fetched text is inserted as raw HTML, not as encoded text.
                content.AddContent(6, new MarkupString(PageContent));
            }
        }

        private void RenderDialogActions(RenderTreeBuilder actions)
        {
            actions.OpenComponent<MudButton>(8);
            actions.AddComponentParameter(9, "Color", Color.Primary);
            actions.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NotOk));
            actions.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(12, "不同意")));
            actions.CloseComponent();

            actions.AddMarkupContent(13, "\r\n        ");

            actions.OpenComponent<MudButton>(14);
            actions.AddComponentParameter(15, "Color", Color.Primary);
            actions.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Ok));
            actions.AddAttribute(17, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(18, "同意")));
            actions.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            MyBreakpoint = await _browser.GetCurrentBreakpointAsync();
            options = new DialogOptions
            {
                FullScreen = MyBreakpoint == Breakpoint.Xs ? true : false,
                CloseOnEscapeKey = false,
                CloseButton = false,
                BackdropClick = false,
            };

            // Any flag other than 1 or 2 leaves Url null, so nothing is fetched and Loading keeps
            // showing.
            switch (flag)
            {
                case 1:
                    Url = _configuration["MyPrivacy"];
                    break;
                case 2:
                    Url = _configuration["MyTerms"];
                    break;
            }

            if (!string.IsNullOrEmpty(Url))
            {
                PageContent = await _ihttp.GetAsync<string>(Url);
            }
        }

        private void NotOk()
        {
            // MudDialog is null when no dialog instance is cascaded, for example when the page is
            // opened through the route. The call is then skipped, but navigation still happens.
            MudDialog?.Close(DialogResult.Ok(false));
            // The current relative path is escaped so it survives as one query value. For example,
            // "login?x=1" becomes "leave?ReturnUrl=login%3Fx%3D1".
            _nav.NavigateTo($"leave?ReturnUrl={Uri.EscapeDataString(_nav.ToBaseRelativePath(_nav.Uri))}");
        }
        private void Ok()
        {
            MudDialog?.Close(DialogResult.Ok(true));
        }
    }
}
