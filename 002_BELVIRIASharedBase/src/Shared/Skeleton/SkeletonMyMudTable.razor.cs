/*
 * Parameters for a table placeholder: dense layout, title, whether to show the table, and an
 * add-link URL.
 */
using Microsoft.AspNetCore.Components;
namespace BELVIRIA.Shared.Base.Shared.Skeleton;
public partial class SkeletonMyMudTable : ComponentBase
{
    [Parameter]
    public bool Dense { get; set; }
    [Parameter]
    public string Title { get; set; }
    [Parameter]
    public bool showtable { get; set; }
    [Parameter]
    public string AddUrl { get; set; }
}
