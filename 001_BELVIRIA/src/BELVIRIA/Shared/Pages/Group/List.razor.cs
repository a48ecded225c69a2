/*
 * Shows groups in a searchable, sortable table where users with update permission can edit or
 * delete rows. OnParametersSetAsync loads the list from "evtano/group" into groups, and
 * BuildRenderTree hands that list to MyMudTable with a filter bound to searchString1. Typing in
 * the toolbar field changes searchString1, which drives both the row filter and the highlighting
 * in the name and operator cells. A successful delete removes the group from the in-memory list
 * rather than reloading it.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Primitives;

using MudBlazor;

using BELVIRIA.Shared;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;


using Group = BELVIRIA.Shared.Models.DB.Group;
using Severity = MudBlazor.Severity;

namespace BELVIRIA.Shared.Pages.Group
{
    [Route("/group")]
    public class List : ComponentBase
    {
        /// <summary>
        /// SVG markup passed as-is as the search field's AdornmentIcon.
        /// </summary>
        private const string SearchIconPath = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";

        [Inject]
        private ISnackbar Snackbar { get; set; }
        [Inject]
        private IHttpClient _http { get; set; }
        /// <summary>
        /// Null until the first load completes; readers use null checks or null-conditional access,
        /// so the table gets no items until then.
        /// </summary>
        private IList<Models.DB.Group> groups;
        /// <summary>
        /// Written only through the setter handed to MyDisposableService; both the load and the
        /// delete method return early while it is true.
        /// </summary>
        private bool loading;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MyMudTable<Models.DB.Group>>(0);
            builder.AddComponentParameter(1, "Loading", loading);
            builder.AddComponentParameter(2, "AddUrl", "group/add");
            // The group with Id 1 is always left out of the table; Where is lazy, so the exclusion
            // is re-applied to the current list on each render, including after a delete.
            builder.AddComponentParameter(3, "Items", groups?.Where(w => w.Id != 1));
            // Wrapping FilterFunc1 means the table reads searchString1 when it filters, not when
            // the delegate is created.
            builder.AddComponentParameter(4, "Filter", new Func<Models.DB.Group, bool>(FilterFunc1));
            builder.AddComponentParameter(5, "ToolBarContent", (RenderFragment)BuildToolBar);
            builder.AddComponentParameter(6, "HeaderContent", (RenderFragment)BuildHeader);
            builder.AddComponentParameter(7, "RowTemplate", (RenderFragment<Models.DB.Group>)(context => row => BuildRow(row, context)));
            builder.CloseComponent();
        }

        private void BuildToolBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddComponentParameter(1, "Placeholder", "查找");
            builder.AddComponentParameter(2, "Adornment", Adornment.Start);
            builder.AddComponentParameter(3, "AdornmentIcon", SearchIconPath);
            builder.AddComponentParameter(4, "IconSize", Size.Medium);
            builder.AddComponentParameter(5, "Class", "mt-0");
            builder.AddComponentParameter(6, "Value", searchString1);
            // A callback created with this as receiver re-renders the component after each change,
            // so filtering and highlighting follow the typed text.
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => searchString1 = value));
            builder.CloseComponent();
        }

        private void BuildHeader(RenderTreeBuilder builder)
        {
            AddSortHeader(builder, 0, xx => xx.Name, " 名称 ");
            AddSortHeader(builder, 1, xx => xx.Oprator, "操作人 ");
            AddSortHeader(builder, 2, xx => xx.Timestamp, "时间 ");

            // The action header uses the same MyAuthorizedView and Permissions.Update as the row
            // buttons in BuildRow, so the header and the cells appear or vanish together.
            builder.OpenComponent<MyAuthorizedView>(3);
            builder.AddComponentParameter(4, "Permissions", Permissions.Update);
            builder.AddAttribute(5, "Authorized", (RenderFragment)(authorized =>
            {
                authorized.OpenComponent<MudTh>(6);
                authorized.AddAttribute(7, "id", MySettings.CaptureIgnoredElementId);
                authorized.AddAttribute(8, "ChildContent", (RenderFragment)(th => th.AddMarkupContent(9, "操作")));
                authorized.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private static void AddSortHeader(RenderTreeBuilder builder, int sequence, Func<Models.DB.Group, object> sortBy, string title)
        {
            // A region per call gives each invocation its own sequence-number scope, so the inner
            // numbers 0–5 can repeat across the three header calls without confusing Blazor's
            // diffing.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(th =>
            {
                th.OpenComponent<MudTableSortLabel<Models.DB.Group>>(2);
                th.AddComponentParameter(3, "SortBy", sortBy);
                th.AddComponentParameter(4, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(5, title)));
                th.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void BuildRow(RenderTreeBuilder builder, Models.DB.Group context)
        {
            // Both cells highlight the current search text; only the operator cell is hidden on
            // small screens.
            AddHighlightedCell(builder, 0, "名称", false, context.Name);
            AddHighlightedCell(builder, 1, "操作人", true, context.Oprator);

            builder.OpenComponent<MudTd>(2);
            builder.AddComponentParameter(3, "DataLabel", "时间");
            builder.AddComponentParameter(4, "HideSmall", true);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(td => td.AddContent(6, context.Timestamp)));
            builder.CloseComponent();

            builder.OpenComponent<MyAuthorizedView>(7);
            builder.AddComponentParameter(8, "Permissions", Permissions.Update);
            builder.AddAttribute(9, "Authorized", (RenderFragment)(authorized =>
            {
                authorized.OpenComponent<MyOpratorButtons>(10);
                authorized.AddComponentParameter(11, "EditUrl", $"group/edit/{context.Id}");
                // The string argument is ignored; the row's captured Id decides what gets deleted.
                authorized.AddComponentParameter(12, "deleteEvent", EventCallback.Factory.Create<string>(this, o => delete(context.Id)));
                authorized.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void AddHighlightedCell(RenderTreeBuilder builder, int sequence, string dataLabel, bool hideSmall, string text)
        {
            // Uses the same region scoping as AddSortHeader; HideSmall is set only when requested,
            // leaving MudTd's default otherwise.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTd>(0);
            builder.AddComponentParameter(1, "DataLabel", dataLabel);
            if (hideSmall)
            {
                builder.AddComponentParameter(2, "HideSmall", true);
            }
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(td =>
            {
                td.OpenComponent<MudHighlighter>(4);
                td.AddComponentParameter(5, "HighlightedText", searchString1);
                td.AddComponentParameter(6, "Text", text);
                td.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override async Task OnParametersSetAsync()
        {
            // A parameter change arriving while an operation is marked as running does not trigger
            // a refetch.
            if (loading) return;
            using (new MyDisposableService(value => loading = value))
            {
                string url = "evtano/group";
                groups = await _http.GetAsync<IList<Models.DB.Group>>(url);
                if (groups != null && groups.Any())
                {
                    // Only a non-empty result is cached, under the same URL it came from; a null
                    // or empty response leaves the cache untouched.
                    _http.SetMemoryCache<IList<Models.DB.Group>>(groups, url);
                }
            }
        }
        protected async Task<string> delete(int id)
        {
            // Returns a fixed message without calling the API while another operation is marked as
            // running.
            if (loading)
            {
                return "请稍候！";
            }
            using (new MyDisposableService(value => loading = value))
            {
                var response = await _http.DeleteAsync($"evtano/group/{id}");
                if (response?.IsSuccess == true)
                {
                    // Expects at most one group with this id; the local list changes only after
                    // the server reports success.
                    var group = groups?.SingleOrDefault(s => s.Id == id);
                    if (group != null)
                    {
                        groups?.Remove(group);
                        Snackbar.Add(
                                  $"{group.Name}已经被删除",
                                  Severity.Success);
                    }

                }
                else
                {

                    // Falls back to MySettings.FailedString when there is no response or it
                    // carries no error message.
                    Snackbar.Add(
                      response?.ErrMsg ?? MySettings.FailedString,
                      Severity.Error);
                }
                // The server's error message is returned, which may be null on success or when no
                // response came back.
                return response?.ErrMsg;
            }
        }

        private string searchString1 = "";

        private bool FilterFunc1(Models.DB.Group element) => FilterFunc(element, searchString1);

        private bool FilterFunc(Models.DB.Group element, string searchString)
        {
            // An empty or whitespace-only search keeps every row.
            if (string.IsNullOrWhiteSpace(searchString))
                return true;
            // Name and operator are joined with two spaces and matched case-insensitively, so
            // "min" matches a group named "Admin". A term may also span both fields, and a null
            // field becomes empty text.
            if ($"{element.Name}  {element.Oprator}".Contains
                (searchString, StringComparison.OrdinalIgnoreCase))
                return true;
            return false;
        }
    }
}
