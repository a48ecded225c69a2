/*
 * Declares a component class with no members of its own.
 */
using Microsoft.AspNetCore.Components;

namespace BELVIRIA.Shared.Base.Pages
{
    public class DownloadAPP : ComponentBase
    {
    }
}
