/*
 * Renders the /login/error route as a MyMessageInfo box with a fixed notice and a back-button
 * label.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Text.Json;
using BELVIRIA.Shared.Base.Shared.MyComponents;

namespace BELVIRIA.Shared.Base.Pages
{
    [Route("/login/error")]
    public class Error : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MyMessageInfo>(0);
            builder.AddComponentParameter(1, "Text", "您团队的数据库已经过期。");
            builder.AddComponentParameter(2, "ButtonText", "返回");
            builder.CloseComponent();
        }

        private void Submit()
        {
            // The relative "index" resolves against the app's base URI, and forceLoad true reloads
            // the whole app rather than routing in place.
            _nav.NavigateTo("index", true);
        }
        #region 构造函数
        [Inject]
        private NavigationManager _nav { get; set; }
        #endregion
    }
}
