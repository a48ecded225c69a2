/*
 * Shows the /about page as a card with the app name, the version, links to the terms and privacy
 * pages, and a footer. OnInitializedAsync loads the app info from the injected system API into
 * appInfo. Until that field is set, BuildRenderTree shows a Loading component instead of the card.
 * BuildCard builds the header, link list and actions sections, and passes the header text to
 * BuildHeaderContent and the list to BuildLinks; both read appInfo and are only reached once it is
 * non-null.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;
using MudBlazor;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Base.Shared.MyComponents;

namespace BELVIRIA.Shared.Base.Pages
{
    [Route("/about")]
    public class About : ComponentBase
    {
        /// <summary>
        /// Raw SVG child markup, passed as the Icon of the two list items in BuildLinks.
        /// </summary>
        private const string TermsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-5 14H7v-2h7v2zm3-4H7v-2h10v2zm0-4H7V7h10v2z\"/>";
        private const string PrivacyIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M12,1L3,5v6c0,5.55,3.84,10.74,9,12c5.16-1.26,9-6.45,9-12V5L12,1L12,1z M11,7h2v2h-2V7z M11,11h2v6h-2V11z\"/></g>";

        /// <summary>
        /// Null until GetAppInfoAsync completes. If the service returns null, it stays null and
        /// Loading stays on screen.
        /// </summary>
        private ModelAppInfo appInfo;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The first render happens while OnInitializedAsync is still awaiting, so this test
            // fails at first. ComponentBase re-renders when the task finishes, and by then appInfo
            // is set.
            if (appInfo != null)
            {
                builder.OpenComponent<MudCard>(0);
                builder.AddComponentParameter(1, "Elevation", 3);
                builder.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildCard);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<Loading>(36);
                builder.CloseComponent();
            }
        }

        private void BuildCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCardHeader>(3);
            builder.AddComponentParameter(4, "CardHeaderAvatar", (RenderFragment)(avatar =>
            {
                avatar.OpenComponent<MyLogo>(5);
                avatar.CloseComponent();
            }));
            builder.AddComponentParameter(6, "CardHeaderContent", (RenderFragment)BuildHeaderContent);
            builder.CloseComponent();

            builder.OpenComponent<MudCardContent>(19);
            builder.AddComponentParameter(20, "ChildContent", (RenderFragment)BuildLinks);
            builder.CloseComponent();

            builder.OpenComponent<MudCardActions>(33);
            builder.AddComponentParameter(34, "ChildContent", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MyFooter>(35);
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildHeaderContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(7);
            builder.AddComponentParameter(8, "Color", Color.Primary);
            builder.AddComponentParameter(9, "Typo", Typo.h6);
            // appInfo is non-null here because this fragment is only built from the card branch of
            // BuildRenderTree.
            builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, appInfo.AppName)));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(13);
            builder.AddComponentParameter(14, "Typo", Typo.subtitle2);
            builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(text =>
            {
                text.AddMarkupContent(16, "版本：");
                text.AddContent(17, appInfo.VersionString);
            }));
            builder.CloseComponent();
        }

        private void BuildLinks(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudList<string>>(21);
            builder.AddComponentParameter(22, "ChildContent", (RenderFragment)(list =>
            {
                list.OpenComponent<MudListItem<string>>(23);
                // The link targets come from the configuration keys MyTerms and MyPrivacy, and a
                // missing key gives a null Href.
                list.AddComponentParameter(24, "Href", _configuration["MyTerms"]);
                list.AddComponentParameter(25, "Text", "用户协议");
                list.AddComponentParameter(26, "Icon", TermsIcon);
                list.CloseComponent();

                list.OpenComponent<MudListItem<string>>(28);
                list.AddComponentParameter(29, "Href", _configuration["MyPrivacy"]);
                list.AddComponentParameter(30, "Text", "隐私政策");
                list.AddComponentParameter(31, "Icon", PrivacyIcon);
                list.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // This runs once when the component is initialized, with no retry, so if the call
            // throws, appInfo stays null.
            appInfo = await _systemAPI.GetAppInfoAsync();
        }

        #region 构造函数

        /// <summary>
        /// Both services are supplied by dependency injection before initialization, so
        /// OnInitializedAsync and the render methods can use them directly.
        /// </summary>
        [Inject]
        private IConfiguration _configuration { get; set; }

        [Inject]
        private ISystemAPI _systemAPI { get; set; }
        #endregion
    }

}
