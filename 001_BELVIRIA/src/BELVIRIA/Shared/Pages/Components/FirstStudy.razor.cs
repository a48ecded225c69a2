/*
 * Builds a three-step vertical walkthrough by writing the Blazor render tree by hand rather than
 * with Razor markup. BuildRenderTree lays out a MudStepper whose steps are made of chat groups and
 * bubbles through the static helpers, while AddStepButton wires in-bubble buttons to NextStepAsync
 * and PrevStepAsync. Those handlers reach the stepper through _stepper, a reference captured
 * during rendering, so they can only move it once it has rendered. The completed view offers a
 * checkbox whose change is stored as a preference through the injected system API.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Services.Interface;
namespace BELVIRIA.Shared.Pages.Components
{
    public class FirstStudy : ComponentBase
    {
        /// <summary>
        /// Raw SVG path markup, passed as the Icon or StartIcon parameter of the MudBlazor icon and
        /// buttons below.
        /// </summary>
        private const string NextIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 6L8.59 7.41 13.17 12l-4.58 4.59L10 18l6-6z\"/>";
        private const string PrevIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.41 7.41L14 6l-6 6 6 6 1.41-1.41L10.83 12z\"/>";
        private const string FinishIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 7l-1.41-1.41-6.34 6.34 1.41 1.41L18 7zm4.24-1.41L11.66 16.17 7.48 12l-1.41 1.41L11.66 19l12-12-1.42-1.41zM.41 13.41L6 19l1.41-1.41L1.83 12 .41 13.41z\"/>";
        private const string DoneIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.2L4.8 12l-1.4 1.4L9 19 21 7l-1.4-1.4L9 16.2z\"/>";

        /// <summary>
        /// Assigned by the reference capture in BuildRenderTree and null until the stepper has
        /// rendered, which is why both navigation handlers check it before calling it.
        /// </summary>
        private MudStepper _stepper;

        /// <summary>
        /// Used only by OnNeverShowThisChanged to save the preference.
        /// </summary>
        [Inject] private ISystemAPI _systemAPI { get; set; }

        /// <summary>
        /// Every nested RenderFragment lambda writes into its own builder scope, so sequence
        /// numbers restart at 0 inside each lambda; within a scope they stay fixed per call site so
        /// Blazor's diffing can match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStepper>(0);
            builder.AddComponentParameter(1, "Vertical", true);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(steps =>
            {
                // Steps are added in display order: the first offers only a next button, the
                // second both previous and next, and the third previous plus a finish button.
                AddStep(steps, "设置基础资料", "第一步：设置基础资料", chats =>
                {
                    AddChat(chats, bubbles =>
                    {
                        AddBubble(bubbles, b => b.AddMarkupContent(0, "基础资料是记录数据的前提，他们提供预制的属性或者数据，以下介绍本系统的几种基础资料。"));
                        AddBubble(bubbles, b =>
                        {
                            // Relative hrefs such as "staff" resolve against the page's base URI,
                            // so each link leads to the matching data page.
                            AddLink(b, "staff", "员工");
                            b.AddMarkupContent(1, " (必须)：就是给这些员工计件。");
                        });
                        AddBubble(bubbles, b =>
                        {
                            AddLink(b, "category", "分类");
                            b.AddMarkupContent(1, " (必须)：是产品资料的前提，提供分类和默认单价的作用。");
                        });
                        AddBubble(bubbles, b =>
                        {
                            AddLink(b, "product", "产品");
                            b.AddMarkupContent(1, " (必须)：是计件和出入库的前提，可以指定单个产品的单价，但建议在分类中设置默认单价，便于后期随时批量更改单价。");
                        });
                        AddBubble(bubbles, b =>
                        {
                            AddLink(b, "group", "分组");
                            b.AddMarkupContent(1, " (可选)：同一分组的计件工资平均计算，默认是每个员工单独计算。");
                        });
                    });
                    AddChat(chats, bubbles => AddBubble(bubbles, b =>
                    {
                        b.AddMarkupContent(0, "点击");
                        AddStepButton(b, NextIcon, NextStepAsync, "学习下一步");
                        b.AddMarkupContent(1, "进入下一部分指引。");
                    }));
                });

                AddStep(steps, "录入数据", "第二步：录入数据", chats =>
                {
                    AddChat(chats, bubbles =>
                    {
                        AddBubble(bubbles, b =>
                        {
                            b.AddMarkupContent(0, "通过上一步，您已经有了必须的基础资料。点击");
                            AddStepButton(b, PrevIcon, PrevStepAsync, "学习上一步");
                            b.AddMarkupContent(1, "回顾上一部分指引。");
                        });
                        AddBubble(bubbles, b =>
                        {
                            b.AddMarkupContent(0, "在日常工作中，录入");
                            AddLink(b, "piece", "计件");
                            b.AddMarkupContent(1, "流水数据即可。对应产品会自动增加对应数量的库存。");
                        });
                        AddBubble(bubbles, b =>
                        {
                            b.AddMarkupContent(0, "产品的库存（数量）是无法直接修改的，计件只会不断增加库存，你需要");
                            AddLink(b, "stock", "出入库");
                            b.AddMarkupContent(1, "流水来修改库存。");
                        });
                    });
                    AddChat(chats, bubbles => AddBubble(bubbles, b =>
                    {
                        b.AddMarkupContent(0, "点击");
                        AddStepButton(b, NextIcon, NextStepAsync, "学习下一步");
                        b.AddMarkupContent(1, "进入下一部分指引。");
                    }));
                });

                AddStep(steps, "查询数据", "第三步：查询数据", chats =>
                {
                    AddChat(chats, bubbles =>
                    {
                        AddBubble(bubbles, b =>
                        {
                            b.AddMarkupContent(0, "通过上一步，您已经录入了日常流水数据。点击");
                            AddStepButton(b, PrevIcon, PrevStepAsync, "学习上一步");
                            b.AddMarkupContent(1, "回顾上一部分指引。");
                        });
                        AddBubble(bubbles, b => b.AddMarkupContent(0, "有了这些数据，您可以随时按条件查询日工资，月工资，库存，流水等记录"));
                        AddBubble(bubbles, b => b.AddMarkupContent(0, "所有表格中的数据都可以点击表头排序，都可以打印，截图，分享，以及导出为Excel支持的CSV格式数据。"));
                    });
                    AddChat(chats, bubbles =>
                    {
                        AddBubble(bubbles, b => b.AddMarkupContent(0, "好了，您已经学习全部指引。"));
                        AddBubble(bubbles, b =>
                        {
                            b.AddMarkupContent(0, "点击");
                            // The finish button reuses NextStepAsync rather than a separate
                            // handler, so leaving the last step goes through the same stepper call
                            // as the other next buttons.
                            AddStepButton(b, FinishIcon, NextStepAsync, "完成本指引");
                        });
                    });
                });
            }));
            // Rendered by the stepper in place of the steps once they are completed: a success
            // icon with a thank-you line, then the opt-out checkbox.
            builder.AddAttribute(3, "CompletedContent", (RenderFragment)(done =>
            {
                done.OpenComponent<MudStack>(0);
                done.AddComponentParameter(1, "Row", true);
                done.AddComponentParameter(2, "Class", "ma-3");
                done.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudIcon>(0);
                    stack.AddComponentParameter(1, "Icon", DoneIcon);
                    stack.AddComponentParameter(2, "Color", Color.Success);
                    stack.CloseComponent();
                    stack.OpenComponent<MudText>(3);
                    stack.AddAttribute(4, "ChildContent", (RenderFragment)(text =>
                        text.AddMarkupContent(0, "感谢您完成本指引。如果您需要权限控制，数据共享，及更多帮助。请联系客服。")));
                    stack.CloseComponent();
                }));
                done.CloseComponent();

                done.OpenComponent<MudText>(4);
                done.AddAttribute(5, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(0, "如果您需要以后不在首页显示本指引，请 ");
                    text.OpenComponent<MudCheckBox<bool>>(1);
                    // Only the change event is handled; each toggle calls OnNeverShowThisChanged
                    // with the new checked state.
                    text.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnNeverShowThisChanged));
                    text.AddAttribute(3, "ChildContent", (RenderFragment)(label => label.AddMarkupContent(0, "勾选这里")));
                    text.CloseComponent();
                }));
                done.CloseComponent();
            }));
            // An empty action fragment replaces the stepper's action area, so navigation on this
            // page comes from the buttons placed inside the chat bubbles.
            builder.AddAttribute(4, "ActionContent", (RenderFragment<MudStepper>)(stepper => actions => { }));
            // Runs after the stepper is created and stores it in _stepper for the navigation
            // handlers.
            builder.AddComponentReferenceCapture(5, component => _stepper = (MudStepper)component);
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits one MudStep whose Title labels the stepper header, while heading appears as an h6
        /// line above the step's content fragment, so each step shows both a short and a long
        /// label.
        /// </summary>
        private static void AddStep(RenderTreeBuilder builder, string title, string heading, RenderFragment content)
        {
            builder.OpenComponent<MudStep>(0);
            builder.AddComponentParameter(1, "Title", title);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(step =>
            {
                step.OpenComponent<MudText>(0);
                step.AddComponentParameter(1, "Typo", Typo.h6);
                step.AddComponentParameter(2, "Class", "mb-2");
                step.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(0, heading)));
                step.CloseComponent();
                step.AddContent(4, content);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Every chat group gets the same rounded avatar showing MyLogo ahead of its bubbles, and
        /// all groups sit on the start side, so each group reads as one speaker's run of messages.
        /// </summary>
        private static void AddChat(RenderTreeBuilder builder, RenderFragment bubbles)
        {
            builder.OpenComponent<MudChat>(0);
            builder.AddComponentParameter(1, "ChatPosition", ChatBubblePosition.Start);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(chat =>
            {
                chat.OpenComponent<MudAvatar>(0);
                chat.AddComponentParameter(1, "Rounded", true);
                chat.AddAttribute(2, "ChildContent", (RenderFragment)(avatar =>
                {
                    avatar.OpenComponent<MyLogo>(0);
                    avatar.CloseComponent();
                }));
                chat.CloseComponent();
                chat.AddContent(3, bubbles);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The caller's fragment becomes the bubble's entire body, so markup, links and buttons can
        /// be mixed inside one bubble.
        /// </summary>
        private static void AddBubble(RenderTreeBuilder builder, RenderFragment content)
        {
            builder.OpenComponent<MudChatBubble>(0);
            builder.AddAttribute(1, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Sequence numbers 10 to 12 keep the link's frames apart from the 0 and 1 used by the
        /// markup around it in the same bubble; with text "员工" and href "staff" it renders one
        /// MudLink with that text.
        /// </summary>
        private static void AddLink(RenderTreeBuilder builder, string href, string text)
        {
            builder.OpenComponent<MudLink>(10);
            builder.AddComponentParameter(11, "Href", href);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(link => link.AddMarkupContent(0, text)));
            builder.CloseComponent();
        }

        /// <summary>
        /// An instance method, unlike the other helpers, because the click callback is created with
        /// this component as receiver, which also makes the component re-render after the handler
        /// finishes; numbers 20 to 24 avoid the surrounding markup's 0 and 1.
        /// </summary>
        private void AddStepButton(RenderTreeBuilder builder, string icon, Func<Task> onClick, string text)
        {
            builder.OpenComponent<MudButton>(20);
            builder.AddComponentParameter(21, "Color", Color.Primary);
            builder.AddComponentParameter(22, "StartIcon", icon);
            builder.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(0, text)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Does nothing if clicked before the reference is captured; otherwise awaits the stepper's
        /// own move to the next step.
        /// </summary>
        private async Task NextStepAsync()
        {
            if (_stepper != null)
                await _stepper.NextStepAsync();
        }

        /// <summary>
        /// Same guard as NextStepAsync, moving the stepper one step back instead.
        /// </summary>
        private async Task PrevStepAsync()
        {
            if (_stepper != null)
                await _stepper.PreviousStepAsync();
        }


        /// <summary>
        /// Stores the checkbox state under the key "FirstStudy" as the text of bool.ToString, so a
        /// check writes "True" and an uncheck writes "False", each change overwriting the previous
        /// call's value.
        /// </summary>
        private async Task OnNeverShowThisChanged(bool value)
        {
            await _systemAPI.SetPreferences("FirstStudy", value.ToString());
        }
    }
}
