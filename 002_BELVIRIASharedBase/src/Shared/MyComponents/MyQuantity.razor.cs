/*
 * Displays a nullable decimal as MudText whose color is picked from its sign. OnParametersSet sets
 * the color before each render: Warning for negative values, Info for positive ones, and Error for
 * zero. A null value also falls to Error, because both comparisons with null are false.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;


namespace BELVIRIA.Shared.Base.Shared.MyComponents;

public class MyQuantity: ComponentBase
{
	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<global::MudBlazor.MudText>(0);
		__builder.AddComponentParameter(1, "Color", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(color));
		__builder.AddAttribute(2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) => {
		__builder2.AddContent(3, num);
		}
		));
		__builder.CloseComponent();
	}

	[Parameter]
	public decimal ? num { get; set; }

	MudBlazor.Color color;

	/// <summary>
	/// Runs on every parameter update, so the color always matches the current num before
	/// BuildRenderTree reads the field.
	/// </summary>
	protected override void OnParametersSet()
	{
		if ( num < 0)
		{
			color = Color.Warning;
		}else
		if (num > 0)
		{
			color = Color.Info;
		}
		else
		{
			color = Color.Error;
		}
	}

}
