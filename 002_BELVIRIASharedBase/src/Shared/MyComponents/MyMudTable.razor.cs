using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System.Text.Json;
using BELVIRIA.Shared.Services;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Shared.Base.Shared.Skeleton;
using BELVIRIA.Shared.Base.Shared.Captures;
using BELVIRIA.Shared.Models.Models.WxWebApi;
namespace BELVIRIA.Shared.Base.Shared.MyComponents
{
    public partial class MyMudTable<T> : ComponentBase
    {
        [Inject]
        private IJSRuntime _js { get; set; }
        [Inject]
        private ILocalStorageService _localstrorage { get; set; }
        /// <summary>
        /// True sets Breakpoint.None, keeping the table layout even on small screens. False stacks
        /// rows below the Xs breakpoint.
        /// </summary>
        [Parameter]
        public bool showtable { get; set; }
        [Parameter]
        public bool ShowPager { get; set; } = true;//是否显示MudTable的分页组件
        /// <summary>
        /// 附加特性集合
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? UserAttributes { get; set; }
        /// <summary>
        /// Defaults to the full type name with every character other than a letter, digit,
        /// underscore or hyphen replaced by "_", so "BELVIRIA.Models.Order" becomes
        /// "BELVIRIA_Models_Order". It serves as both the HTML id used by capture and print and the
        /// local storage key, so tables of the same T share one saved layout unless given their own
        /// id.
        /// </summary>
        [Parameter]
        public string uniqueId { get; set; } = System.Text.RegularExpressions.Regex.Replace(typeof(T).FullName ?? typeof(T).Name, @"[^\w\-]", "_");
        /// <summary>
        /// 列集合
        /// </summary>
        [Parameter]
        public IEnumerable<T> Items { get; set; }
        /// <summary>
        /// 过滤函数
        /// </summary>
        [Parameter]
        public Func<T, bool> Filter { get; set; }//定义 MudTable
        /// <summary>
        /// 表头内容
        /// </summary>
        [Parameter]
        public RenderFragment HeaderContent { get; set; }//定义 MudTable
        /// <summary>
        /// 工具栏内容
        /// </summary>
        [Parameter]
        public RenderFragment ToolBarContent { get; set; }//定义 MudTable

        /// <summary>
        /// 行渲染模板
        /// </summary>
        [Parameter]
        [EditorRequired]
        public RenderFragment<T> RowTemplate { get; set; }//定义 MudTable
        /// <summary>
        /// 表尾
        /// </summary>
        [Parameter]
        public RenderFragment FooterContent { get; set; }//定义 MudTable
        /// <summary>
        /// 子内容
        /// </summary>
        [Parameter]
        public RenderFragment<T> ChildRowContent { get; set; }//定义 MudTable
        /// <summary>
        /// 列属性
        /// </summary>
        [Parameter]
        public RenderFragment ColGroup { get; set; }//定义 MudTable

        /// <summary>
        /// 装载状态
        /// </summary>
        [Parameter]
        public bool Loading { get; set; }
        /// <summary>
        /// 紧密型
        /// </summary>
        [Parameter]
        public bool Dense { get; set; }//定义 MudTable
        /// <summary>
        /// 确认编辑事件
        /// </summary>
        [Parameter]
        public EventCallback<MouseEventArgs> OnCommitEditClick { get; set; }//定义 MudTable
        /// <summary>
        /// 行编辑预览回调动作
        /// </summary>
        [Parameter]
        public Action<object> RowEditPreview { get; set; }//定义 MudTable
        /// <summary>
        /// 行编辑取消回调动作
        /// </summary>
        [Parameter]
        public Action<object> RowEditCancel { get; set; }//定义 MudTable
        /// <summary>
        /// 行编辑提交回调动作
        /// </summary>
        [Parameter]
        public Action<object> RowEditCommit { get; set; }//定义 MudTable
        /// <summary>
        /// 表格名称
        /// </summary>      
        [Parameter]
        public string Title { get; set; }
        /// <summary>
        /// 添加按钮URL
        /// </summary>
        [Parameter]
        public string AddUrl { get; set; }
        /// <summary>
        /// MudTable对象
        /// </summary>
        private MudTable<T> _mudTable { get; set; }
        /// <summary>
        /// indexView时首次聚焦对象按钮
        /// </summary>
        private MudIconButton _mudIconButton { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {

            if (firstRender)
            {
                // The button exists only when AddUrl is set and Items was non-null at first
                // render. While the skeleton shows, the reference stays null.
                if (_mudIconButton is not null)
                {
                    await _mudIconButton.FocusAsync();
                }
                if (!string.IsNullOrEmpty(uniqueId))
                {
                    // Local storage goes through JS interop, so it is read only after the first
                    // render. StateHasChanged is then needed because that render already used the
                    // default layout.
                    var themeSettings = await _localstrorage.GetItemAsync<MyThemeSettings>(uniqueId);
                    if (themeSettings is not null)
                    {
                        showtable = themeSettings.TableMode;
                        StateHasChanged();
                    }
                }
            }
        }
        /// <summary>
        /// 前端数据量大时，启用虚拟化
        /// </summary>
        /// <returns></returns>
        private bool useVirtualize()
        {
            // Virtualization only applies when the pager is hidden and there are more than 200
            // items. A null Items gives a null comparison, which counts as false.
            if (!ShowPager)
                return Items?.Count() > 200;
            return false;
        }
        /// <summary>
        /// 表格模式修改后
        /// </summary>
        /// <param name="e"></param>
        private async void checkedChanged(bool e)
        {
            // The field is set before the save is awaited, so the switch reflects the new value
            // even while storage is pending.
            showtable = e;
            await _localstrorage.SetItemAsync(uniqueId, new MyThemeSettings() { TableMode = showtable });
        }
    }
}
