using Microsoft.AspNetCore.Components;

namespace BELVIRIA.Shared.Base.Shared.MyComponents
{
    public partial class Loading : ComponentBase
    {
    }
}
