/*
 * Staff edit page built as a hand-written render tree. It loads one staff record by the route id
 * into the model field. That record goes to an edit form wrapped in an authorization view given
 * Update permission, with separate fragments for login redirect and missing permission. The form
 * and the inner template both read the same model, and the template writes replacements back
 * through its change callback. A valid submit PUTs the model to the same id and returns to the
 * staff list on success; otherwise the returned error message reaches the form.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using BELVIRIA.Shared.Base;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Pages.Staff
{
    [Route("/staff/edit/{id:int}")]
    public class Edit : ComponentBase
    {
        /// <summary>
        /// Result of the last PUT; null means no message, so the form gets a null ErrMsg.
        /// </summary>
        private ErrMessage err;

        /// <summary>
        /// Passed to the form and checked by submit, so a second submit is ignored while it is
        /// true.
        /// </summary>
        private bool issubmitting;

        /// <summary>
        /// Null until the GET in OnParametersSetAsync finishes; submit does nothing while it is
        /// null.
        /// </summary>
        private Models.DB.Staff model;

        [Inject]
        private NavigationManager _nav { get; set; }

        [Inject]
        private IHttpClient _http { get; set; }

        [Parameter] public int id { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MyAuthorizedView>(0);
            builder.AddComponentParameter(1, "Permissions", Permissions.Update);
            builder.AddAttribute(2, "Authorized", (RenderFragment)(authorized =>
            {
                authorized.OpenComponent<MyEditForm<Models.DB.Staff>>(3);
                authorized.AddComponentParameter(4, "Model", model);
                authorized.AddComponentParameter(5, "IsSubmitting", issubmitting);
                authorized.AddComponentParameter(6, "ErrMsg", err?.ErrMsg);
                authorized.AddComponentParameter(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, submit));
                authorized.AddComponentParameter(8, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<StarffUpdateTemplate>(9);
                    content.AddComponentParameter(10, "Model", model);
                    // Keeps the page's model in step when the template hands back a replacement
                    // object.
                    content.AddComponentParameter(11, "ModelChanged", EventCallback.Factory.Create<Models.DB.Staff>(this, value => model = value));
                    content.CloseComponent();
                }));
                authorized.AddComponentParameter(12, "MessageContent", (RenderFragment)(tips =>
                {
                    tips.OpenComponent<MudAlert>(13);
                    tips.AddComponentParameter(14, "Severity", MudBlazor.Severity.Info);
                    tips.AddAttribute(15, "ChildContent", (RenderFragment)(alert =>
                    {
                        // Info note: staff in the same group have wages averaged, and by default
                        // each person is calculated alone.
                        alert.AddMarkupContent(16, " 分组的意思是相同组人员工资平均计算，默认为每个人单独计算。");
                    }));
                    tips.CloseComponent();
                }));
                authorized.CloseComponent();
            }));
            builder.AddAttribute(17, "NotAuthorized", (RenderFragment)(notAuthorized =>
            {
                notAuthorized.OpenComponent<RedirectToLogin>(18);
                notAuthorized.CloseComponent();
            }));
            builder.AddAttribute(19, "NotPermissioned", (RenderFragment)(notPermissioned =>
            {
                notPermissioned.OpenComponent<NoPermissionMessage>(20);
                notPermissioned.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnParametersSetAsync()
        {
            // Runs on every parameter set, so a new route id reloads the record and discards
            // unsaved edits.
            model = await _http.GetAsync<Models.DB.Staff>($"evtano/staff/{id}");
        }

        private async Task submit()
        {
            // Cleared first so a stale error from an earlier attempt is not shown again.
            err = null;

            if (model == null)
                return;

            if (issubmitting) return;

            using (new MyDisposableService(value => issubmitting = value))
            {
                err = await _http.PutAsync($"evtano/staff/{id}", model);
                // A null result counts as failure, so navigation happens only on an explicit
                // success.
                if (err?.IsSuccess ?? false) _nav.NavigateTo("staff");
            }
        }
    }
}
