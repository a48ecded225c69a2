/*
 * Renders up to two MudChip tags for one piece: an info chip when the cascaded settings judge the
 * piece's time to be overtime, and a warning chip showing the piece's group when it is not single.
 * Nothing renders until both the piece and the template's settings are available.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using MudBlazor.Charts;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Services;

namespace BELVIRIA.Shared.Pages.Piece.Components;

public partial class ShowInfoTips : ComponentBase
{
    /// <summary>
    /// The null! initializer only silences nullable warnings, so the render check below still tests
    /// for null.
    /// </summary>
    [Parameter]
    public Models.DB.Piece model { get; set; } = null!;
    /// <summary>
    /// Cascaded from an ancestor and may be absent, which is why settings are read through ?.
    /// </summary>
    [CascadingParameter] public MainTemplete MainTemplete { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // If either the piece or the settings is missing, the component renders empty output.
        if (model is not null && MainTemplete?.settings is not null)
        {
            // A piece without a time shows no overtime tag.
            if (model.DateTime.HasValue && MainTemplete.settings.IsOverTime(model.DateTime.Value))
            {
                // Fixed sequence numbers 0–3 for this chip and 4–7 for the group chip let the diff
                // match each chip across renders even when the other one is skipped.
                builder.OpenComponent<MudChip<string>>(0);
                builder.AddComponentParameter(1, "Color", Color.Info);
                builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(chip =>
                {
                    chip.AddMarkupContent(3, "加班");
                }));
                builder.CloseComponent();
            }
            // Only pieces that are not single show their Group text.
            if (!model.IsSingle)
            {
                builder.OpenComponent<MudChip<string>>(4);
                builder.AddComponentParameter(5, "Color", Color.Warning);
                builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(chip =>
                {
                    chip.AddContent(7, model.Group);
                }));
                builder.CloseComponent();
            }
        }
    }
}
