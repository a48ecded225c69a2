/*
 * Loads the current user's messages once and shows each one as a dismissible alert. Each alert has
 * a severity taken from the message type, its title, timestamp and content, and a link when a URL
 * is present. Clicking a link opens the URL through ISystemAPI. Closing an alert deletes the
 * message on the server before removing it from the local list, so the next render drops it.
 * Nothing is rendered until the list has loaded, and nothing at all if the request returns null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Services.Interface;

namespace BELVIRIA.Shared.Pages.Components;

public class Notification: ComponentBase
{
    [Inject]
    private ISystemAPI _iSystemAPI { get; set; }
    [Inject]
    private IHttpClient _ihttp { get; set; }
    /// <summary>
    /// Null before loading finishes and after a null response. The list is changed in place when a
    /// message is closed.
    /// </summary>
    private IList<Message>? _messages;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_messages == null)
            return;
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Spacing", 4);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
        {
            foreach (var message in _messages)
            {
                stack.OpenComponent<MudAlert>(3);
                stack.AddComponentParameter(4, "Severity", GetSeverity(message));
                stack.AddComponentParameter(5, "ShowCloseIcon", true);
                // The lambda captures only this message's Id; the message is looked up again when
                // the close icon is clicked.
                stack.AddComponentParameter(6, "CloseIconClicked", EventCallback.Factory.Create<MudAlert>(this, () => CloseIconClicked(message.Id)));
                stack.AddAttribute(7, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.OpenComponent<MudText>(8);
                    alert.AddComponentParameter(9, "Typo", Typo.subtitle2);
                    alert.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, message.Title)));
                    alert.CloseComponent();
                    alert.OpenComponent<MudText>(13);
                    alert.AddComponentParameter(14, "Typo", Typo.body2);
                    alert.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, message.Timestamp)));
                    alert.CloseComponent();
                    alert.OpenComponent<MudText>(18);
                    alert.AddComponentParameter(19, "Typo", Typo.body1);
                    alert.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, message.Content)));
                    alert.CloseComponent();
                    // The link shows only for a non-empty Url, and its text is the raw URL.
                    if (!string.IsNullOrEmpty(message.Url))
                    {
                        alert.OpenComponent<MudLink>(22);
                        alert.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await _iSystemAPI.BrowerOpenAsync(message.Url)));
                        alert.AddAttribute(24, "ChildContent", (RenderFragment)(link => link.AddContent(25, message.Url)));
                        alert.CloseComponent();
                    }
                }));
                stack.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// An id no longer in the list returns without any request. The delete is awaited before
    /// Remove, so if the request throws, the alert stays on screen.
    /// </summary>
    private async Task CloseIconClicked(int id)
    {
        var message = _messages?.FirstOrDefault(m => m.Id == id);
        if (message == null)
            return;
        await _ihttp.DeleteAsync("api/Messages/"+id);
        _messages?.Remove(message);
    }
    /// <summary>
    /// Maps the message Type string to an alert severity; the match is exact and case-sensitive.
    /// "pay" shows as Info. A null type or any unlisted value, such as "Warning" with a capital W,
    /// falls to Normal.
    /// </summary>
    private MudBlazor.Severity GetSeverity(Message message)
    {
        switch (message.Type)
        {
            case "pay":
                return MudBlazor.Severity.Info;
            case "warning":
                return MudBlazor.Severity.Warning;
            case "error":
                return MudBlazor.Severity.Error;
            case "success":
                return MudBlazor.Severity.Success;
            default:
                return MudBlazor.Severity.Normal;
        }
    }
    protected override async Task OnInitializedAsync()
    {
        // Runs once per component instance, so new messages appear only when the component is
        // created again.
        _messages = await _ihttp.GetAsync<IList<Message>>("api/Messages");
    }
}
