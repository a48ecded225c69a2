/*
 * Shows a closable error alert with a fixed no-access message. Clicking the close icon does not
 * just hide the alert; it triggers close, which navigates away through the injected
 * NavigationManager.
 */
using Microsoft.AspNetCore.Components;

namespace BELVIRIA.Shared.Base.Shared.MyComponents;

public class NoPermissionMessage : ComponentBase
{

	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<global::MudBlazor.MudAlert>(0);
		__builder.AddComponentParameter(1, "Severity", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Severity>(global::MudBlazor.Severity.Error));
		__builder.AddComponentParameter(2, "ShowCloseIcon", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Boolean>(true));
		// CloseIconClicked is wired to close, so dismissing the alert leaves the page instead of
		// removing only the alert.
		__builder.AddComponentParameter(3, "CloseIconClicked", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::MudBlazor.MudAlert>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::MudBlazor.MudAlert>(this, new Action(close))));
		__builder.AddAttribute(4, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
		__builder2.AddMarkupContent(5, "\r\n    您没有访问权限。\r\n");
		}
		));
		__builder.CloseComponent();
	}

	[Inject]
	NavigationManager _nav { get; set; }

	/// <summary>
	/// The call uses forceLoad false, so it stays an in-app navigation without a full reload. It
	/// uses replace false, so the current page stays in browser history and Back returns to it.
	/// </summary>
	void close()
	{
		_nav.NavigateTo("",false,false);
	}
}
