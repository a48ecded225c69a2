/*
 * A routed Blazor page that lists products, with its markup built by hand in BuildRenderTree from
 * MudBlazor components: a toolbar holding a search box, a marked checkbox and a button for a
 * right-side category drawer, followed by the drawer and a ShowProducts list. User input never
 * loads data directly. Each handler updates its property and navigates to a URL carrying the route
 * values and the "s" query. The new parameters then trigger OnParametersSetAsync, which cancels
 * any earlier load, fetches categories and matching products, and sorts them. The shared loading
 * flag makes Search and selectedChanged ignore input while it is true.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Pages.Category;
using BELVIRIA.Shared.Pages.Product.Components;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;
namespace BELVIRIA.Shared.Pages.Product;

/// <summary>
/// IsMarked is a required bool segment and Category is optional. NavigateTo writes both back in
/// this same order.
/// </summary>
[Route("/product/list/{IsMarked:bool}/{Category?}")]
public class List : ComponentBase
{
    private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
    private const string MenuIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 18h18v-2H3v2zm0-5h18v-2H3v2zm0-7v2h18V6H3z\"/>";

    /// <summary>
    /// The value passed as the drawer's Open parameter. DrawerToggle, openChanged and OnInitialized
    /// change it.
    /// </summary>
    private bool _drawerOpen = true;

    private IList<Models.DB.Product> products;

    private bool loading = false;
    private IList<Models.DB.Category> categories;
    [Parameter]
    public string Category { get; set; }

    [Parameter]
    public bool IsMarked { get; set; }

    [SupplyParameterFromQuery(Name = "s")]
    public string? searchString { get; set; }

    [Inject]
    private NavigationManager _nav { get; set; }

    [Inject]
    private IHttpClient _http { get; set; }

    /// <summary>
    /// Filled by the reference capture when the toolbar renders, and stays null until then.
    /// openChanged uses it to move focus back.
    /// </summary>
    MudIconButton _mudIconButton;

    /// <summary>
    /// Each child content is a method group, so it reads the current field values every time the
    /// component renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToolBar>(0);
        builder.AddComponentParameter(1, "WrapContent", true);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildToolBar);
        builder.CloseComponent();

        builder.OpenComponent<MudDrawerContainer>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildDrawerContainer);
        builder.CloseComponent();
    }

    private void BuildToolBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Clearable", true);
        // Bound to searchString, so after navigation the box shows the "s" query value.
        builder.AddComponentParameter(2, "Text", searchString);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, Search));
        builder.AddComponentParameter(4, "Placeholder", "查找");
        builder.AddComponentParameter(5, "Adornment", Adornment.Start);
        builder.AddComponentParameter(6, "AdornmentIcon", SearchIcon);
        builder.AddComponentParameter(7, "IconSize", Size.Medium);
        builder.AddComponentParameter(8, "Class", "mt-0");
        builder.CloseComponent();

        builder.OpenComponent<MudCheckBox<bool>>(9);
        builder.AddComponentParameter(10, "Value", IsMarked);
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<bool>(this, isMarkedChanged));
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(content => content.AddContent(0, "关注")));
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(12);
        builder.CloseComponent();

        builder.OpenComponent<MudTooltip>(13);
        builder.AddComponentParameter(14, "Text", "选择分类");
        builder.AddComponentParameter(15, "Arrow", true);
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenComponent<MudIconButton>(0);
            tooltip.AddComponentParameter(1, "Icon", MenuIcon);
            tooltip.AddComponentParameter(2, "Color", Color.Inherit);
            tooltip.AddComponentParameter(3, "Edge", Edge.End);
            tooltip.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DrawerToggle));
            // Keeps the most recent instance of the button so it can be focused later.
            tooltip.AddComponentReferenceCapture(5, reference => _mudIconButton = (MudIconButton)reference);
            tooltip.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildDrawerContainer(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDrawer>(0);
        builder.AddComponentParameter(1, "OverlayAutoClose", true);
        builder.AddComponentParameter(2, "Variant", DrawerVariant.Temporary);
        builder.AddComponentParameter(3, "Elevation", 1);
        builder.AddComponentParameter(4, "Anchor", Anchor.Right);
        // With OverlayAutoClose, the drawer can close itself. This callback writes that state back
        // into _drawerOpen so the next render does not reopen it.
        builder.AddComponentParameter(5, "OpenChanged", EventCallback.Factory.Create<bool>(this, openChanged));
        builder.AddComponentParameter(6, "Open", _drawerOpen);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(drawer =>
        {
            drawer.OpenComponent<MudDrawerHeader>(0);
            drawer.AddAttribute(1, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudText>(0);
                header.AddComponentParameter(1, "Typo", Typo.h6);
                header.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, "分类")));
                header.CloseComponent();
            }));
            drawer.CloseComponent();

            drawer.OpenComponent<ShowMudList>(2);
            // This is null until the first load finishes, because OnParametersSetAsync fills it.
            drawer.AddComponentParameter(3, "categorys", categories);
            drawer.AddComponentParameter(4, "SelectedChanged", EventCallback.Factory.Create<IReadOnlyCollection<Models.DB.Category>>(this, selectedChanged));
            drawer.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<ShowProducts>(8);
        builder.AddComponentParameter(9, "products", products);
        builder.AddComponentParameter(10, "searchString1", searchString);
        builder.AddComponentParameter(11, "loading", loading);
        // True whenever the route carries a category, for example "3_7".
        builder.AddComponentParameter(12, "hiddenCategory", !string.IsNullOrEmpty(Category));
        builder.CloseComponent();
    }

    private void DrawerToggle() => _drawerOpen = !_drawerOpen;
    /// <summary>
    /// Because it is static, one value is shared by every List instance in the process, not kept
    /// per page.
    /// </summary>
    static bool _hasOpened;
    async Task openChanged(bool e)
    {
        _drawerOpen = e;
        // focus the hamburger button when drawer closes
        if (!e && _mudIconButton is not null)
        {
            await _mudIconButton.FocusAsync();
        }
    }

    private void NavigateTo()
    {
        // The path is relative. A bool formats as "True" or "False", which the route's bool
        // constraint accepts. An empty Category gives "product/list/True/?s=...", which matches
        // the route without a category. The search text is escaped so symbols survive in the query.
        var url = $"product/list/{IsMarked}/{Category}?s={Uri.EscapeDataString(searchString ?? string.Empty)}";

        _nav.NavigateTo(url);
    }

    private void isMarkedChanged(bool e)
    {
        IsMarked = e;
        NavigateTo();
    }

    private void Search(string v)
    {
        if (loading)
        {
            return;
        }
        // The loading guard above drops edits made while this scope or a load holds loading true.
        using var _ = new MyDisposableService(value => loading = value);
        searchString = v;
        // A cleared search navigates too, so the whole list loads again.
        NavigateTo();
    }

    private void selectedChanged(IReadOnlyCollection<Models.DB.Category> categories)
    {
        if (loading)
        {
            return;
        }
        using var _ = new MyDisposableService(value => loading = value);
        // Selected categories with Ids 3, 7 and 3 give "3_7". An empty selection gives an empty
        // string, which navigates to the route without a category.
        var cats = categories.Select(s => s.Id).Distinct();
        Category = string.Join('_', cats);
        NavigateTo();
    }

    protected override void OnInitialized()
    {
        // Only the first List created opens the drawer. Every later instance starts with it
        // closed.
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

    CancellationTokenSource? cts;
    protected override async Task OnParametersSetAsync()
    {
        // Cleared first, so ShowProducts gets null instead of the previous results until the new
        // request finishes.
        products = null!;
        // Cancelling the older token turns off that load's loading updates and its product
        // assignment, so only the newest parameters decide the shown state.
        if (cts != null && !cts.IsCancellationRequested)
        {
            cts.Cancel();
        }
        cts = new();
        var token = cts.Token;
        // Every change to loading in this method goes through this scope object; a load cancelled
        // by a newer one leaves loading to the newer load.
        using var _ = new MyDisposableService(value => { if (!token.IsCancellationRequested) loading = value; });

        // A failed request leaves products null; a load cancelled by a newer one leaves products to
        // the newer load.
        try
        {
            // Categories are requested before products. If this call throws, the product request
            // is never sent.
            categories = await _http.GetMemoryCacheAsync<IList<Models.DB.Category>>($"evtano/category", token);
            var found = await _http.GetAsync<IList<Models.DB.Product>>($"evtano/product/search?search={Uri.EscapeDataString(searchString ?? string.Empty)}&ismarkd={IsMarked}&category={Category}", token);
            // The check runs after the await, because a newer parameter set may have cancelled
            // this token while the request was in flight.
            if (!token.IsCancellationRequested) products = found;
            OrderProducts();
        }
        catch (Exception)
        {
        }
    }
    private void OrderProducts()
    {
        if (products != null)
        {
            // Sorts by CategoryId and then by Name. For example, (2, "b"), (1, "z"), (2, "a")
            // becomes (1, "z"), (2, "a"), (2, "b"). The spread builds a new list rather than
            // sorting the old one in place.
            products = [.. products.OrderBy(o => o.CategoryId).ThenBy(t => t.Name)];
        }
    }

}
