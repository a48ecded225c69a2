/*
 * Renders a login control whose content depends on the authentication state. Signed-out users see
 * an icon button linking to the login route. Signed-in users get a menu whose activator is an
 * avatar and whose dropdown is a card built from their claims. BuildRenderTree hands the
 * authorized branch to BuildUserMenu, which nests BuildUserCard and then BuildCardContent, and
 * both avatar spots share BuildAvatarContent. Two pieces of state feed the card: groupMember,
 * copied from the cascaded template on each parameter update, and ticket, loaded from secure
 * storage after the first render and appended to the pages opened by the click callbacks.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Security.Claims;
using System.Text.Json;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Shared.Services.Interface;

namespace BELVIRIA.Shared.Base.Shared.MyComponents
{
    public class MyLoginStatus : ComponentBase
    {
        /// <summary>
        /// Snapshot of the cascaded template's member; null hides both team chips.
        /// </summary>
        private GroupMember? groupMember;

        /// <summary>
        /// Starts empty so the link builders never concatenate null, and is filled only once, after
        /// the first render.
        /// </summary>
        private string ticket = "";

        [Inject]
        private ISystemAPI _systemAPI { get; set; }

        /// <summary>
        /// May be absent when no ancestor cascades a MainTemplete, which OnParametersSet tolerates
        /// through its null-conditional read.
        /// </summary>
        [CascadingParameter]
        MainTemplete mainTemplete { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals per source position so the renderer's diff can
            // match frames across renders; they stay unique across the helpers, with 2 to 69 used
            // by the authorized branch and 70 to 77 by the signed-out branch.
            builder.OpenComponent<AuthorizeView>(0);
            // Both branches are templated fragments that receive the current AuthenticationState,
            // and only its User is passed on to the menu builder.
            builder.AddAttribute(1, "Authorized", (RenderFragment<AuthenticationState>)(context => menu => BuildUserMenu(menu, context.User)));
            builder.AddAttribute(70, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => login =>
            {
                login.OpenComponent<MudTooltip>(71);
                login.AddComponentParameter(72, "Text", "登录");
                login.AddAttribute(73, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudIconButton>(74);
                    button.AddComponentParameter(75, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M11,7L9.6,8.4l2.6,2.6H2v2h10.2l-2.6,2.6L11,17l5-5L11,7z M20,19h-8v2h8c1.1,0,2-0.9,2-2V5c0-1.1-0.9-2-2-2h-8v2h8V19z\"/></g>");
                    button.AddComponentParameter(76, "Color", Color.Inherit);
                    // Relative link, so it resolves against the app's base URI.
                    button.AddComponentParameter(77, "Href", "login");
                    button.CloseComponent();
                }));
                login.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildUserMenu(RenderTreeBuilder builder, ClaimsPrincipal user)
        {
            builder.OpenComponent<MudMenu>(2);
            builder.AddComponentParameter(3, "Color", Color.Inherit);
            builder.AddComponentParameter(4, "AnchorOrigin", Origin.BottomLeft);
            builder.AddComponentParameter(5, "TransformOrigin", Origin.TopCenter);
            builder.AddAttribute(6, "ActivatorContent", (RenderFragment)(activator =>
            {
                activator.OpenComponent<MudTooltip>(7);
                // The tooltip shows the GivenName claim, and a missing claim leaves the text null.
                activator.AddComponentParameter(8, "Text", GetClaim(user, ClaimTypes.GivenName));
                activator.AddAttribute(9, "ChildContent", (RenderFragment)(avatar =>
                {
                    avatar.OpenComponent<MudAvatar>(10);
                    avatar.AddAttribute(11, "ChildContent", (RenderFragment)(content => BuildAvatarContent(content, user, 12)));
                    avatar.CloseComponent();
                }));
                activator.CloseComponent();
            }));
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(card => BuildUserCard(card, user)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Fills an avatar: with a Thumbprint claim its value becomes the image source, otherwise
        /// the first character of GivenName is shown, so a given name "Abc" renders A. Callers pass
        /// a base sequence and this method uses it and the next two, so 12 takes 12 to 14 and 24
        /// takes 24 to 26, which is why the callers continue at 15 and 27.
        /// </summary>
        private static void BuildAvatarContent(RenderTreeBuilder builder, ClaimsPrincipal user, int sequence)
        {
            if (string.IsNullOrEmpty(GetClaim(user, ClaimTypes.Thumbprint)))
            {
                // A missing GivenName yields null content, while an empty one yields the default
                // char.
                builder.AddContent(sequence, GetClaim(user, ClaimTypes.GivenName)?.FirstOrDefault());
                return;
            }
            builder.OpenComponent<MudImage>(sequence + 1);
            // Single throws if the claim appears more than once, as does SingleOrDefault inside
            // GetClaim, so the principal must carry at most one Thumbprint claim.
            builder.AddComponentParameter(sequence + 2, "Src", user.Claims.Single(s => s.Type == ClaimTypes.Thumbprint).Value);
            builder.CloseComponent();
        }

        /// <summary>
        /// The card header repeats the avatar and shows the GivenName as an h6 title, and the body
        /// is delegated to BuildCardContent.
        /// </summary>
        private void BuildUserCard(RenderTreeBuilder builder, ClaimsPrincipal user)
        {
            builder.OpenComponent<MudCard>(16);
            builder.AddComponentParameter(17, "Elevation", 0);
            builder.AddComponentParameter(18, "Square", true);
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(20);
                card.AddAttribute(21, "CardHeaderAvatar", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudAvatar>(22);
                    header.AddAttribute(23, "ChildContent", (RenderFragment)(content => BuildAvatarContent(content, user, 24)));
                    header.CloseComponent();
                }));
                card.AddAttribute(27, "CardHeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudText>(28);
                    header.AddComponentParameter(29, "Typo", Typo.h6);
                    header.AddAttribute(30, "ChildContent", (RenderFragment)(text => text.AddContent(31, GetClaim(user, ClaimTypes.GivenName))));
                    header.CloseComponent();
                }));
                card.CloseComponent();
                card.OpenComponent<MudCardContent>(33);
                card.AddAttribute(34, "ChildContent", (RenderFragment)(content => BuildCardContent(content, user)));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the dropdown body: status chips and a divider inside one div, then the menu items
        /// below it.
        /// </summary>
        private void BuildCardContent(RenderTreeBuilder builder, ClaimsPrincipal user)
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "mt-0 mb-4");
            // The Role claim holds JSON that is deserialized into Role for its RoleName; malformed
            // JSON throws JsonException during render, and a JSON null shows no text.
            if (!string.IsNullOrEmpty(GetClaim(user, ClaimTypes.Role)))
            {
                builder.OpenComponent<MudChip<string>>(37);
                builder.AddComponentParameter(38, "Size", Size.Small);
                builder.AddComponentParameter(39, "Color", Color.Info);
                builder.AddAttribute(40, "ChildContent", (RenderFragment)(chip =>
                    chip.AddContent(41, JsonSerializer.Deserialize<Role>(user.Claims.Single(s => s.Type == ClaimTypes.Role).Value)?.RoleName)));
                builder.CloseComponent();
            }
            // Active members see their team name in the success colour, inactive ones a warning
            // chip that opens the orders page through OpenOrdersAsync.
            if (groupMember != null)
            {
                if (groupMember.IsActive)
                {
                    builder.OpenComponent<MudChip<string>>(42);
                    builder.AddComponentParameter(43, "Size", Size.Small);
                    builder.AddComponentParameter(44, "Color", Color.Success);
                    builder.AddAttribute(45, "ChildContent", (RenderFragment)(chip => chip.AddContent(46, groupMember.Name)));
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<MudChip<string>>(47);
                    builder.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenOrdersAsync));
                    builder.AddComponentParameter(49, "Size", Size.Small);
                    builder.AddComponentParameter(50, "Color", Color.Warning);
                    builder.AddAttribute(51, "ChildContent", (RenderFragment)(chip => chip.AddMarkupContent(52, "团队已下线")));
                    builder.CloseComponent();
                }
            }
            builder.OpenComponent<MudDivider>(53);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<MudMenuItem>(55);
            builder.AddComponentParameter(56, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 8H4V6h16v2zm-2-6H6v2h12V2zm4 10v8c0 1.1-.9 2-2 2H4c-1.1 0-2-.9-2-2v-8c0-1.1.9-2 2-2h16c1.1 0 2 .9 2 2zm-6 4l-6-3.27v6.53L16 16z\"/>");
            builder.AddComponentParameter(57, "Href", "subscription");
            builder.AddAttribute(58, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(59, "订阅企业版")));
            builder.CloseComponent();

            // The member-center item is left out whenever the .NET runtime reports iOS, Mac
            // Catalyst or macOS.
            if (!OperatingSystem.IsIOS() && !OperatingSystem.IsMacCatalyst() && !OperatingSystem.IsMacOS())
            {
                builder.OpenComponent<MudMenuItem>(60);
                builder.AddComponentParameter(61, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 20v-6h4v6h5v-8h3L12 3 2 12h3v8z\"/>");
                builder.AddComponentParameter(62, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenUserCenterAsync));
                builder.AddAttribute(63, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(64, "会员中心")));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudMenuItem>(65);
            builder.AddComponentParameter(66, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 7l-1.41 1.41L18.17 11H8v2h10.17l-2.58 2.58L17 17l5-5zM4 5h8V3H4c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h8v-2H4V5z\"/>");
            // Logout is a plain route link, like the login button.
            builder.AddComponentParameter(67, "Href", "logout");
            builder.AddAttribute(68, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(69, "退出登录")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Returns the value of the only claim of the given type, or null when there is none; more
        /// than one match throws InvalidOperationException.
        /// </summary>
        private static string? GetClaim(ClaimsPrincipal user, string type)
        {
            return user.Claims.SingleOrDefault(s => s.Type == type)?.Value;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs once after the first render; ticket is read only inside click handlers, so no
            // re-render is requested after it arrives, and a click before the load finishes sends
            // an empty ticket.
            if (firstRender)
            {
                // A null from storage is kept as an empty string.
                ticket = await _systemAPI.GetSecureStorageAsync(MySettings.Ticket) ?? "";
            }
        }

        protected override void OnParametersSet()
        {
            // Re-read on every parameter update, so a changed cascaded value refreshes the chips
            // on the next render, and a missing template clears groupMember.
            groupMember = mainTemplete?.MyGroupMember;
        }

        /// <summary>
        /// Both openers append the current ticket as the last query value and hand the finished URL
        /// to the system API's browser opener.
        /// </summary>
        private async Task OpenOrdersAsync()
        {
            await _systemAPI.BrowerOpenAsync("https://portal.example/User/Orders?productId=1&ticket=" + ticket);
        }

        private async Task OpenUserCenterAsync()
        {
            await _systemAPI.BrowerOpenAsync("https://portal.example/user?ticket=" + ticket);
        }
    }
}
