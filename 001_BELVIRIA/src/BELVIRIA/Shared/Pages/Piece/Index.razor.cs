/*
 * Shows one day's piece records, filtered by staff names and an optional product name that all
 * come from the route. Each time the route parameters are set, Show fetches that day's pieces and
 * builds the staff picker's choices from them. It then filters the list and totals quantities per
 * product category. Changing the staff selection or closing the date picker does not filter in
 * place. It navigates to a new address instead, which sets the parameters again and reloads
 * through Show.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Pages.Piece.Components;
using BELVIRIA.Shared.Services;
using BELVIRIA.Shared.Services.Extensions;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Pages.Piece
{
    /// <summary>
    /// The third route adds a leading segment that is read as searchString, the product name to
    /// match. The other two routes leave it unset, so no product filter applies.
    /// </summary>
    [Route("/piece")]
    [Route("/piece/{dt:datetime?}/{name?}")]
    [Route("/piece/{searchString}/{dt:datetime?}/{name?}")]
    public class Index : ComponentBase
    {
        [Inject]
        NavigationManager _nav { get; set; }
        [Inject]
        IHttpClient _http { get; set; }
        /// <summary>
        /// Set only through the setter handed to MyDisposableService in Show, and passed to both
        /// child components as their busy flag.
        /// </summary>
        private bool loading;
        [Parameter]
        public string name { get; set; }

        [Parameter]
        public DateTime? dt
        {
            get; set;
        }
        [Parameter]
        public string searchString { get; set; }
        /// <summary>
        /// The day's pieces after the staff and product filters. It is null while Show fetches and
        /// an empty list when the fetch returns null. The List child can replace it through
        /// entitysChanged.
        /// </summary>
        private System.Collections.Generic.IList<Models.DB.Piece> entitys = null;
        /// <summary>
        /// Refreshed through HandleCancelToken on each Show call, and its token goes with the HTTP
        /// request.
        /// </summary>
        CancellationTokenSource cts;



        /// <summary>
        /// The selected staff names, parsed from name in Show or set from the picker in
        /// OnSelectedAll. An empty sequence means no staff filter.
        /// </summary>
        System.Collections.Generic.IEnumerable<string> _options = new System.Collections.Generic.HashSet<string>();//选择员工.
        /// <summary>
        /// Staff who have pieces on the chosen day, one per name. It stays null until a fetch
        /// returns data, and the picker is disabled while it is null.
        /// </summary>
        System.Collections.Generic.List<Models.DB.Staff> staffs = null;

      
        /// <summary>
        /// Per-category quantity totals over every piece of the day, taken before any staff or
        /// product filter.
        /// </summary>
        System.Collections.Generic.IList<BELVIRIA.Shared.Models.Models.ProductCategorySl> productCategorySl;
        /// <summary>
        /// labels and data are parallel arrays built from productCategorySl, so index i of each
        /// refers to the same category.
        /// </summary>
        private System.String[] labels;
        private double[] data = System.Array.Empty<double>();



        /// <summary>
        /// Lays out a toolbar with a multi-select staff picker and a date picker. Below it are two
        /// expansion panels: the summary, open at first, and the piece list.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudStack>(0);
            builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((stack) =>
            {
                stack.OpenComponent<MudBlazor.MudToolBar>(2);
                stack.AddComponentParameter(3, "WrapContent", true);
                stack.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((toolbar) =>
                {
                    toolbar.OpenComponent<MudBlazor.MudSelect<string>>(5);
                    toolbar.AddComponentParameter(6, "MultiSelection", true);
                    // The picker's label shows a count of the chosen staff rather than their
                    // names.
                    toolbar.AddComponentParameter(7, "MultiSelectionTextFunc", new Func<System.Collections.Generic.List<string>, string>(GetMultiSelectionText));
                    toolbar.AddComponentParameter(8, "SelectAll", true);
                    toolbar.AddComponentParameter(9, "SelectAllText", "选择全部");
                    toolbar.AddComponentParameter(10, "Placeholder", "选择");
                    // Selecting staff goes to OnSelectedAll, which navigates rather than filtering
                    // the list directly.
                    toolbar.AddComponentParameter(11, "SelectedValuesChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.IEnumerable<string>>(this, new Action<System.Collections.Generic.IEnumerable<string>>(OnSelectedAll)));
                    // Stays disabled until Show has built a staff list from a non-null fetch.
                    toolbar.AddComponentParameter(12, "Disabled", staffs == null);
                    // The choice the address holds, so the picker shows whom the list is filtered by.
                    toolbar.AddComponentParameter(66, "SelectedValues", _options);
                    toolbar.AddAttribute(13, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((items) =>
                    {
                        items.OpenComponent<BELVIRIA.Shared.Pages.Piece.Components.ShowStaffSelectItem>(14);
                        items.AddComponentParameter(15, "staffs", staffs);
                        items.CloseComponent();
                    }
                    ));
                    toolbar.CloseComponent();
                    toolbar.AddMarkupContent(16, "\r\n        ");
                    toolbar.OpenComponent<MudBlazor.MudDatePicker>(17);
                    // The reload runs when the picker closes, not on each date change. It relies
                    // on dt already holding the new date from the DateChanged binding below.
                    toolbar.AddComponentParameter(18, "PickerClosed", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, new Action(OnPickerChanaged)));
                    toolbar.AddComponentParameter(19, "Date", dt);
                    // A two-way binding: a picked date is written straight into dt without
                    // reloading.
                    toolbar.AddComponentParameter(20, "DateChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<System.DateTime>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, value => dt = value, dt)));
                    toolbar.CloseComponent();
                }
                ));
                stack.CloseComponent();
                stack.AddMarkupContent(21, "\r\n\r\n\r\n    ");
                stack.OpenComponent<MudBlazor.MudExpansionPanels>(22);
                stack.AddComponentParameter(23, "Gutters", false);
                stack.AddComponentParameter(24, "Class", "mt-6");
                stack.AddAttribute(25, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((panels) =>
                {
                    panels.OpenComponent<MudBlazor.MudExpansionPanel>(26);
                    panels.AddComponentParameter(27, "Gutters", false);
                    panels.AddComponentParameter(28, "Expanded", true);
                    panels.AddAttribute(29, "TitleContent", (Microsoft.AspNetCore.Components.RenderFragment)((title) =>
                    {
                        title.OpenElement(30, "div");
                        title.AddAttribute(31, "class", "d-flex");
                        title.OpenComponent<MudBlazor.MudIcon>(32);
                        title.AddComponentParameter(33, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M19,3H5C3.9,3,3,3.9,3,5v14c0,1" +
    ".1,0.9,2,2,2h14c1.1,0,2-0.9,2-2V5C21,3.9,20.1,3,19,3z M13.03,7.06L14.09,6l1.41,1.41 L16.91,6l1.06,1.06l-1.41,1.41l1.41,1.41l-1.06,1.06L15.5,9.54l-1.41,1.41l-1.06-1.06l1.41-1.41L13.03,7.06z M6.25,7.72h5v1.5h-5 V7.72z M11.5,16h-2v2H8v-2H6v-1.5h2v-2h1.5v2h2V16z M18,17.25h-5v-1.5h5V17.25z M18,14.75h-5v-1.5h5V14.75z\"/></g>");
                        title.AddComponentParameter(34, "Class", "mr-3");
                        title.CloseComponent();
                        title.AddMarkupContent(35, "\r\n                    ");
                        title.OpenComponent<MudBlazor.MudText>(36);
                        title.AddAttribute(37, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((text) =>
                        {
                            text.AddMarkupContent(38, "名称汇总");
                        }
                        ));
                        title.CloseComponent();
                        title.CloseElement();
                    }
                    ));
                    panels.AddAttribute(39, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((content) =>
                    {
                        // The summary gets the filtered list together with the raw route values.
                        content.OpenComponent<BELVIRIA.Shared.Pages.Piece.Components.ShowPieceSumsTolist>(40);
                        content.AddComponentParameter(41, "pieces", entitys);
                        content.AddComponentParameter(42, "loading", loading);
                        content.AddComponentParameter(43, "searchString1", searchString);
                        content.AddComponentParameter(44, "dateTime", dt);
                        content.AddComponentParameter(45, "name", name);
                        content.CloseComponent();
                    }
                    ));
                    panels.CloseComponent();
                    panels.AddMarkupContent(46, "\r\n\r\n        ");
                    panels.OpenComponent<MudBlazor.MudExpansionPanel>(47);
                    panels.AddComponentParameter(48, "Gutters", false);
                    panels.AddAttribute(49, "TitleContent", (Microsoft.AspNetCore.Components.RenderFragment)((title) =>
                    {
                        title.OpenElement(50, "div");
                        title.AddAttribute(51, "class", "d-flex");
                        title.OpenComponent<MudBlazor.MudIcon>(52);
                        title.AddComponentParameter(53, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 13h2v-2H3v2zm0 4h2v-2H3v2zm0-8h2V7H3" +
    "v2zm4 4h14v-2H7v2zm0 4h14v-2H7v2zM7 7v2h14V7H7z\"/>");
                        title.AddComponentParameter(54, "Class", "mr-3");
                        title.CloseComponent();
                        title.AddMarkupContent(55, "\r\n                    ");
                        title.OpenComponent<MudBlazor.MudText>(56);
                        title.AddAttribute(57, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((text) =>
                        {
                            text.AddMarkupContent(58, "计件流水");
                        }
                        ));
                        title.CloseComponent();
                        title.CloseElement();
                    }
                    ));
                    panels.AddAttribute(59, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((content) =>
                    {
                        content.OpenComponent<BELVIRIA.Shared.Pages.Piece.Components.List>(60);
                        // With name null or empty this becomes piece/add/, and with a selection of
                        // A and B it becomes piece/add/A,B.
                        content.AddComponentParameter(61, "Addurl", "piece/add/" + name);
                        content.AddComponentParameter(62, "IsLoading", loading);
                        content.AddComponentParameter(63, "searchString1", searchString);
                        content.AddComponentParameter(64, "entitys", entitys);
                        // Lets the list component hand back a changed collection, which replaces
                        // entitys for this page's later renders.
                        content.AddComponentParameter(65, "entitysChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.IList<Models.DB.Piece>>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, value => entitys = value, entitys)));
                        content.CloseComponent();
                    }
                    ));
                    panels.CloseComponent();
                }
                ));
                stack.CloseComponent();
            }
            ));
            builder.CloseComponent();
        }

        /// <summary>
        /// For example, three selected names show "3 个员工被选中".
        /// </summary>
        string GetMultiSelectionText(System.Collections.Generic.List<string> selectedValues)
        {
            return $"{selectedValues.Count} 个员工被选中";
        }

        /// <summary>
        /// Runs on first load and whenever the route parameters change, including after
        /// OnSelectedAll navigates, so every filter change passes through Show.
        /// </summary>
        protected override async System.Threading.Tasks.Task OnParametersSetAsync()
        {
            await Show();
        }
        /// <summary>
        /// Reuses the current staff selection, so a new date keeps the chosen staff in the new
        /// address.
        /// </summary>
        void OnPickerChanaged()
        {
            OnSelectedAll(_options);

        }
        /// <summary>
        /// Does nothing while dt is null, because the address it builds needs a date segment.
        /// </summary>
        void OnSelectedAll(System.Collections.Generic.IEnumerable<string> v)
        {
            if (dt.HasValue)
            {
                // The picker keeps the choice until the address reloads it, or it would reset the
                // picker to the old choice and navigate back.
                _options = v;
                // Choosing A and B gives the name "A,B" and the address piece/<date>/A,B. An empty
                // choice leaves the name segment empty, which Show reads as no staff filter.
                // searchString is not carried into the new address.
                name = String.Join(",", v);
                _nav.NavigateTo($"piece/{dt:yyyy-MM-dd}/{name}", false);
            }
        }
        /// <summary>
        /// Loads and filters one day's pieces from the current route values and recomputes the
        /// category totals.
        /// </summary>
        private async System.Threading.Tasks.Task Show()
        {
            // The setter for loading is handed to MyDisposableService, which is disposed when Show
            // returns, including when the catch below is reached.
            using var busy = new MyDisposableService(value => loading = value);
            try
            {
                // Cleared first, so the children do not show the previous list during the fetch.
                entitys = null;
                if (!dt.HasValue)
                {
                    // Defaults to the current local time, and only its date part goes into the
                    // query.
                    dt = System.DateTime.Now;
                }
                if (string.IsNullOrEmpty(name))
                {
                    _options = new System.Collections.Generic.HashSet<string>() { };
                }
                else
                {
                    // A name of "A,B" yields the filter {A, B}. Each name is matched whole and
                    // case-sensitively against StaffName.
                    _options = Enumerable.AsEnumerable(name.Split(','));
                }
                // cts is replaced through the HandleCancelToken extension before each request.
                cts = cts.HandleCancelToken();
                var token = cts.Token;
                // Fetches every piece for the date formatted as yyyy-MM-dd. All further filtering
                // happens in memory.
                var dayPieces = await _http.GetAsync<System.Collections.Generic.IList<Models.DB.Piece>>($"evtano/piece/where?date={dt:yyyy-MM-dd}",token);
                if (dayPieces != null)
                {
                    // The picker's choices come from the whole day, not the filtered list, so
                    // unselected staff stay choosable. DistinctBy keeps the first piece per name,
                    // so two IDs that share a name collapse to the first one seen. The result is
                    // ordered by StaffID, then Name.
                    staffs = Enumerable.ToList(
                           Enumerable.ThenBy(
                        Enumerable.OrderBy(
                           Enumerable.DistinctBy(
                               dayPieces.
                           Select(x => new Models.DB.Staff() { Name = x.StaffName, StaffID = x.StaffID }),
                                        d => d.Name
                             ),
                             o => o.StaffID
                                         ),
                                t => t.Name
                             )
                        );
                    //人员选择
                    entitys = Enumerable.Count(_options) <= 0
                                  ? dayPieces
                                  : dayPieces.Where(x => _options.Contains(x.StaffName)).ToList();

                    //搜索
                    if (!string.IsNullOrEmpty(this.searchString))
                    {
                        // Keeps only exact product-name matches, so pieces with no Product are
                        // dropped. It is applied after the staff filter.
                        entitys = Enumerable.ToList(Enumerable.Where(entitys, w => w.Product?.Name == searchString));
                    }

                    // Groups all of dayPieces by the category's full name, and pieces missing a
                    // product or category share a null key. Sum skips null quantities, so 3, null
                    // and 5 in one category total 8.
                    productCategorySl = dayPieces
                    .GroupBy(g => g.Product?.Category?.FullName)
                    .Select(s => new Models.Models.ProductCategorySl { Category = s.Key, Quantity = s.Sum(c => c.Quantity) })
                    .ToList();

                    labels = Enumerable.ToArray(Enumerable.Select(productCategorySl, s => s.Category));
                    // Converts each total to double, in the same order as labels.
                    data = Enumerable.ToArray(Enumerable.Select(productCategorySl, s => (double)s.Quantity.GetValueOrDefault()));
                }
                else
                {
                    // A null response leaves an empty list, and staffs keeps whatever the previous
                    // load set.
                    entitys = new System.Collections.Generic.List<Models.DB.Piece>();
                }
            }
            catch (Exception)
            {
            }

        }
    }
}
