using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace BELVIRIA.Shared.Base.Shared.MyComponents;

/// <summary>
/// Card with an alert and an optional full-width submit button. It renders nothing at all while
/// Hidden is true.
/// </summary>
public class MyMessageInfo : ComponentBase
{
    [Parameter]
    public EventCallback EventCallback { get; set; }

    [Parameter]
    public string? ButtonText { get; set; }

    [Parameter]
    public string? Text { get; set; }

    [Parameter]
    public Severity Severity { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public bool Immediate { get; set; } = false;

    [Parameter]
    public bool Hidden { get; set; } = false;

    [Parameter]
    public bool Issubmitting { get; set; } = false;

    /// <summary>
    /// With Immediate set, the callback runs once, after the first render only, and later renders
    /// never fire it again. Without a delegate nothing happens.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && Immediate)
        {
            if (EventCallback.HasDelegate) await EventCallback.InvokeAsync();
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals so the diff can match frames across renders. Keep each
    /// one unique and never compute them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (!Hidden)
        {
            __builder.OpenComponent<MudCard>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudCardContent>(2);
                __builder2.AddAttribute(3, "ChildContent", (RenderFragment)(_ =>
                {
                    _.OpenComponent<MudAlert>(4);
                    _.AddComponentParameter(5, "Severity", Severity);
                    _.AddAttribute(6, "ChildContent", (RenderFragment)(__ =>
                    {
                        // Both sit in the same alert, with ChildContent before Text.
                        __.AddContent(7, ChildContent);
                        __.AddMarkupContent(8, "\r\n                "); __.AddContent(9, Text);
                    }));
                    _.CloseComponent();
                }));
                __builder2.CloseComponent(); __builder2.AddMarkupContent(10, "\r\n        ");
                __builder2.OpenComponent<MudCardActions>(11);
                __builder2.AddAttribute(12, "ChildContent", (RenderFragment)(_ =>
                {
                    // Without a delegate there is no button, even when ButtonText is set.
                    if (EventCallback.HasDelegate)
                    {
                        _.OpenComponent<MudButton>(13);
                        _.AddComponentParameter(14, "FullWidth", true);
                        // The parent owns Issubmitting and this component never sets it, so the
                        // button stays disabled until the parent clears it.
                        _.AddComponentParameter(15, "Disabled", Issubmitting);
                        _.AddComponentParameter(16, "Variant", Variant.Filled);
                        _.AddComponentParameter(17, "Color", Color.Primary);
                        _.AddComponentParameter(18, "Class", "ml-auto");
                        // The mouse arguments are dropped because the bound callback takes none.
                        _.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, EventCallback));
                        _.AddAttribute(20, "ChildContent", (RenderFragment)(_1 =>
                        {
                            // The busy state replaces the label with a spinner and fixed text.
                            if (Issubmitting)
                            {
                                _1.OpenComponent<MudProgressCircular>(21);
                                _1.AddComponentParameter(22, "Class", "ms-n1");
                                _1.AddComponentParameter(23, "Size", Size.Small);
                                _1.AddComponentParameter(24, "Indeterminate", true);
                                _1.CloseComponent();
                                _1.AddMarkupContent(25, "\r\n                        ");
                                _1.OpenComponent<MudText>(26);
                                _1.AddComponentParameter(27, "Class", "ms-2");
                                _1.AddAttribute(28, "ChildContent", (RenderFragment)(_ =>
                                {
                                    _.AddMarkupContent(29, "处理中");
                                }));
                                _1.CloseComponent();
                            }
                            else
                            {
                                _1.OpenComponent<MudText>(30);
                                _1.AddAttribute(31, "ChildContent", (RenderFragment)(_ =>
                                {
                                    // Only null falls back to the default label.
                                    _.AddContent(32, ButtonText == null ? "提交" : ButtonText);
                                }));
                                _1.CloseComponent();
                            }
                        }));
                        _.CloseComponent();
                    }
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    }
}
