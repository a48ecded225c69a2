using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using MudBlazor;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Services.Interface;

namespace BELVIRIA.Shared.Base.Shared
{
    /// <summary>
    /// The app shell that MainLayout renders around every page: theme, app bar, navigation drawer
    /// and footer. It cascades itself so pages can read the shared workshop settings, the product
    /// id of this app and the team membership, and it restores the session from the stored ticket
    /// before the page body is shown.
    /// </summary>
    public partial class MainTemplete
    {
        [Inject] private IConfiguration config { get; set; } = default!;
        [Inject] private IHttpClient _http { get; set; } = default!;
        [Inject] private ISystemAPI _sys { get; set; } = default!;
        [Inject] private IiAPservice _iap { get; set; } = default!;

        [Parameter] public RenderFragment? ChildContent { get; set; }

        /// <summary>
        /// The workshop settings (overtime plan, master piece-work); null until loaded.
        /// </summary>
        public Settings? settings { get; private set; }

        public string CurrentProductId => config["CurrentProductId"] ?? "1";

        public GroupMember? MyGroupMember { get; private set; }

        private bool ready;
        private bool drawerOpen = true;
        private bool darkMode;

        private readonly List<NaveMenuItem> menu =
        [
            new() { Title = "首页", Href = "", Icon = Icons.Material.Filled.Home },
            new() { Title = "计件", Href = "piece", Icon = Icons.Material.Filled.Assignment },
            new() { Title = "出入库", Href = "stock", Icon = Icons.Material.Filled.SwapVert },
            new() { Title = "日工资", Href = "salary", Icon = Icons.Material.Filled.Payments },
            new() { Title = "月工资", Href = "salary/month", Icon = Icons.Material.Filled.CalendarMonth },
            new() { Title = "库存", Href = "inventory", Icon = Icons.Material.Filled.Inventory },
            new() { Title = "生产报表", Href = "reports/todaysproducts", Icon = Icons.Material.Filled.BarChart },
            new() { Title = "", Divider = true },
            new() { Title = "员工", Href = "staff", Icon = Icons.Material.Filled.People },
            new() { Title = "产品", Href = "product", Icon = Icons.Material.Filled.Category },
            new() { Title = "小组", Href = "group", Icon = Icons.Material.Filled.Groups },
            new() { Title = "分类", Href = "category", Icon = Icons.Material.Filled.AccountTree },
            new() { Title = "设置", Href = "settings", Icon = Icons.Material.Filled.Settings },
            new() { Title = "", Divider = true },
            new() { Title = "订阅", Href = "subscription", Icon = Icons.Material.Filled.WorkspacePremium },
            new() { Title = "关于", Href = "about", Icon = Icons.Material.Filled.Info },
        ];

        protected override async Task OnInitializedAsync()
        {
            darkMode = (await _sys.GetAppInfoAsync()).IsDarkMode;
            if (await _http.LoginFromTicket())
            {
                await GetDbSettings();
                MyGroupMember = await _iap.GetGroupMemberAsync(Convert.ToInt32(CurrentProductId));
            }
            ready = true;
        }

        /// <summary>
        /// Loads the settings row from the server and keeps it for every page.
        /// </summary>
        public async Task<Settings?> GetDbSettings()
        {
            settings = await _http.GetAsync<Settings>("evtano/settings/1");
            return settings;
        }

        /// <summary>
        /// Replaces the shared settings after a save, and re-renders so every page follows them.
        /// </summary>
        public void SetDbSettings(Settings value)
        {
            settings = value;
            StateHasChanged();
        }
    }
}
