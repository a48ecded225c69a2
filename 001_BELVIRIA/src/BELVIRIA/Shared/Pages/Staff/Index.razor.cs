/*
 * Route /staff renders just the List component with no parameters, acting as the staff list page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BELVIRIA.Shared.Pages.Staff;

[Route("/staff")]
public class Index : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<List>(0);
        builder.CloseComponent();
    }
}
