/*
 * Renders an inventory page with two parts: a toolbar holding a search box, two filter checkboxes
 * and a button for a right-side category drawer, and below it expansion panels listing products.
 * When an id is routed, the panels also show that product's stock and piece records. A filter
 * change is not applied in place. Each one is written into the URL by NavigateTo, so the router
 * supplies new parameters and OnParametersSetAsync loads again. That load either fetches one
 * product and its records by id, or runs a search with the current filters and passes the result
 * through OrderProducts. Each load takes a token from cts and writes the list and the loading flag
 * only while that token is not cancelled.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Services.Extensions;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Pages.Product;

/// <summary>
/// The list route carries the two filter flags and an optional category string, and NavigateTo
/// builds URLs of exactly this shape. The id route shows a single product. On that route IsMarked
/// and Category keep their default values, and only code sets Is0Kuchun.
/// </summary>
[Route("/inventory/list/{IsMarked:bool}/{Is0Kuchun:bool}/{Category?}")]
[Route("/inventory/list/{id:int}")]
public class ListInventory : ComponentBase
{
    /// <summary>
    /// Null while a load runs or when nothing was found, and handed to the child list as it is.
    /// After OrderProducts it holds the filtered, sorted copy rather than the server's list.
    /// </summary>
    private IList<Models.DB.Product>? products;
    /// <summary>
    /// Written only through the callbacks handed to MyDisposableService. Search and selectedChanged
    /// return at once while it is true, so their input is dropped rather than queued.
    /// </summary>
    private bool loading;

    [Parameter]
    public string? Category { get; set; }

    [Parameter]
    public bool IsMarked { get; set; }

    [Parameter]
    public bool Is0Kuchun { get; set; }

    [Parameter]
    public int id { get; set; }

    /// <summary>
    /// Read from the query key s. NavigateTo writes it back under the same key, so the typed text
    /// survives the route change that every filter change triggers.
    /// </summary>
    [SupplyParameterFromQuery(Name = "s")]
    public string? searchString { get; set; }

    /// <summary>
    /// Counted before zero-quantity products are filtered out, so the chip also shows the products
    /// that are hidden. The id path never recounts it.
    /// </summary>
    public int zerokuchunCount { get; set; }

    private IList<Models.DB.Piece>? pieces { get; set; }
    private IList<Models.DB.Stock>? stocks { get; set; }

    [Inject]
    private NavigationManager _nav { get; set; } = default!;
    [Inject]
    private IHttpClient _http { get; set; } = default!;
    private IList<Models.DB.Category>? categories;
    /// <summary>
    /// Static, so it is shared by every instance of this component in the process. Only the first
    /// instance starts with the drawer open.
    /// </summary>
    private static bool _hasOpened;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudToolBar>(2);
            stack.AddComponentParameter(3, "WrapContent", true);
            stack.AddAttribute(4, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudTextField<string>>(5);
                toolbar.AddComponentParameter(6, "Clearable", true);
                // The field shows searchString. Each change goes to Search, which navigates
                // instead of filtering the current list.
                toolbar.AddComponentParameter(7, "Text", searchString);
                toolbar.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, Search));
                toolbar.AddComponentParameter(9, "Placeholder", "查找");
                toolbar.AddComponentParameter(10, "Adornment", Adornment.Start);
                toolbar.AddComponentParameter(11, "AdornmentIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>");
                toolbar.AddComponentParameter(12, "IconSize", Size.Medium);
                toolbar.AddComponentParameter(13, "Class", "mt-0");
                toolbar.CloseComponent();

                toolbar.OpenComponent<MudCheckBox<bool>>(15);
                // The checkbox shows the route's value. Each change rewrites the route.
                toolbar.AddComponentParameter(14, "Value", IsMarked);
                toolbar.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<bool>(this, isMarkedChanged));
                toolbar.AddAttribute(17, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddMarkupContent(18, "关注");
                }));
                toolbar.CloseComponent();

                toolbar.OpenComponent<MudCheckBox<bool>>(20);
                toolbar.AddComponentParameter(19, "Value", Is0Kuchun);
                toolbar.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<bool>(this, is0kuchunChanged));
                toolbar.AddAttribute(22, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddMarkupContent(23, "0库存");
                    label.OpenComponent<MudChip<int>>(24);
                    label.AddComponentParameter(25, "Size", Size.Small);
                    label.AddAttribute(26, "ChildContent", (RenderFragment)(chip =>
                    {
                        // Shows the zero-stock count from the last OrderProducts run beside the
                        // checkbox label.
                        chip.AddContent(27, zerokuchunCount);
                    }));
                    label.CloseComponent();
                }));
                toolbar.CloseComponent();

                toolbar.OpenComponent<MudSpacer>(29);
                toolbar.CloseComponent();

                toolbar.OpenComponent<MudTooltip>(31);
                toolbar.AddComponentParameter(32, "Text", "选择分类");
                toolbar.AddComponentParameter(33, "Arrow", true);
                toolbar.AddAttribute(34, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(35);
                    tooltip.AddComponentParameter(36, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 18h18v-2H3v2zm0-5h18v-2H3v2zm0-7v2h18V6H3z\"/>");
                    tooltip.AddComponentParameter(37, "Color", Color.Inherit);
                    tooltip.AddComponentParameter(38, "Edge", Edge.End);
                    tooltip.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DrawerToggle));
                    // Keeps the toggle button so openChanged can move focus back to it after the
                    // drawer closes.
                    tooltip.AddComponentReferenceCapture(40, value => _mudIconButton = (MudIconButton)value);
                    tooltip.CloseComponent();
                }));
                toolbar.CloseComponent();
            }));
            stack.CloseComponent();

            stack.OpenComponent<MudDrawerContainer>(42);
            stack.AddAttribute(43, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudDrawer>(44);
                container.AddComponentParameter(45, "OverlayAutoClose", true);
                container.AddComponentParameter(46, "Variant", DrawerVariant.Temporary);
                container.AddComponentParameter(47, "Elevation", 1);
                container.AddComponentParameter(48, "Anchor", Anchor.Right);
                // An overlay click reports false through openChanged. Open is fed from
                // _drawerOpen, which DrawerToggle and openChanged both write.
                container.AddComponentParameter(49, "OpenChanged", EventCallback.Factory.Create<bool>(this, openChanged));
                container.AddComponentParameter(50, "Open", _drawerOpen);
                container.AddAttribute(51, "ChildContent", (RenderFragment)(drawer =>
                {
                    drawer.OpenComponent<MudDrawerHeader>(52);
                    drawer.AddAttribute(53, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<MudText>(54);
                        header.AddComponentParameter(55, "Typo", Typo.h6);
                        header.AddAttribute(56, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddMarkupContent(57, "分类");
                        }));
                        header.CloseComponent();
                    }));
                    drawer.CloseComponent();

                    drawer.OpenComponent<BELVIRIA.Shared.Pages.Category.ShowMudList>(59);
                    drawer.AddComponentParameter(60, "categorys", categories);
                    // A category selection goes to selectedChanged, which turns it into the
                    // Category route segment and navigates.
                    drawer.AddComponentParameter(61, "SelectedChanged", EventCallback.Factory.Create<IReadOnlyCollection<Models.DB.Category>>(this, selectedChanged));
                    drawer.CloseComponent();
                }));
                container.CloseComponent();

                container.OpenComponent<MudExpansionPanels>(63);
                container.AddComponentParameter(64, "Gutters", false);
                container.AddComponentParameter(65, "Class", "mt-6");
                container.AddAttribute(66, "ChildContent", (RenderFragment)(panels =>
                {
                    panels.OpenComponent<MudExpansionPanel>(67);
                    panels.AddComponentParameter(68, "Gutters", false);
                    panels.AddComponentParameter(69, "Expanded", true);
                    panels.AddAttribute(70, "TitleContent", (RenderFragment)(title =>
                    {
                        title.OpenElement(71, "div");
                        title.AddAttribute(72, "class", "d-flex");
                        title.OpenComponent<MudIcon>(73);
                        title.AddComponentParameter(74, "Icon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 2H4c-1 0-2 .9-2 2v3.01c0 .72.43 1.34 1 1.69V20c0 1.1 1.1 2 2 2h14c.9 0 2-.9 2-2V8.7c.57-.35 1-.97 1-1.69V4c0-1.1-1-2-2-2zm-5 12H9v-2h6v2zm5-7H4V4l16-.02V7z\"/>");
                        title.AddComponentParameter(75, "Class", "mr-3");
                        title.CloseComponent();
                        title.OpenComponent<MudText>(77);
                        title.AddAttribute(78, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddMarkupContent(79, "库存");
                        }));
                        title.CloseComponent();
                        title.CloseElement();
                    }));
                    panels.AddAttribute(80, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<BELVIRIA.Shared.Pages.Product.Components.ShowProducsKuchun>(81);
                        content.AddComponentParameter(82, "products", products);
                        content.AddComponentParameter(83, "searchString1", searchString);
                        content.AddComponentParameter(84, "loading", loading);
                        // The child hides its category display whenever the route carries any
                        // category filter.
                        content.AddComponentParameter(85, "hiddenCategory", !string.IsNullOrEmpty(Category));
                        content.CloseComponent();
                    }));
                    panels.CloseComponent();

                    // Only the id route adds the stock and piece panels, and these are filled by
                    // the unawaited requests in OnParametersSetAsync.
                    if (id > 0)
                    {
                        panels.OpenComponent<MudExpansionPanel>(86);
                        panels.AddComponentParameter(87, "Gutters", false);
                        panels.AddAttribute(88, "TitleContent", (RenderFragment)(title =>
                        {
                            title.OpenElement(89, "div");
                            title.AddAttribute(90, "class", "d-flex");
                            title.OpenComponent<MudIcon>(91);
                            title.AddComponentParameter(92, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 13h2v-2H3v2zm0 4h2v-2H3v2zm0-8h2V7H3v2zm4 4h14v-2H7v2zm0 4h14v-2H7v2zM7 7v2h14V7H7z\"/>");
                            title.AddComponentParameter(93, "Class", "mr-3");
                            title.CloseComponent();
                            title.OpenComponent<MudText>(95);
                            title.AddAttribute(96, "ChildContent", (RenderFragment)(text =>
                            {
                                // Until the product arrives, the null name concatenates as empty,
                                // so only the suffix text shows.
                                text.AddContent(97, products?.FirstOrDefault()?.Name + " 出入库流水");
                            }));
                            title.CloseComponent();
                            title.CloseElement();
                        }));
                        panels.AddAttribute(98, "ChildContent", (RenderFragment)(content =>
                        {
                            content.OpenComponent<BELVIRIA.Shared.Pages.Stock.List>(99);
                            content.AddComponentParameter(100, "entitys", stocks);
                            // The child reports its changed list back. Storing it means the next
                            // render passes the updated list instead of the old one.
                            content.AddComponentParameter(101, "entitysChanged", EventCallback.Factory.Create<IList<Models.DB.Stock>>(this, (IList<Models.DB.Stock> value) => stocks = value));
                            content.CloseComponent();
                        }));
                        panels.CloseComponent();

                        panels.OpenComponent<MudExpansionPanel>(103);
                        panels.AddComponentParameter(104, "Gutters", false);
                        panels.AddAttribute(105, "TitleContent", (RenderFragment)(title =>
                        {
                            title.OpenElement(106, "div");
                            title.AddAttribute(107, "class", "d-flex");
                            title.OpenComponent<MudIcon>(108);
                            title.AddComponentParameter(109, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 13h2v-2H3v2zm0 4h2v-2H3v2zm0-8h2V7H3v2zm4 4h14v-2H7v2zm0 4h14v-2H7v2zM7 7v2h14V7H7z\"/>");
                            title.AddComponentParameter(110, "Class", "mr-3");
                            title.CloseComponent();
                            title.OpenComponent<MudText>(112);
                            title.AddAttribute(113, "ChildContent", (RenderFragment)(text =>
                            {
                                text.AddContent(114, products?.FirstOrDefault()?.Name + " 计件流水");
                            }));
                            title.CloseComponent();
                            title.CloseElement();
                        }));
                        panels.AddAttribute(115, "ChildContent", (RenderFragment)(content =>
                        {
                            content.OpenComponent<BELVIRIA.Shared.Pages.Piece.Components.List>(116);
                            content.AddComponentParameter(117, "entitys", pieces);
                            content.AddComponentParameter(118, "entitysChanged", EventCallback.Factory.Create<IList<Models.DB.Piece>>(this, (IList<Models.DB.Piece> value) => pieces = value));
                            content.CloseComponent();
                        }));
                        panels.CloseComponent();
                    }
                }));
                container.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private async Task openChanged(bool e)
    {
        _drawerOpen = e;

        // Focus returns only on close, and only once the button reference has been captured.
        if (e == false && _mudIconButton != null)
        {
            await _mudIconButton.FocusAsync();
        }
    }

    private void NavigateTo()
    {
        // The bools format as True or False, and the search text is escaped. For example, IsMarked
        // true, Is0Kuchun false, Category "3_7" and search "a b" give
        // inventory/list/True/False/3_7?s=a%20b. The URL carries no id, so navigating from the id
        // route leads to the list route.
        string url = $"inventory/list/{IsMarked}/{Is0Kuchun}/{Category}?s={Uri.EscapeDataString(searchString ?? string.Empty)}";//以键值对传递字符串：？s=root
        _nav.NavigateTo(url, forceLoad: false, replace: false);
    }

    private void Search(string v)
    {
        if (loading)
        {
            return;
        }
        // The guard above and this scope mirror selectedChanged. A second search arriving while
        // loading is true is ignored.
        using var _ = new MyDisposableService(value => loading = value);
        searchString = v;

        // A cleared search navigates too, so the whole list loads again.
        NavigateTo();
    }

    private void OrderProducts()
    {
        if (products == null)
        {
            return;
        }
        // Quantities 0, 5 and 0 give a count of 2. With the zero-stock box unchecked, only the
        // product with quantity 5 remains afterwards.
        zerokuchunCount = products.Where(w => w.Quantity == 0).Count();
        if (Is0Kuchun == false)
        {
            products = products.Where(w => w.Quantity != 0).ToList();
        }
        // Sorting by category id first keeps each category's products together, ordered by name
        // inside each group.
        products = products.OrderBy(o => o.CategoryId).ThenBy(t => t.Name).ToList();
    }

    private CancellationTokenSource cts = default!;
    protected override void OnInitialized()
    {
        // A later instance starts closed, and its value overrides the field initializer of true.
        if (_hasOpened)
        {
            _drawerOpen = false;
        }
        else
        {
            _drawerOpen = true;
            _hasOpened = true;
        }
    }
    protected override async Task OnParametersSetAsync()
    {
        // Clearing first makes the child show no products while the new load runs, instead of the
        // previous results.
        products = null;
        // The token is kept in a local, so the checks below refer to this load even after a newer
        // load replaces cts.
        cts = cts.HandleCancelToken();
        var token = cts.Token;
        // A load cancelled by a newer one leaves loading to the newer load.
        using var busy = new MyDisposableService(value => { if (!token.IsCancellationRequested) loading = value; });
        // Any exception inside ends the load without rethrowing, and products keeps whatever was
        // set so far, which is null in the search path.
        try
        {
            // 2025/2/11 增加分类查询
            categories = await _http.GetMemoryCacheAsync<IList<Models.DB.Category>>("evtano/category", token);

            // 如果 id 不为空，则获取产品详情 一个产品
            if (id > 0)
            {
                // Setting the flag here makes the zero-stock checkbox appear checked.
                // OrderProducts is not run on this path, so the single product stays listed even
                // when its quantity is 0.
                Is0Kuchun = true;
                // 2025/3/25 获取产品信息和计件记录

                var product = await _http.GetAsync<Models.DB.Product?>($"evtano/product/{id}", token);
                // A null product leaves products null, and its piece and stock records are never
                // requested.
                if (product != null)
                {
                    products = new List<Models.DB.Product>();
                    products.Add(product);

                    // Pieces and stocks are not awaited. They are assigned only when their own
                    // request ends without an exception, and the previous lists stay in place
                    // until then; the assignment runs on the render thread and re-renders the
                    // page. Both are sorted newest first.
                    var piecesTask = _http.GetAsync<IEnumerable<Models.DB.Piece>>($"evtano/piece/product/{id}", token);
                    // Each continuation marshals back through InvokeAsync, because the request may
                    // finish off the component's synchronization context.
                    _ = piecesTask.ContinueWith(t => InvokeAsync(() =>
                    {
                        if (t.Exception == null)
                        {
                            pieces = t.Result?.OrderByDescending(o => o.DateTime).ToList();
                        }
                        StateHasChanged();
                    }));
                    var stocksTask = _http.GetAsync<IEnumerable<Models.DB.Stock>>($"evtano/stock/product/{id}", token);
                    _ = stocksTask.ContinueWith(t => InvokeAsync(() =>
                    {
                        if (t.Exception == null)
                        {
                            // stocksTask is the same task as t here, so this reads the finished
                            // result.
                            stocks = stocksTask.Result?.OrderByDescending(o => o.Timestamp).ToList();
                        }
                        StateHasChanged();
                    }));
                }

                // Returning here skips the search, so products holds only the routed product.
                return;

            }

            // Category is passed as the raw underscore-joined id string, for example category=3_7,
            // and IsMarked is sent as True or False under the key ismarkd.
            var found = await _http.GetAsync<IList<Models.DB.Product>>($"evtano/product/search?search={Uri.EscapeDataString(searchString ?? string.Empty)}&ismarkd={IsMarked}&category={Category}", token);
            // A load cancelled by a newer one leaves the list to the newer load.
            if (token.IsCancellationRequested) return;
            // Assigned only after the cancellation check, so a newer load's list is never
            // overwritten. OrderProducts then filters and sorts in place.
            products = found;
            OrderProducts();

        }
        catch
        {

        }
    }
    private bool _drawerOpen = true;
    private MudIconButton? _mudIconButton;
    /// <summary>
    /// Only flips the flag. Focus handling happens in openChanged, when the drawer reports a close.
    /// </summary>
    private void DrawerToggle()
    {
        _drawerOpen = !_drawerOpen;
    }

    /// <summary>
    /// The value is set so the URL carries it. The router then sets the parameter again from the
    /// route and reloads.
    /// </summary>
    private void isMarkedChanged(bool e)
    {
        IsMarked = e;
        NavigateTo();
    }

    /// <summary>
    /// Same pattern as isMarkedChanged. Unchecking leads OrderProducts to drop zero-quantity
    /// products on the next load.
    /// </summary>
    private void is0kuchunChanged(bool e)
    {
        Is0Kuchun = e;
        NavigateTo();
    }

    private void selectedChanged(IReadOnlyCollection<Models.DB.Category> categories)
    {
        if (loading == true)
        {
            return;
        }
        using var _ = new MyDisposableService(value => loading = value);
        // Ids 3, 7 and 3 become "3_7". An empty selection gives an empty category segment, which
        // removes the category filter.
        var categoryIds = categories.Select(s => s.Id).Distinct();
        Category = string.Join("_", categoryIds);
        NavigateTo();
    }
}
