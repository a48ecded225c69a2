/*
 * Renders a MudBlazor card whose alert shows ChildContent followed by Text at the given Severity,
 * with an action button below it only when EventCallback has a delegate. Clicking the button
 * invokes the callback. While Issubmitting is true the button is disabled and shows a spinner with
 * a fixed in-progress label instead of ButtonText. With Immediate set, the callback also runs once
 * after the first render without any click. Hidden suppresses all markup, but OnAfterRenderAsync
 * does not check it, so an immediate callback still fires.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace BELVIRIA.Shared.Base.Shared.MyComponents;

public class MyMessageInfo : ComponentBase
{
    /// <summary>
    /// Whether this has a delegate decides both if the button renders and if Immediate has any
    /// effect.
    /// </summary>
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

    /// <summary>
    /// Only read on the first render, so switching it to true later never invokes the callback.
    /// </summary>
    [Parameter]
    public bool Immediate { get; set; } = false;

    [Parameter]
    public bool Hidden { get; set; } = false;

    /// <summary>
    /// Set by the parent; the component never changes it itself, even after a click.
    /// </summary>
    [Parameter]
    public bool Issubmitting { get; set; } = false;

    /// <summary>
    /// Runs after rendering, and firstRender limits the automatic call to once per component
    /// instance.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && Immediate)
        {
            if (EventCallback.HasDelegate) await EventCallback.InvokeAsync();
        }
    }

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can match frames between
    /// renders; keep them unique and constant when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // When Hidden is true, nothing is emitted at all, not even an empty card.
        if (!Hidden)
        {
            __builder.OpenComponent<MudCard>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudCardContent>(2);
                __builder2.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<MudAlert>(4);
                    content.AddComponentParameter(5, "Severity", Severity);
                    content.AddAttribute(6, "ChildContent", (RenderFragment)(alert =>
                    {
                        // ChildContent comes first and Text after it, separated by the whitespace
                        // markup on the next line.
                        alert.AddContent(7, ChildContent);
                        alert.AddMarkupContent(8, "\r\n                "); alert.AddContent(9, Text);
                    }));
                    content.CloseComponent();
                }));
                __builder2.CloseComponent(); __builder2.AddMarkupContent(10, "\r\n        ");
                __builder2.OpenComponent<MudCardActions>(11);
                __builder2.AddAttribute(12, "ChildContent", (RenderFragment)(actions =>
                {
                    // Without a delegate, the actions area renders empty.
                    if (EventCallback.HasDelegate)
                    {
                        actions.OpenComponent<MudButton>(13);
                        actions.AddComponentParameter(14, "FullWidth", true);
                        actions.AddComponentParameter(15, "Disabled", Issubmitting);
                        actions.AddComponentParameter(16, "Variant", Variant.Filled);
                        actions.AddComponentParameter(17, "Color", Color.Primary);
                        actions.AddComponentParameter(18, "Class", "ml-auto");
                        // Adapts the parameterless callback to the MouseEventArgs-typed OnClick
                        // parameter that MudButton expects.
                        actions.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, EventCallback));
                        actions.AddAttribute(20, "ChildContent", (RenderFragment)(button =>
                        {
                            // Issubmitting swaps the label for a small indeterminate spinner plus
                            // fixed text.
                            if (Issubmitting)
                            {
                                button.OpenComponent<MudProgressCircular>(21);
                                button.AddComponentParameter(22, "Class", "ms-n1");
                                button.AddComponentParameter(23, "Size", Size.Small);
                                button.AddComponentParameter(24, "Indeterminate", true);
                                button.CloseComponent();
                                button.AddMarkupContent(25, "\r\n                        ");
                                button.OpenComponent<MudText>(26);
                                button.AddComponentParameter(27, "Class", "ms-2");
                                button.AddAttribute(28, "ChildContent", (RenderFragment)(text =>
                                {
                                    text.AddMarkupContent(29, "处理中");
                                }));
                                button.CloseComponent();
                            }
                            else
                            {
                                button.OpenComponent<MudText>(30);
                                button.AddAttribute(31, "ChildContent", (RenderFragment)(text =>
                                {
                                    // Only null falls back to the default label; an empty string
                                    // is kept and gives a blank button.
                                    text.AddContent(32, ButtonText == null ? "提交" : ButtonText);
                                }));
                                button.CloseComponent();
                            }
                        }));
                        actions.CloseComponent();
                    }
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    }
}
