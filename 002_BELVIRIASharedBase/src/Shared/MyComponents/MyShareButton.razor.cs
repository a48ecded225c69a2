/*
 * Renders a tooltip-wrapped MudIconButton that asks the injected ISystemAPI to start a share
 * request. While the request runs, the button is disabled through the loading flag. The flag is
 * written only by the disposable helper that capture creates, and the next render reads it.
 */
using Microsoft.AspNetCore.Components;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Base.Shared.MyComponents;

public class MyShareButton:  ComponentBase
{
	/// <summary>
	/// Bound to the button's Disabled parameter. It changes only through the callback handed to
	/// MyDisposableService in capture.
	/// </summary>
	bool loading;

	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<global::MudBlazor.MudTooltip>(0);
		__builder.AddComponentParameter(1, "Text", "分享");
		__builder.AddAttribute(2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
		__builder2.OpenComponent<global::MudBlazor.MudIconButton>(3);
		__builder2.AddComponentParameter(4, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(loading));
		__builder2.AddComponentParameter(5, "Icon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.String>("<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 18c1.1 0 1.99-.9 1.99-2L22 6c0-1.11-.9-2-2-2H4c-1.11 0-2 .89-2 2v10c0 1.1.89 2 2 2H0v2h24v-2h-4zM4 16V6h16v10.01L4 16zm9-6.87c-3.89.54-5.44 3.2-6 5.87 1.39-1.87 3.22-2.72 6-2.72v2.19l4-3.74L13 7v2.13z\"/>"));
		__builder2.AddComponentParameter(6, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Inherit));
		__builder2.AddComponentParameter(7, "OnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Func<System.Threading.Tasks.Task>(capture))));
		__builder2.CloseComponent();
		}
		));
		__builder.CloseComponent();
	}

	[Inject]
	ISystemAPI _systemapi { get; set; }

	/// <summary>
	/// The helper is declared with using, so it is disposed when the awaited call completes or
	/// throws. ShareRequst is called with two empty strings, so nothing from this component is
	/// passed along.
	/// </summary>
	async Task capture()
	{						
		using MyDisposableService _ = new(value => loading = value);
		await _systemapi.ShareRequst("","");
	}
}
