/*
 * Holds the parameters for a permission-aware view: fragments for the authorized, not authorized,
 * not permissioned and authorizing cases, and the permission to test. handleRole reads the user's
 * role claim, parses its JSON into a Role and asks that Role whether it grants Permissions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using BELVIRIA.Shared.Models.Models.WxWebApi;

namespace BELVIRIA.Shared.Base.Shared.MyComponents
{
    public partial class MyAuthorizedView : ComponentBase
    {
        [Parameter]
        public RenderFragment Authorized { get; set; }
        [Parameter]
        public RenderFragment NotAuthorized { get; set; }
        [Parameter]
        public RenderFragment NotPermissioned { get; set; }
        [Parameter]
        public RenderFragment Authorizing { get; set; }

        [Parameter]
        public Permissions? Permissions { get; set; }
        [Parameter]
        public bool? OtherPermissions {  get; set; }


        bool handleRole(AuthenticationState state)
        {
            // 检查 Claims 是否为空
            if (state?.User?.Claims == null || !state.User.Claims.Any())
            {
                return false;
            }

            // 获取角色 claim
            var roleClaim = state.User.Claims
                .SingleOrDefault(s => s.Type == ClaimTypes.Role)?.Value;

            // A missing or empty role claim denies; more than one role claim makes SingleOrDefault
            // throw, and that happens outside the try.
            if (string.IsNullOrEmpty(roleClaim))
            {
                return false;
            }

            // 反序列化 JSON
            try
            {
                var role = JsonSerializer.Deserialize<Role>(roleClaim);

                if (role == null)
                {
                    return false;
                }

                // 检查权限
                if (Permissions == null)
                {
                    // With no Permissions set, every user is denied, even one whose role parsed.
                    return false;
                }

                return role.HasPermission(Permissions.Value);
            }
            catch
            {
                // 反序列化失败
                return false;
            }
        }

    }
}
