/*
 * Lists the products a parent passes in and deletes one by id. After the server confirms a DELETE
 * to evtano/product/{id}, the item is removed from the same list object the parent holds. A
 * success snackbar then names it, and the shared product lists are asked to refresh. A failed or
 * missing response shows an error snackbar instead.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Shared.Services.Interface;

namespace BELVIRIA.Shared.Pages.Product.Components
{
    public partial class ShowProducts
    {
        [Parameter]
        public IList<Models.DB.Product> products { get; set; }

        [Parameter]
        public bool loading { get; set; }

        [Parameter]
        public bool hiddenCategory { get; set; }

        [Inject]
        private IProductLists ProductLists { get; set; }

        [CascadingParameter]
        public MainTemplete MainTemplete { get; set; }

        protected async Task<string> delete(int id)
        {
            // While the parent reports loading, no request is sent and the fixed wait text is
            // returned.
            if (loading)
            {
                return "请稍候！";
            }

            var err = await _http.DeleteAsync($"evtano/product/{id}");
            if (err?.IsSuccess == true)
            {
                // Ids must be unique in the list, because SingleOrDefault throws on two matches.
                // An id that is not in the list skips both the removal and the snackbar.
                var selected = products?.SingleOrDefault(s => s.Id == id);
                if (selected is not null)
                {
                    products?.Remove(selected);
                    Snackbar.Add(selected.Name + "已经被删除", Severity.Success);

                    ProductLists.RefreshProductsAsync();
                }
            }
            else
            {
                // A null response also lands here and is shown as MySettings.FailedString.
                Snackbar.Add(err?.ErrMsg ?? MySettings.FailedString, Severity.Error);
            }

            // The delete button's callback drops the returned text, so the snackbars above are what
            // the user sees.
            return err?.ErrMsg ?? MySettings.FailedString;
        }
        [Parameter]
        public string searchString1 { get; set; } = string.Empty;

        [Inject]
        ISnackbar Snackbar { get; set; }

        [Inject]
        private IHttpClient _http { get; set; }
    }
}
