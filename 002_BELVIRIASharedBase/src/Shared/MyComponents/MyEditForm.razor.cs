/*
 * Renders a generic form wrapper around a caller-supplied model. Until Model is set it shows only
 * a loading indicator; after that it wraps the content in an EditForm with data-annotation
 * validation. The layout is a MudBlazor grid with three parts: a card holding the header, fields,
 * actions and a submit button; an optional side panel for error text and validation messages; and
 * a full-width message row. The parent owns all state: it supplies Model, toggles issubmitting
 * around its OnValidSubmit handler and sets ErrMsg. This component only reads those values while
 * rendering.
 */
using Microsoft.AspNetCore.Components;

using Microsoft.AspNetCore.Components.Forms;

using MudBlazor;



namespace BELVIRIA.Shared.Base.Shared.MyComponents
{
    public class MyEditForm<T> : ComponentBase
    {
        /// <summary>
        /// Builds the tree by hand with fixed sequence numbers. Blazor diffs successive renders by
        /// these numbers, so each call site must keep its own constant number, and reusing or
        /// reordering them can make the diff match the wrong elements.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // EditForm needs a model or an edit context, so a null Model short-circuits to the
            // loading component and nothing else renders. Once the parent assigns Model, the next
            // render builds the full form.
            if (Model == null)
            {
                __builder.OpenComponent<Loading>(0);
                __builder.CloseComponent();
                return;
            }
            __builder.OpenComponent<EditForm>(1);
            __builder.AddComponentParameter(2, "Model", Model);
            // Passes the parent's OnValidSubmit through, so the parent's handler runs only when
            // the form is submitted and its validation reports no errors.
            __builder.AddComponentParameter(3, "OnValidSubmit", EventCallback.Factory.Create(this, OnValidSubmit));
            __builder.AddComponentParameter(4, "Enhance", true);
            __builder.AddAttribute(5, "ChildContent", (RenderFragment<EditContext>)((EditContext context) => (__builder2) =>
            {
                // Attaches the model's data-annotation rules to the form's EditContext, which
                // supplies the messages that ValidationSummary shows in the side panel.
                __builder2.OpenComponent<DataAnnotationsValidator>(6);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(7, "\r\n        ");
                __builder2.OpenComponent<MudGrid>(8);
                __builder2.AddAttribute(9, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<MudItem>(10);
                    __builder3.AddComponentParameter(11, "xs", 12);
                    // Column widths on small screens and up: with the side panel shown, the card
                    // takes 7 columns and the panel 5, filling the 12-column row. Without the
                    // panel the card takes all 12. On extra-small screens both take 12 and stack.
                    __builder3.AddComponentParameter(12, "sm", ShowValidationSummary ? 7 : 12);
                    __builder3.AddAttribute(13, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<MudCard>(14);
                        __builder4.AddAttribute(15, "ChildContent", (RenderFragment)((__builder5) =>
                        {
                            __builder5.OpenComponent<MudCardHeader>(16);
                            __builder5.AddAttribute(17, "ChildContent", (RenderFragment)((__builder6) =>
                            {
                                __builder6.AddContent(18, HeaderContent);
                            }));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(19, "\r\n                    ");
                            __builder5.OpenComponent<MudCardContent>(20);
                            __builder5.AddAttribute(21, "ChildContent", (RenderFragment)((__builder6) =>
                            {
                                __builder6.AddContent(22, ChildContent);
                            }));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(23, "\r\n                    ");
                            __builder5.OpenComponent<MudCardActions>(24);
                            __builder5.AddAttribute(25, "ChildContent", (RenderFragment)((__builder6) =>
                            {
                                // Caller actions render before the submit button, so with ml-auto
                                // the button ends up on the right after them.
                                __builder6.AddContent(26, ActionContent);
                                __builder6.AddMarkupContent(27, "\r\n                        ");
                                __builder6.OpenComponent<MudButton>(28);
                                // When no extra actions are given the button fills the row.
                                // Otherwise it keeps its own width so it can sit beside
                                // ActionContent.
                                __builder6.AddComponentParameter(29, "FullWidth", ActionContent == null);
                                // Disabling while issubmitting blocks repeat clicks, but only as
                                // long as the parent keeps the flag set during its handler.
                                __builder6.AddComponentParameter(30, "Disabled", issubmitting);
                                __builder6.AddComponentParameter(31, "ButtonType", ButtonType.Submit);
                                __builder6.AddComponentParameter(32, "Variant", Variant.Filled);
                                __builder6.AddComponentParameter(33, "Color", Color.Primary);
                                __builder6.AddComponentParameter(34, "Class", "ml-auto");
                                __builder6.AddAttribute(35, "ChildContent", (RenderFragment)((__builder7) =>
                                {
                                    // While submitting, the button shows a small spinner and a
                                    // fixed label, then returns early so the normal label is
                                    // skipped.
                                    if (issubmitting)
                                    {
                                        __builder7.OpenComponent<MudProgressCircular>(36);
                                        __builder7.AddComponentParameter(37, "Class", "ms-n1");
                                        __builder7.AddComponentParameter(38, "Size", Size.Small);
                                        __builder7.AddComponentParameter(39, "Indeterminate", true);
                                        __builder7.CloseComponent();
                                        __builder7.AddMarkupContent(40, "\r\n                                ");
                                        __builder7.OpenComponent<MudText>(41);
                                        __builder7.AddComponentParameter(42, "Class", "ms-2");
                                        __builder7.AddAttribute(43, "ChildContent", (RenderFragment)((__builder8) =>
                                        {
                                            __builder8.AddMarkupContent(44, "处理中");
                                        }));
                                        __builder7.CloseComponent();
                                        return;
                                    }
                                    __builder7.OpenComponent<MudText>(45);
                                    __builder7.AddAttribute(46, "ChildContent", (RenderFragment)((__builder8) =>
                                    {
                                        // A null ButtonText falls back to a fixed default label;
                                        // any non-null value, however short, is shown as given.
                                        __builder8.AddContent(47, ButtonText == null ? "提交" : ButtonText);
                                    }));
                                    __builder7.CloseComponent();
                                }));
                                __builder6.CloseComponent();
                            }));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    // The panel shows ErrMsg above the field-level messages from ValidationSummary,
                    // followed by any caller-supplied ValidateContent. When ShowValidationSummary
                    // is false, all three are left out, including ErrMsg.
                    if (ShowValidationSummary)
                    {
                        __builder3.OpenComponent<MudItem>(48);
                        __builder3.AddComponentParameter(49, "xs", 12);
                        __builder3.AddComponentParameter(50, "sm", 5);
                        __builder3.AddAttribute(51, "ChildContent", (RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<MudPaper>(52);
                            __builder4.AddComponentParameter(53, "Class", "pa-4 mud-height-full");
                            __builder4.AddAttribute(54, "ChildContent", (RenderFragment)((__builder5) =>
                            {
                                __builder5.OpenComponent<MudText>(55);
                                __builder5.AddComponentParameter(56, "Color", Color.Error);
                                __builder5.AddAttribute(57, "ChildContent", (RenderFragment)((__builder6) =>
                                {
                                    __builder6.AddContent(58, ErrMsg);
                                    // The empty div puts the ValidationSummary list on its own
                                    // line below ErrMsg.
                                    __builder6.AddMarkupContent(59, "\r\n                            <div></div>\r\n                            ");
                                    __builder6.OpenComponent<ValidationSummary>(60);
                                    __builder6.CloseComponent();
                                }));
                                __builder5.CloseComponent();
                                __builder5.AddMarkupContent(61, "\r\n                        ");
                                // ValidateContent sits outside the error-coloured text, so caller
                                // content here keeps its own styling.
                                __builder5.AddContent(62, ValidateContent);
                            }));
                            __builder4.CloseComponent();
                        }));
                        __builder3.CloseComponent();
                    }
                    __builder3.OpenComponent<MudItem>(63);
                    __builder3.AddComponentParameter(64, "xs", 12);
                    __builder3.AddAttribute(65, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        // A supplied MessageContent replaces the default hint text entirely, and
                        // the early return keeps both from rendering together.
                        if (MessageContent != null)
                        {
                            __builder4.AddContent(66, MessageContent);
                            return;
                        }
                        __builder4.OpenComponent<MudText>(67);
                        __builder4.AddComponentParameter(68, "Typo", Typo.body2);
                        __builder4.AddComponentParameter(69, "Align", Align.Center);
                        __builder4.AddAttribute(70, "ChildContent", (RenderFragment)((__builder5) =>
                        {
                            __builder5.AddMarkupContent(71, "\r\n                        填写表单必要信息然后点击提交按钮。\r\n                    ");
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Extra action content placed before the submit button; whether it is null also decides
        /// the button's width.
        /// </summary>
        [Parameter]
        public RenderFragment ActionContent { get; set; }

        /// <summary>
        /// Optional replacement for the default hint row at the bottom of the grid.
        /// </summary>
        [Parameter]
        public RenderFragment MessageContent { get; set; }

        [Parameter]
        public bool ShowValidationSummary { get; set; } = true;

        [Parameter]
        public RenderFragment HeaderContent { get; set; }

        /// <summary>
        /// Marked required so tooling warns when a caller leaves out the form fields.
        /// </summary>
        [Parameter, EditorRequired]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public RenderFragment ValidateContent { get; set; }

        /// <summary>
        /// Null means still loading; the form is built only once this has a value.
        /// </summary>
        [Parameter]
        public T Model { get; set; }

        /// <summary>
        /// Parent-owned flag that the component never changes. It is only read to disable the
        /// submit button and swap its label for the spinner.
        /// </summary>
        [Parameter]
        public bool issubmitting { get; set; }

        /// <summary>
        /// Shown in error colour at the top of the side panel, so it stays hidden whenever
        /// ShowValidationSummary is false.
        /// </summary>
        [Parameter]
        public string ErrMsg { get; set; }

        [Parameter]
        public string ButtonText { get; set; }

        /// <summary>
        /// Receives the form's EditContext after a valid submit. Set issubmitting here and clear it
        /// when the work finishes to drive the button state.
        /// </summary>
        [Parameter]
        public EventCallback<EditContext> OnValidSubmit { get; set; }
    }
}
