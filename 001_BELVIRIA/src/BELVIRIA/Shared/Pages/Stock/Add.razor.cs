/*
 * Code-behind for a Blazor page at /stock/add that collects several stock entries in memory and
 * then posts them together. submit checks the chosen product and a positive quantity, negates the
 * quantity when toggle is off, appends the entry to models, and starts a fresh entry. updatestock
 * sends the whole models list in one request and clears it on success. search supplies the product
 * autocomplete from _productLists. submit and updatestock both return early while issubmitting is
 * set, and that flag is written through the callback given to MyDisposableService.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using MudBlazor;
using System.ComponentModel.DataAnnotations;
using BELVIRIA.Shared.Base;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Pages.Stock
{
    [Route("/stock/add")]
    public partial class Add
    {
        [Inject]
        private IProductLists _productLists { get; set; } = default!;
        [Inject]
        private ISnackbar _snackbar { get; set; } = default!;
        [Inject]
        private NavigationManager _nav { get; set; } = default!;
        [Inject]
        private IHttpClient _http { get; set; } = default!;
        #region 字段与属性
        private ErrMessage err = new();
        /// <summary>
        /// The entry being edited; after it is added to models it is replaced by a new object, so
        /// each list item is a separate instance.
        /// </summary>
        private BELVIRIA.Shared.Models.DB.Stock model = new();
        private List<BELVIRIA.Shared.Models.DB.Stock> models = new();
        private DateTime? dt = DateTime.Today;
        private bool issubmitting;
        private string highterstring = string.Empty;

        [Required(ErrorMessage = "产品不能为空。")]
        private Models.DB.Product? product;
        private IEnumerable<Models.DB.Product> products;
        #endregion


        #region 控件引用
        private MudAutocomplete<Models.DB.Product> autoField;
        private MudNumericField<decimal?> numericField;
        MudTextField<string> remarkField;
        #endregion
        private async Task submit()
        {
            err = new();

            if (issubmitting is true) return; // 防止循环触发

            using var _ = new MyDisposableService((value) => issubmitting = value);

            if (product != null)
            {
                model.ProductId = product.Id;
            }
            else
            {
                err.ErrMsg = "产品不能为空。";
                if (this.autoField != null)
                {
                    // Focus goes back to the product picker so the missing product can be chosen
                    // right away.
                    await this.autoField.FocusAsync();
                }
                return;
            }
            // A null quantity does not get here: the Required rule on Stock.Quantity stops the
            // form's submit first.
            if (model.Quantity <= 0)
            {
                err.ErrMsg = "数量必须大于0";
                if (this.numericField != null)
                {
                    await this.numericField.FocusAsync();
                }
                return;
            }
            err.ErrMsg = string.Empty;

            // Runs after the positive check, so entering 5 with toggle false stores -5.
            if (!toggle)
            {
                model.Quantity = model.Quantity * -1;
            }
            models.Add(model);
            // Only Remarks carries over to the next entry, so a remark typed once stays while
            // product and quantity start empty.
            model = new Models.DB.Stock() { Remarks = model.Remarks };

            if (this.autoField != null)
            {
                await this.autoField.FocusAsync();
            }

        }
        private async Task updatestock()
        {
            // An empty batch sends nothing.
            if (models.Count <= 0) return;

            if (issubmitting is true) return; // 防止循环触发

            using var _ = new MyDisposableService((value) => issubmitting = value);

            err = new(); // 初始化错误消息对象

            // On failure models is left as it is, so the same batch can be sent again.
            var result = await this._http.PostAsync<List<Models.DB.Stock>>("evtano/stock", models);
            // 检查操作结果是否成功
            if (result?.IsSuccess == true)
            {
                model = new();
                models.Clear();
                // 操作成功，显示成功消息
                _snackbar.Add("更新库存成功", Severity.Success);
                _productLists.RefreshProductsAsync(); //更新产品列表。
            }
            else
            {
                // 操作失败，更新错误消息
                err.ErrMsg = result?.ErrMsg ?? MySettings.FailedString;
            }
        }
        bool loading;
        private void closeiconClicked(Models.DB.Stock stock)
        {
            // Takes the clicked entry out of the batch before it is posted.
            this.models.Remove(stock);
        }
        protected override Task OnInitializedAsync()
        {
            _productLists.RefreshProductsAsync();
            return base.OnInitializedAsync();

        }
        #region 搜索
        private async Task<IEnumerable<Models.DB.Product>> search(string value, CancellationToken c)
        {
            // Empty input gives no suggestions and does not load products.
            if (string.IsNullOrEmpty(value))
            {
                return Array.Empty<Models.DB.Product>();
            }
            // While a lookup is still running, an overlapping search returns no results instead of
            // starting a second load.
            if (loading)
            {
                return Array.Empty<Models.DB.Product>();            // ✅ 关键：直接返回
            }
            using var _ = new MyDisposableService((f) => loading = f);
            {
                highterstring = value;

                products = await _productLists.GetProductsAsync(c);
                // Matches by substring of Name, ignoring case, so "ab" matches "Tabletop". A null
                // product list gives an empty result.
                return products?.Where(e => e.Name.Contains(value, StringComparison.OrdinalIgnoreCase)) ?? Array.Empty<Models.DB.Product>();
            }
        }
        #endregion
        #region Toggle
        /// <summary>
        /// Chooses the sign in submit: true keeps the entered quantity, false negates it.
        /// </summary>
        bool toggle;
        #endregion
    }
}
