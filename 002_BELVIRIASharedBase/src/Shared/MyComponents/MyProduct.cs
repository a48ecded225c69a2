/*
 * Renders a product's name with an avatar, optionally inside a chip that also shows its category
 * name and quantity. The product comes either from the Product parameter or, when only ProductId
 * is given, from IProductLists during initialization; nothing renders until Product is non-null.
 * The name is highlighted against HighliterString and wrapped in a link when Href is set. The
 * avatar shows the thumbnail, and clicking it opens MyProductImageDialog with the full image; with
 * no thumbnail it shows the first character of the category name.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Linq;
using System.Threading.Tasks;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Services.Interface;

namespace BELVIRIA.Shared.Base.Shared.MyComponents
{
    public class MyProduct : ComponentBase
    {
        /// <summary>
        /// Either supplied by the parent or loaded in OnInitializedAsync. The avatar-building
        /// methods dereference it without their own check; they are reached only from inside the
        /// non-null branch of BuildRenderTree.
        /// </summary>
        [Parameter]
        public Product? Product { get; set; }
        /// <summary>
        /// Used only when Product is null at initialization; a later change to ProductId does not
        /// trigger another load, since OnInitializedAsync runs once.
        /// </summary>
        [Parameter]
        public int? ProductId { get; set; }
        /// <summary>
        /// Text to highlight inside the product name; passed unchanged to whichever MudHighlighter
        /// is rendered.
        /// </summary>
        [Parameter]
        public string? HighliterString { get; set; }
        /// <summary>
        /// When null or empty, the name is plain highlighted text; otherwise it is wrapped in a
        /// MudLink to this address.
        /// </summary>
        [Parameter]
        public string? Href { get; set; }
        /// <summary>
        /// ShowQuantity and ShowCategory together choose the layout: either one being true switches
        /// to the chip form, and both false gives a small plain avatar.
        /// </summary>
        [Parameter]
        public bool ShowQuantity { get; set; }
        [Parameter]
        public bool ShowCategory { get; set; }
        [Inject]
        private IBrowserViewportService _browserViewportService { get; set; }
        [Inject]
        private IProductLists _productLists { get; set; }
        [Inject]
        private IDialogService _dialog { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Product is not null)
            {
                builder.OpenComponent<MudStack>(0);
                builder.AddComponentParameter(1, "Row", true);
                builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
                // The breakpoint is applied only for the chip layout; the plain avatar layout uses
                // Breakpoint.None.
                builder.AddComponentParameter(3, "Breakpoint", ShowCategory || ShowQuantity ? Breakpoint.SmAndDown : Breakpoint.None);
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
                {
                    // In the chip layout, the avatar goes into AvatarContent and the chip body
                    // holds a row with the category name and/or the MyQuantity display.
                    if (ShowCategory || ShowQuantity)
                    {
                        stack.OpenComponent<MudChip<string>>(5);
                        stack.AddComponentParameter(6, "Variant", Variant.Text);
                        stack.AddComponentParameter(7, "Color", Color.Info);
                        stack.AddAttribute(8, "AvatarContent", (RenderFragment)(avatar =>
                        {
                            avatar.OpenComponent<MudAvatar>(9);
                            avatar.AddComponentParameter(10, "Color", Color.Secondary);
                            // The avatar content is built by a separate method whose sequence
                            // numbers 12 to 16 fill the gap between 11 and 17 here.
                            avatar.AddAttribute(11, "ChildContent", (RenderFragment)BuildChipAvatarContent);
                            avatar.CloseComponent();
                        }));
                        stack.AddAttribute(17, "ChildContent", (RenderFragment)(chip =>
                        {
                            chip.OpenComponent<MudStack>(18);
                            chip.AddComponentParameter(19, "Row", true);
                            chip.AddAttribute(20, "ChildContent", (RenderFragment)(row =>
                            {
                                if (ShowCategory)
                                {
                                    row.OpenComponent<MudText>(21);
                                    row.AddAttribute(22, "ChildContent", (RenderFragment)(text =>
                                    {
                                        // Null-conditional access renders empty text when the
                                        // product has no category.
                                        text.AddContent(23, Product.Category?.CategoryName);
                                    }));
                                    row.CloseComponent();
                                }
                                if (ShowQuantity)
                                {
                                    row.OpenComponent<MyQuantity>(24);
                                    row.AddComponentParameter(25, "num", Product.Quantity);
                                    row.CloseComponent();
                                }
                            }));
                            chip.CloseComponent();
                        }));
                        stack.CloseComponent();
                    }
                    else
                    {
                        // In the plain layout, a small avatar gets the same thumbnail-or-initial
                        // content as the chip's avatar.
                        stack.OpenComponent<MudAvatar>(26);
                        stack.AddComponentParameter(27, "Color", Color.Secondary);
                        stack.AddComponentParameter(28, "Size", Size.Small);
                        stack.AddAttribute(29, "ChildContent", (RenderFragment)BuildAvatarContent);
                        stack.CloseComponent();
                    }
                    // The name follows the avatar or chip in the same stack for both layouts.
                    stack.OpenComponent<MudText>(35);
                    stack.AddAttribute(36, "ChildContent", (RenderFragment)(text =>
                    {
                        // Without Href, the highlighter is emitted directly and the early return
                        // skips the link branch; the two branches use distinct sequence numbers.
                        if (string.IsNullOrEmpty(Href))
                        {
                            text.OpenComponent<MudHighlighter>(37);
                            text.AddComponentParameter(38, "HighlightedText", HighliterString);
                            text.AddComponentParameter(39, "Text", Product.Name);
                            text.CloseComponent();
                            return;
                        }
                        text.OpenComponent<MudLink>(40);
                        text.AddComponentParameter(41, "Href", Href);
                        text.AddAttribute(42, "ChildContent", (RenderFragment)(link =>
                        {
                            link.OpenComponent<MudHighlighter>(43);
                            link.AddComponentParameter(44, "HighlightedText", HighliterString);
                            link.AddComponentParameter(45, "Text", Product.Name);
                            link.CloseComponent();
                        }));
                        text.CloseComponent();
                    }));
                    stack.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        private void BuildChipAvatarContent(RenderTreeBuilder builder)
        {
            // With no thumbnail, shows the first character of the category name, or nothing when
            // there is no category or its name is empty.
            if (string.IsNullOrEmpty(Product.Thumbnail))
            {
                // The IsNullOrEmpty check keeps First() from throwing on an empty name; for a
                // category named Tea, the avatar shows T.
                builder.AddContent(12, string.IsNullOrEmpty(Product.Category?.CategoryName) ? null : Product.Category.CategoryName.First());
                return;
            }
            // With a thumbnail, the image is shown, and clicking it opens the full-size image
            // dialog.
            builder.OpenComponent<MudImage>(13);
            builder.AddComponentParameter(14, "Src", Product.Thumbnail);
            builder.AddComponentParameter(15, "ObjectPosition", ObjectPosition.Center);
            builder.AddComponentParameter(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenImageDialog));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the same content as BuildChipAvatarContent, using its own sequence numbers 30 to
        /// 34 for the plain-avatar branch.
        /// </summary>
        private void BuildAvatarContent(RenderTreeBuilder builder)
        {
            if (string.IsNullOrEmpty(Product.Thumbnail))
            {
                builder.AddContent(30, string.IsNullOrEmpty(Product.Category?.CategoryName) ? null : Product.Category.CategoryName.First());
                return;
            }
            builder.OpenComponent<MudImage>(31);
            builder.AddComponentParameter(32, "Src", Product.Thumbnail);
            builder.AddComponentParameter(33, "ObjectPosition", ObjectPosition.Center);
            builder.AddComponentParameter(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenImageDialog));
            builder.CloseComponent();
        }

        /// <summary>
        /// Reads the current viewport width to decide on full screen: a width of 680 opens the
        /// dialog full screen, while 681 or more gives an extra-large dialog. Either way it closes
        /// on Escape or its close button. ImageUrl goes to the dialog as a parameter and ImageName
        /// becomes the title.
        /// </summary>
        private async Task OpenImageDialog()
        {
            var size = await _browserViewportService.GetCurrentBrowserWindowSizeAsync();
            var options = new DialogOptions { CloseOnEscapeKey = true, FullScreen = size.Width < 681, CloseButton = true, MaxWidth = MaxWidth.ExtraLarge };
            var parameters = new DialogParameters<MyProductImageDialog>();
            parameters.Add(x => x.ImageUrl, Product?.ImageUrl);
            await _dialog.ShowAsync<MyProductImageDialog>(Product?.ImageName, parameters, options);
        }
        protected override async Task OnInitializedAsync()
        {
            // Skips the load when the parent already passed Product, so a supplied object is never
            // replaced; while the load is awaited, the first render shows nothing.
            if(ProductId != null && Product is null)
            {
                Product = await _productLists.GetProductAsync((int)ProductId);
            }
        }
    }
}
