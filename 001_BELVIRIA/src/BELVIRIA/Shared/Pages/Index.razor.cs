/*
 * Loads app info and the stored "FirstStudy" flag through the injected system API when the Index
 * page initializes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using MudBlazor;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Services.Interface;

namespace BELVIRIA.Shared.Pages
{
    public partial class Index
    {
        [Inject]
        IConfiguration _config { get; set; }//获取配置文件
        [Inject]
        ISystemAPI _systemAPI { get; set; }
        /// <summary>
        /// Starts as an empty instance so the page has a non-null value before the async load
        /// completes.
        /// </summary>
        ModelAppInfo _appInfo = new ModelAppInfo();
        bool _nevershowFirstStudy;
        protected override async Task OnInitializedAsync()
        {           
            _appInfo = await _systemAPI.GetAppInfoAsync();

            // Falls back to "False" when no preference is stored.
            var showFirstStudy = await _systemAPI.GetPreferences("FirstStudy", false.ToString());
            // bool.ToString() gives "True", so this holds only for that exact case-sensitive text.
            _nevershowFirstStudy = showFirstStudy == true.ToString();

        }
    }
}
