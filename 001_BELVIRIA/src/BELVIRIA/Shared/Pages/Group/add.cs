/*
 * Creating and editing a group share one page body: Add and Edit each keep their own model,
 * submitting flag and last reply, and hand them with their permission and submit method to
 * GroupUpdateTemplate.RenderPage. RenderPage wraps the form in MyAuthorizedView, and the form's
 * content is a GroupUpdateTemplate bound to that same model. Add posts a fresh Group to
 * evtano/group/create. Edit fetches its group once from evtano/group/{id} and puts it back to that
 * address. Both return to the group list when the reply reports success and otherwise stay,
 * showing the reply's ErrMsg.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using BELVIRIA.Shared.Base;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;
using System.Linq.Expressions;


namespace BELVIRIA.Shared.Pages.Group;


/// <summary>
/// Creates a group; the form appears only to users holding the Insert permission.
/// </summary>
[Route("/group/add")]
public class Add : ComponentBase
{
    /// <summary>
    /// Used only to return to the "group" list, relative to the app's base address, after a
    /// successful save.
    /// </summary>
    [Inject]
    private NavigationManager _nav { get; set; }
    [Inject]
    private IHttpClient _http { get; set; }
    /// <summary>
    /// Null until the first submit, then the server's last reply; RenderPage shows its ErrMsg in
    /// the form.
    /// </summary>
    private ErrMessage? err;
    private bool issubmitting;
    /// <summary>
    /// Created with the page and filled in by GroupUpdateTemplate's ValueChanged, so the post sends
    /// whatever the user typed.
    /// </summary>
    private Models.DB.Group model = new();

    /// <summary>
    /// Insert is the permission MyAuthorizedView checks for this page; Edit passes Update instead.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) =>
        GroupUpdateTemplate.RenderPage(builder, this, Permissions.Insert, model, issubmitting, err, submit);

    private async Task submit()
    {
        // A second submit while the first request is still open is dropped, so one click-burst
        // cannot create two groups.
        if (!issubmitting)
        {
            using var _ = new MyDisposableService(value => issubmitting = value);
            err = await _http.PostAsync("evtano/group/create", model);
            // A null reply counts as failure here, so the user stays on the form.
            if (err?.IsSuccess == true)
            {
                _nav.NavigateTo("group");
            }
        }
    }
}


/// <summary>
/// Shared field set for both creating and editing a group; it writes straight into the model it is
/// given.
/// </summary>
public class GroupUpdateTemplate : ComponentBase
{
    [Parameter]
    public required Models.DB.Group model { get; set; }

    /// <summary>
    /// The sequence numbers are fixed per source position, as Blazor's diffing expects; keep each
    /// one constant when editing this tree.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", "分组");
        // Points MudBlazor at the model's Name so the surrounding edit form's validation messages
        // attach to this field.
        builder.AddComponentParameter(2, "For", (Expression<Func<string>>)(() => model.Name));
        builder.AddComponentParameter(3, "Required", true);
        // With Immediate on, ValueChanged fires on each keystroke rather than on blur, so the
        // model is current whenever submit runs.
        builder.AddComponentParameter(4, "Immediate", true);
        builder.AddComponentParameter(5, "Clearable", true);
        builder.AddComponentParameter(6, "Value", model.Name);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => model.Name = value));
        builder.CloseComponent();
    }

    /// <summary>
    /// The add and edit pages: the form for users holding the permission, a message for the
    /// others, and the login page for visitors.
    /// </summary>
    public static void RenderPage(RenderTreeBuilder builder, ComponentBase page, Permissions permission,
        Models.DB.Group? model, bool issubmitting, ErrMessage? err, Func<Task> submit)
    {
        // Sequence numbers are unique across the outer tree and all three fragments, because they
        // share this one method.
        builder.OpenComponent<MyAuthorizedView>(0);
        builder.AddComponentParameter(1, "Permissions", permission);
        builder.AddAttribute(2, "NotPermissioned", (RenderFragment)(content =>
        {
            content.OpenComponent<NoPermissionMessage>(3);
            content.CloseComponent();
        }));
        builder.AddAttribute(4, "Authorized", (RenderFragment)(content =>
        {
            content.OpenComponent<MyEditForm<Models.DB.Group>>(5);
            // For Edit this is null until the GET has answered.
            content.AddComponentParameter(6, "Model", model);
            content.AddComponentParameter(7, "IsSubmitting", issubmitting);
            content.AddComponentParameter(8, "ErrMsg", err?.ErrMsg);
            // The page, not the template, is the receiver, so after submit finishes the page
            // re-renders and the new err and issubmitting reach the form.
            content.AddComponentParameter(9, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(page, submit));
            content.AddComponentParameter(10, "ChildContent", (RenderFragment)(form =>
            {
                form.OpenComponent<GroupUpdateTemplate>(11);
                // The name must match the template's model property exactly, or the parameter is
                // not set.
                form.AddComponentParameter(12, "model", model);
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
}

/// <summary>
/// Edits an existing group, found by the integer id in the route.
/// </summary>
[Route("/group/edit/{id:int}")]
public class Edit : ComponentBase
{
    /// <summary>
    /// Filled from the route; the int constraint means a non-numeric id never reaches this page.
    /// </summary>
    [Parameter]
    public int id { get; set; }
    [Inject]
    private NavigationManager _nav { get; set; }
    [Inject]
    private IHttpClient _http { get; set; }

    private ErrMessage? err;
    private bool issubmitting;
    private Models.DB.Group? model;

    protected override void BuildRenderTree(RenderTreeBuilder builder) =>
        GroupUpdateTemplate.RenderPage(builder, this, Permissions.Update, model, issubmitting, err, submit);

    /// <summary>
    /// Fetches only while model is null, so later parameter sets keep the user's unsaved edits; a
    /// null answer leaves it null and the next parameter set tries again.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        model ??= await _http.GetAsync<Models.DB.Group?>($"evtano/group/{id}");
    }

    private async Task submit()
    {
        // No put is sent before the group has loaded.
        if (issubmitting == false && model != null)
        {
            using var _ = new MyDisposableService((value) => issubmitting = value);
            err = await _http.PutAsync($"evtano/group/{id}", model);
            if (err?.IsSuccess == true)
                _nav.NavigateTo("group");
        }
    }
}
