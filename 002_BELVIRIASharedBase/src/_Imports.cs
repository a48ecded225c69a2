using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.ThemeManager;
using Blazored.LocalStorage;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using System.Web;
using BELVIRIA.Shared.Base;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Base.Models;
using BELVIRIA.Shared.Base.Models.BODB_DemoModels;
using BELVIRIA.Shared.Models;
using BELVIRIA.Shared.Models.Enum;
using BELVIRIA.Shared.Models.Interface;
using BELVIRIA.Shared.Services.Interface;

namespace BELVIRIA.Shared.Base
{
    /// <summary>
    /// Holds the shared using directives for this component library; Execute is empty and has no
    /// effect.
    /// </summary>
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
