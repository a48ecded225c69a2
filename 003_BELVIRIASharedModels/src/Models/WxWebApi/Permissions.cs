using System;

namespace BELVIRIA.Shared.Models.Models.WxWebApi;

/// <summary>
/// 用户权限
/// </summary>
[Flags]
public enum Permissions
{
    /// <summary>
    /// 查看权限
    /// </summary>
    View =  1,
    /// <summary>
    /// 新增权限
    /// </summary>
    Insert = 2,
    /// <summary>
    /// 修改权限
    /// </summary>
    Update = 4,
    /// <summary>
    /// 删除权限
    /// </summary>
    Delete = 8,
    /// <summary>
    /// 设置权限
    /// </summary>
    Setup = 16,
}
