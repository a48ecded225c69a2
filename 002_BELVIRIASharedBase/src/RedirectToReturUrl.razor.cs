/*
 * Sends the browser to the ReturnUrl query value when that value resolves under the app's base URI
 * and does not contain "logout"; otherwise it sends the browser to the base URI. Both paths force
 * a full page reload.
 */
using System;
using Microsoft.AspNetCore.Components;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using Microsoft.Extensions.Configuration;

namespace BELVIRIA.Shared.Base
{
    public class RedirectToReturUrl : ComponentBase
    {
        [Parameter]
        [SupplyParameterFromQuery]
        public string ReturnUrl { get; set; }

        #region 构造函数
        protected override void OnInitialized()
        {
            Uri target = null;
            if (!string.IsNullOrEmpty(ReturnUrl) && !ReturnUrl.Contains("logout")
                && IsWithinApp(ReturnUrl, out target))
            {
                _nav.NavigateTo(target.AbsoluteUri, true);
            }
            else
            {
                _nav.NavigateTo(_nav.BaseUri, forceLoad: true);
            }
        }
        private bool IsWithinApp(string returnUrl, out Uri target)
        {
            target = null;
            Uri baseUri = new Uri(_nav.BaseUri);
            if (!Uri.TryCreate(baseUri, returnUrl, out Uri resolved))
            {
                return false;
            }
            if (!baseUri.IsBaseOf(resolved))
            {
                return false;
            }
            target = resolved;
            return true;
        }

        [Inject]
        private NavigationManager _nav { get; set; }
        #endregion
    }
}
