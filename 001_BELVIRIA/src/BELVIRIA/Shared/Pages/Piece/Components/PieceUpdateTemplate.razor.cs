/*
 * Binds a Piece entry for editing and keeps its staff, product, time and prices in step.
 * Initialization loads groups and staff, then re-runs staff selection if the entry already names
 * someone. Picking a staff member restores that person's last entry from browser local storage.
 * Changing the product, date or time reprices the entry through the cascading MainTemplete
 * settings. Changes are pushed back through ModelChanged.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Pages.Piece.Components
{
    public partial class PieceUpdateTemplate
    {
        private DateTime? dt = DateTime.Now;
        /// <summary>
        /// The time of day at load, for example 14:30 when opened at half past two; dateChanged and
        /// timeChanged combine it with the picked day.
        /// </summary>
        private TimeSpan? ts = DateTime.Now - DateTime.Now.Date;
        private string SearchedText;
        [Inject]
        NavigationManager _nav { get; set; }
        [Inject]
        IProductLists _productLists { get; set; } = default!;
        [Inject]
        IHttpClient _http { get; set; } = default!;
        [Inject]
        ILocalStorageService _localstorage { get; set; } = default!;
        [Inject]
        IBrowserViewportService _browser { get; set; } = default!;
        IList<Models.DB.Group> groups;
        IList<Models.DB.Staff> staffs;
        bool mychecked;
        IEnumerable<Models.DB.Product> products;
        PickerVariant pickerVariant;
        bool loading = false;
        MudNumericField<decimal?> QuantityField;
        MudAutocomplete<Models.DB.Product> AutocompleteField;
        [Required(ErrorMessage = "请选择一个产品。")]
        Models.DB.Product product = new();
        /// <summary>
        /// An empty name leaves the entry untouched. A name matching no staff only sets StaffName.
        /// Two staff with the same name make SingleOrDefault throw.
        /// </summary>
        private async Task StaffSelected(string staffName)
        {
            if (Model is null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(staffName))
            {
                Model.StaffName = staffName;
                var staff = staffs?.SingleOrDefault(s => s.Name == staffName);
                if (staff is not null)
                {
                    Model.DateTime = DateTime.Now;
                    Model.StaffID = staff.StaffID;
                    Model.Group = staff.Group?.Name ?? string.Empty;
                    // The last entry is stored under the staff name as key. Group and StaffName2
                    // are restored only when its product still resolves, after repricing.
                    var lastPiece = await _localstorage.GetItemAsync<Models.DB.Piece>(staffName);
                    if (lastPiece is not null)
                    {
                        Model.ProductId = lastPiece.ProductId;
                        var lastProduct = await _productLists.GetProductAsync(Model.ProductId);
                        if (lastProduct is not null)
                        {
                            product = lastProduct;
                            await productChanged(product);
                            Model.Group = lastPiece.Group;
                            Model.StaffName2 = lastPiece.StaffName2;
                        }
                    }
                }
                await changed();
            }
        }
        /// <summary>
        /// Nothing happens until the entry has a DateTime, because both prices are derived from
        /// that moment. Settings are fetched once if MainTemplete has none yet.
        /// </summary>
        private async Task productChanged(Models.DB.Product v)
        {
            if (Model is not null && v is not null)
            {
                if (Model.DateTime.HasValue)
                {
                    product = v;
                    Model.ProductId = product.Id;
                    if (MainTemplete?.settings is null && MainTemplete is not null)
                    {
                        await MainTemplete.GetDbSettings();
                    }
                    if (MainTemplete?.settings is not null)
                    {
                        Model.Price = MainTemplete.settings.OverTimePrice(product.DefaultPrice, Model.DateTime.Value);
                        Model.Price2 = MainTemplete.settings.OverTimePrice(product.DefaultPrice2, Model.DateTime.Value);
                    }
                    await changed();
                }
            }
        }
        /// <summary>
        /// An empty query returns no products. A query arriving while a fetch is running also
        /// returns none instead of waiting.
        /// </summary>
        private async Task<IEnumerable<Models.DB.Product>> search(string value, CancellationToken c)
        {
            SearchedText = value;
            if (string.IsNullOrEmpty(value))
            {
                return [];
            }
            if (loading is true)
            {
                return [];
            }
            using var _ = new MyDisposableService(f => loading = f);
            products = await _productLists.GetProductsAsync(c);
            // Matching is a case-insensitive substring test, so "bolt" matches "Hex BOLT".
            return products?.Where(e => e.Name.Contains(value, StringComparison.OrdinalIgnoreCase));
        }
        protected override async Task OnInitializedAsync()
        {
            var breakpoint = await _browser.GetCurrentBreakpointAsync();
            groups = await _http.GetMemoryCacheAsync<IList<Models.DB.Group>>("evtano/group");
            staffs = await _http.GetMemoryCacheAsync<IList<Models.DB.Staff>>("evtano/staff");
            _productLists.RefreshProductsAsync();
            if (breakpoint == Breakpoint.Xs)
            {
                pickerVariant = PickerVariant.Dialog;
            }
            if (staffs is not null)
            {
                // Ordering by the bool puts non-technical staff (false) before technical staff,
                // each group by StaffID.
                staffs = [.. staffs.OrderBy(o => o.IsTechnical).ThenBy(t => t.StaffID)];
            }
            // An entry passed in with a staff name gets the same restore and repricing as a manual
            // pick.
            if (Model is not null && !string.IsNullOrEmpty(Model.StaffName))
            {
                await StaffSelected(Model.StaffName);
            }
        }
        [CascadingParameter]
        public MainTemplete? MainTemplete { get; set; }
        [Parameter]
        public Models.DB.Piece? Model { get; set; }
        [Parameter]
        public EventCallback<Models.DB.Piece> ModelChanged { get; set; }

        private async Task timeChanged()
        {
            if (ts is not null && Model?.DateTime is not null)
            {
                // Keeps the day and replaces the clock time: day D at 09:00 with ts 18:15 becomes
                // day D at 18:15. productChanged then reprices and notifies the page.
                Model.DateTime = Model.DateTime.Value.Date.Add(ts.Value);
                await productChanged(product);
            }
        }

        /// <summary>
        /// The date picker gives the day only: the picked time of day is kept, then the entry is
        /// repriced because overtime depends on the time.
        /// </summary>
        private async Task dateChanged(DateTime? date)
        {
            if (Model is null)
            {
                return;
            }
            // A cleared date sets DateTime to null, so productChanged skips repricing and only the
            // change notification runs.
            Model.DateTime = date?.Date.Add(ts ?? TimeSpan.Zero);
            await productChanged(product);
            await changed();
        }

        /// <summary>
        /// Tells the page that the entry changed, so it and the overtime and group chips follow.
        /// </summary>
        private Task changed() => ModelChanged.InvokeAsync(Model);
    }
}
