/*
 * Keeps a breadcrumb trail in sync with navigation. It subscribes to LocationChanged on init,
 * rebuilds the item list from the URL path on each change, and unsubscribes on dispose. Each kept
 * path segment becomes an item linking to the cumulative path, titled from the configuration key
 * MyBreadcrumb:{segment} or else the segment. Nothing renders until a navigation event adds
 * segments beyond the home item.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Configuration;
using MudBlazor;
using System.Web;

namespace BELVIRIA.Shared.Base.Shared.MyComponents;

public class MyMudBreadcrumb : ComponentBase, IDisposable
{
    [Inject] IConfiguration _config { get; set; }

    [Inject] NavigationManager _nav { get; set; }

    /// <summary>
    /// Starts with only the home item, which is not enough to render.
    /// </summary>
    private List<BreadcrumbItem> _items = new List<BreadcrumbItem>
    {
        new BreadcrumbItem("首页", href: "/", disabled: false)
    };

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (_items.Count > 1)
        {
            __builder.OpenComponent<MudBreadcrumbs>(0);
            __builder.AddComponentParameter(1, "Items", _items);
            // With more than four items, MudBreadcrumbs collapses the middle of the trail.
            __builder.AddComponentParameter(2, "MaxItems", (byte?)(4));
            __builder.CloseComponent();
        }
    }

    protected override void OnInitialized()
    {
        _nav.LocationChanged += HandleLocationChanged;
    }

    // 定义静态忽略集合
    private static readonly HashSet<string> _ignoreSegments = new(new[] { "index", "list", "true", "false" });

    /// <summary>
    /// Example: "Orders/List/5/Edit%20Item" gives orders, list, 5, edit item; "list" is ignored and
    /// "5" is too short, leaving [orders, edit item].
    /// </summary>
    private List<string> FilterUrlSegments(string url)
    {
        return url.Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Select(segment => HttpUtility.UrlDecode(segment).ToLower()) // 解码并转为小写
            .Where(segment => !_ignoreSegments.Contains(segment)) // 过滤忽略集合
            .Where(segment => segment.Length > 1) // 过滤单个字母的段
            .ToList();
    }

    private void HandleLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // The query string is dropped so it never becomes part of a segment.
        string _relativeUrl = _nav.ToBaseRelativePath(e.Location.Split('?')[0]);
        var _urlSegments = FilterUrlSegments(_relativeUrl);

        if (_urlSegments.Count == 0)
        {
            _items = [new BreadcrumbItem("首页", href: "/", disabled: false)];
            StateHasChanged();

            return;
        }

        // BaseUri ends with a slash, so the first segment is appended without a separator. Hrefs
        // are absolute and built only from the kept segments.
        string _aggregatedPath = _nav.BaseUri;
        var _newItems = new List<BreadcrumbItem>
        {
            new BreadcrumbItem("首页", href: "/", disabled: false)
        };

        for (var i = 0; i < _urlSegments.Count; i++)
        {
            var segment = _urlSegments[i];
            if (i == 0)
            {
                _aggregatedPath += segment;
            }
            else
            {
                _aggregatedPath += "/" + segment;
            }

            // 优先从配置获取标题
            string title = _config[$"MyBreadcrumb:{segment}"] ?? segment;

            // Example: "edit item details" (17 chars) becomes its first 10 chars plus an ellipsis.
            if (title.Length > 10)
            {
                title = title.Substring(0, 10) + "…";
            }

            _newItems.Add(new BreadcrumbItem(
                title,
                href: _aggregatedPath,
                disabled: i == _urlSegments.Count - 1));
        }

        _items = _newItems;
        // Required because the change arrives through an event rather than parameters, so no
        // re-render would happen otherwise.
        StateHasChanged();
    }

    public void Dispose()
    {
        // Without this, the navigation manager keeps the component referenced and keeps calling
        // its handler after removal.
        _nav.LocationChanged -= HandleLocationChanged;
    }
}
