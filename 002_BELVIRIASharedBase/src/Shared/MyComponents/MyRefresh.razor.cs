/*
 * Shows a tooltip-wrapped MudIconButton that reloads the current page. A click goes through an
 * EventCallback to refresh, which calls the injected NavigationManager. The button has no
 * parameters and holds no state.
 */
using Microsoft.AspNetCore.Components;

namespace BELVIRIA.Shared.Base.Shared.MyComponents;

public class MyRefresh :  ComponentBase
{
	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<global::MudBlazor.MudTooltip>(0);
		__builder.AddComponentParameter(1, "Text", "刷新");
		__builder.AddAttribute(2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
		__builder2.OpenComponent<global::MudBlazor.MudIconButton>(3);
		__builder2.AddComponentParameter(4, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Inherit));
		__builder2.AddComponentParameter(5, "Icon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>("<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>"));
		__builder2.AddComponentParameter(6, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Action(refresh))));
		__builder2.CloseComponent();
		}
		));
		__builder.CloseComponent();
	}

	/// <summary>
	/// Supplied by Blazor dependency injection, so it is set before any click can reach refresh.
	/// </summary>
	[Inject]
	NavigationManager _nav { get; set; }

	/// <summary>
	/// Refresh(true) forces a full browser reload of the current URI instead of an in-app refresh.
	/// All component state on the page is therefore rebuilt from scratch.
	/// </summary>
	void refresh()
	{
		_nav.Refresh(true);
	}
}
