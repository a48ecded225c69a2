/*
 * Renders nothing; BuildRenderTree adds no content to the tree.
 */
using Microsoft.AspNetCore.Components;

namespace BELVIRIA.Shared.Base.Shared.MyComponents;

public class MyWeixinFuwuhao :  ComponentBase
{
	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
	}
}
