using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace BELVIRIA.Shared.Base.Shared.MyComponents;

/// <summary>
/// 显示系统底部的版权等信息
/// </summary>
public partial class MyFooter : ComponentBase
{
}
