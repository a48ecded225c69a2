/*
 * Two routed pages and a shared field set for creating and editing a category. Add starts from a
 * blank Category and posts it to the create endpoint. Edit loads the category named by the route
 * id and puts it back to that id. Both wrap a MyEditForm in a MyAuthorizedView and put
 * CategoryUpdateTemplate inside it, passing their own model object so that the fields write
 * straight into it. Each page returns to the category list only when the server reports success;
 * otherwise the error text goes back into the form.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using MudBlazor;
using BELVIRIA.Shared;
using BELVIRIA.Shared.Base;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;
using System.Linq.Expressions;
using System.Net.Http.Json;


namespace BELVIRIA.Shared.Pages.Category;


[Route("/category/add")]
public class Add : ComponentBase
{
    [Inject]
    private NavigationManager _nav { get; set; }
    [Inject]
    private IHttpClient _http { get; set; }
    /// <summary>
    /// Holds the result of the last create call; its ErrMsg goes to the form, and it stays null
    /// until the first submit.
    /// </summary>
    private ErrMessage? err;
    /// <summary>
    /// Passed to the form as IsSubmitting and checked in submit. It is written only through the
    /// callback given to MyDisposableService.
    /// </summary>
    private bool issubmitting;
    /// <summary>
    /// A new Category has Id 0, so the template shows the parent picker when adding.
    /// </summary>
    private Models.DB.Category model = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MyAuthorizedView>(0);
        builder.AddComponentParameter(1, "Permissions", Permissions.Insert);
        builder.AddAttribute(2, "NotPermissioned", (RenderFragment)(content =>
        {
            content.OpenComponent<NoPermissionMessage>(3);
            content.CloseComponent();
        }));
        builder.AddAttribute(4, "Authorized", (RenderFragment)(content =>
        {
            content.OpenComponent<MyEditForm<Models.DB.Category>>(5);
            content.AddComponentParameter(6, "Model", model);
            content.AddComponentParameter(7, "IsSubmitting", issubmitting);
            content.AddComponentParameter(8, "ErrMsg", err?.ErrMsg);
            content.AddComponentParameter(9, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, submit));
            content.AddComponentParameter(10, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<CategoryUpdateTemplate>(11);
                form.AddComponentParameter(12, "model", model);
                // The template can hand back a replacement object, and it becomes the page's
                // model.
                form.AddComponentParameter(13, "modelChanged", EventCallback.Factory.Create<Models.DB.Category>(this, value => model = value));
                form.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(14, "NotAuthorized", (RenderFragment)(content =>
        {
            content.OpenComponent<RedirectToLogin>(15);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private async Task submit()
    {
        // A submit that arrives while this flag is set does nothing, so one form cannot be posted
        // twice at once.
        if (!issubmitting)
        {
            using var _ = new MyDisposableService(value => issubmitting = value);
            err = await _http.PostAsync("evtano/category/create", model);
            // A null result counts as failure, and so does IsSuccess false; in both cases the user
            // stays on the form and err shows the message.
            if(err?.IsSuccess == true)
            {
                // The path is relative, so it resolves against the app's base URI.
                _nav.NavigateTo("Category");
            }
        }
    }
}


/// <summary>
/// Holds the editable category fields. It writes each change straight into the model object it is
/// given, and it loads the selectable parent categories once.
/// </summary>
public class CategoryUpdateTemplate : ComponentBase
{
    [Parameter]
    public required Models.DB.Category model { get; set; }
    [Parameter]
    public EventCallback<Models.DB.Category> modelChanged { get; set; }

    /// <summary>
    /// If there is no cascaded MainTemplete, or its settings are null, the master price field stays
    /// hidden.
    /// </summary>
    [CascadingParameter]
    public MainTemplete MainTemplete { get; set; }

    [Inject]
    private IHttpClient _http { get; set; }
    /// <summary>
    /// Null until OnInitializedAsync finishes. While it is null, the parent picker shows Loading in
    /// place of its options.
    /// </summary>
    private IEnumerable<Models.DB.Category>? categories;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", "分类");
        builder.AddComponentParameter(2, "For", (Expression<Func<string>>)(() => model.CategoryName));
        builder.AddComponentParameter(3, "Required", true);
        builder.AddComponentParameter(4, "Immediate", true);
        builder.AddComponentParameter(5, "Clearable", true);
        builder.AddComponentParameter(6, "Value", model.CategoryName);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.CategoryName = value));
        builder.CloseComponent();

        // The parent picker shows for a new category, or for an existing category whose ParentId
        // is above 0. An existing category with Id 5 and ParentId 0 or null gets no picker. One
        // with Id 5 and ParentId 2 gets one.
        if (model.Id == 0 || (model.Id > 0 && model.ParentId > 0))
        {
            builder.OpenComponent<MudSelect<int?>>(8);
            builder.AddComponentParameter(9, "Label", "上级");
            builder.AddComponentParameter(10, "For", (Expression<Func<int?>>)(() => model.ParentId));
            // The select shows the chosen id as text through togroupstring. The text is a category
            // name, or empty when nothing matches.
            builder.AddComponentParameter(11, "ToStringFunc", (Func<int?, string>)togroupstring);
            builder.AddComponentParameter(12, "Value", model.ParentId);
            builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => model.ParentId = value));
            builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(items =>
            {
                if (categories == null)
                {
                    items.OpenComponent<Loading>(15);
                    items.CloseComponent();
                    return;
                }
                // 0 is the "no parent" choice. It sits ahead of the loaded categories.
                items.OpenComponent<MudSelectItem<int?>>(16);
                items.AddComponentParameter(17, "Value", 0);
                items.AddAttribute(18, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(19, "无上级")));
                items.CloseComponent();
                foreach (var category in categories)
                {
                    // These items carry only the id. The text shown for the selected value comes
                    // from the ToStringFunc set above.
                    items.OpenComponent<MudSelectItem<int?>>(20);
                    items.AddComponentParameter(21, "Value", category.Id);
                    items.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudNumericField<decimal>>(22);
        builder.AddComponentParameter(23, "Label", "单价");
        builder.AddComponentParameter(24, "For", (Expression<Func<decimal>>)(() => model.CategoryPrice));
        builder.AddComponentParameter(25, "HelperText", "此分类的默认单价");
        builder.AddComponentParameter(26, "Value", model.CategoryPrice);
        builder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => model.CategoryPrice = value));
        builder.CloseComponent();

        // The master price is edited only when the cascaded settings have IsShifu set to true.
        if (MainTemplete?.settings?.IsShifu ?? false)
        {
            builder.OpenComponent<MudNumericField<decimal>>(28);
            builder.AddComponentParameter(29, "Label", "师傅单价");
            builder.AddComponentParameter(30, "For", (Expression<Func<decimal>>)(() => model.CategoryPrice2));
            builder.AddComponentParameter(31, "HelperText", "此分类的师傅默认单价");
            builder.AddComponentParameter(32, "Value", model.CategoryPrice2);
            builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => model.CategoryPrice2 = value));
            builder.CloseComponent();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // The list is fetched once for each component instance; later calls keep the list already
        // loaded.
        if (categories != null)
            return;
        categories = await _http.GetAsync<IEnumerable<Models.DB.Category>>("evtano/category/root");
    }
    #region 显示与分组
    /// <summary>
    /// Turns a parent id into a category name by searching the loaded list. It returns an empty
    /// string for null, before the list loads, and for any id with no match. For example, 0 gives
    /// "" unless a loaded category has Id 0.
    /// </summary>
    string togroupstring(int? g)
    {
        if (g == null)
            return string.Empty;

        if (categories == null)
            return string.Empty;
        var group = categories.FirstOrDefault(x => x.Id == g);
        return group?.CategoryName ?? string.Empty;
    }
    #endregion
}

[Route("/category/edit/{id:int}")]
public class Edit : ComponentBase
{
    /// <summary>
    /// Bound from the {id:int} route segment; the route rejects values that are not integers.
    /// </summary>
    [Parameter]
    public int id { get; set; }
    [Inject]
    private NavigationManager _nav { get; set; }
    [Inject]
    private IHttpClient _http { get; set; }

    private ErrMessage? err;
    private bool issubmitting;
    /// <summary>
    /// Null until the GET returns. If the GET returns nothing it stays null, and submit then does
    /// nothing.
    /// </summary>
    private Models.DB.Category? model;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MyAuthorizedView>(0);
        builder.AddComponentParameter(1, "Permissions", Permissions.Update);
        builder.AddAttribute(2, "NotPermissioned", (RenderFragment)(content =>
        {
            content.OpenComponent<NoPermissionMessage>(3);
            content.CloseComponent();
        }));
        builder.AddAttribute(4, "Authorized", (RenderFragment)(content =>
        {
            content.OpenComponent<MyEditForm<Models.DB.Category>>(5);
            content.AddComponentParameter(6, "Model", model);
            content.AddComponentParameter(7, "IsSubmitting", issubmitting);
            content.AddComponentParameter(8, "ErrMsg", err?.ErrMsg);
            content.AddComponentParameter(9, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, submit));
            content.AddComponentParameter(10, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<CategoryUpdateTemplate>(11);
                form.AddComponentParameter(12, "model", model);
                form.AddComponentParameter(13, "modelChanged", EventCallback.Factory.Create<Models.DB.Category>(this, value => model = value));
                form.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(14, "NotAuthorized", (RenderFragment)(content =>
        {
            content.OpenComponent<RedirectToLogin>(15);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The model loads once per route id: a model of another id is dropped first, so a route change
    /// on the same component instance loads the new category. A null result leaves the field null
    /// and causes a retry on the next parameter set.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (model?.Id != id) model = null;
        model ??= await _http.GetAsync<Models.DB.Category?>( $"evtano/category/{id}");
    }

    /// <summary>
    /// The editContext argument is not used. The PUT sends the current model object to the route
    /// id.
    /// </summary>
    private async Task submit(EditContext editContext)
    {
        // Same re-entry guard as Add, plus a null check, because the model may not have loaded.
        if (issubmitting == false && model != null)
        {
            using var _ = new MyDisposableService((value) => issubmitting = value);
            err = await _http.PutAsync<Models.DB.Category>($"evtano/category/{id}", model);
            if(err?.IsSuccess == true)
                _nav.NavigateTo("category");
        }
    }
}
