/*
 * Entity naming a role and its flag set of permissions, which is serialized to JSON as names.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using BELVIRIA.Shared.Models.DB;
namespace BELVIRIA.Shared.Models.Models.WxWebApi
{
    public class Role: MySharedTableColumns
    {
        [Required]
        public string RoleName { get; set; } = string.Empty; // 角色名称

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public Permissions Permissions { get; set; } // 使用权限枚举

        // 检查权限的方法
        public bool HasPermission(Permissions permission)
        {
            // True only when every requested bit is held. A View|Insert role passes View but fails
            // View|Update, and a value with no bits always passes.
            return (Permissions & permission) == permission; // 检查是否拥有特定权限
        }
    }
}
