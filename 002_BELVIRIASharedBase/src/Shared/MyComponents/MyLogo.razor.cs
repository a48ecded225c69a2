/*
 * Renders a fixed logo as an SVG element, with the render tree built by hand in code instead of a
 * Razor template. BuildRenderTree opens an svg element and sets its size, a 256-unit viewBox and
 * the SVG namespaces. It then applies the caller's Class and Style, inserts a constant block of
 * inner SVG markup and closes the element. The two parameters are the only state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BELVIRIA.Shared.Base.Shared.MyComponents
{
    public class MyLogo : ComponentBase
    {
        /// <summary>
        /// The inner SVG markup is inserted verbatim. Its coordinates use the viewBox's 256×256
        /// space.
        /// </summary>
        private const string LogoMarkup =
            "<desc>\r\n\t\tCreated with Pixso.\r\n\t</desc>\r\n\t<defs></defs>\r\n\t" +
            "<path d=\"M0 0L256 0L256 256L0 256L0 0Z\" fill=\"#C4C4C4\" fill-opacity=\"0.010000\" fill-rule=\"evenodd\"></path>\r\n\t" +
            "<path d=\"M24 24L232 24L232 232L24 232L24 24Z\" fill=\"#F2D68E\" fill-opacity=\"1.000000\" fill-rule=\"evenodd\"></path>\r\n\t" +
            "<path d=\"M8 238.4L8 17.6C8 16.71 8.71 16 9.6 16L14.4 16C15.28 16 16 15.28 16 14.4L16 9.59C16 8.71 16.71 8 17.6 8L238.4 8C239.28 8 240 8.71 240 9.59L240 14.4C240 15.28 240.71 16 241.6 16L246.4 16C247.28 16 248 16.71 248 17.6L248 238.4C248 239.28 247.28 240 246.4 240L241.6 240C240.71 240 240 240.71 240 241.6L240 246.4C240 247.28 239.28 248 238.4 248L17.6 248C16.71 248 16 247.28 16 246.4L16 241.6C16 240.71 15.28 240 14.4 240L9.6 240C8.71 240 8 239.28 8 238.4ZM230.4 24L25.6 24C24.71 24 24 24.71 24 25.6L24 230.4C24 231.28 24.71 232 25.6 232L230.4 232C231.28 232 232 231.28 232 230.4L232 25.6C232 24.71 231.28 24 230.4 24Z\" fill=\"#512908\" fill-opacity=\"1.000000\" fill-rule=\"evenodd\"></path>\r\n\t" +
            "<path d=\"M206.4 48L49.6 48C48.71 48 48 48.71 48 49.6L48 206.4C48 207.28 48.71 208 49.6 208L206.4 208C207.28 208 208 207.28 208 206.4L208 161.6C208 160.71 207.28 160 206.4 160L177.6 160C176.71 160 176 160.71 176 161.6L176 174.4C176 175.28 175.28 176 174.4 176L81.6 176C80.71 176 80 175.28 80 174.4L80 145.6C80 144.71 80.71 144 81.6 144L206.4 144C207.28 144 208 143.28 208 142.39L208 49.6C208 48.71 207.28 48 206.4 48ZM174.4 80L81.6 80C80.71 80 80 80.71 80 81.6L80 110.4C80 111.28 80.71 112 81.6 112L174.4 112C175.28 112 176 111.28 176 110.4L176 81.6C176 80.71 175.28 80 174.4 80Z\" fill=\"#512908\" fill-opacity=\"1.000000\" fill-rule=\"evenodd\"></path>";

        /// <summary>
        /// This is applied as the svg element's style attribute. When it is null, Blazor leaves the
        /// attribute out.
        /// </summary>
        [Parameter]
        public string? Style { get; set; }

        /// <summary>
        /// This is applied as the svg element's class attribute. A null value leaves the attribute
        /// off.
        /// </summary>
        [Parameter]
        public string? Class { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers 0 to 9 are constants so the renderer can match frames between
            // renders. They must stay unique and in increasing order.
            builder.OpenElement(0, "svg");
            builder.AddAttribute(1, "width", "48");
            builder.AddAttribute(2, "height", "48");
            // The 256-unit viewBox is drawn into 48 pixels, a scale of 0.1875, so 8 units become
            // 1.5 pixels.
            builder.AddAttribute(3, "viewBox", "0 0 256 256");
            builder.AddAttribute(4, "fill", "none");
            builder.AddAttribute(5, "xmlns", "http://www.w3.org/2000/svg");
            builder.AddAttribute(6, "xmlns:xlink", "http://www.w3.org/1999/xlink");
            builder.AddAttribute(7, "class", Class);
            builder.AddAttribute(8, "style", Style);
            // The string goes in as raw markup without encoding, so its paths become child
            // elements of the svg.
            builder.AddMarkupContent(9, LogoMarkup);
            // This closes the element opened at sequence 0, which keeps the frame tree balanced.
            builder.CloseElement();
        }
    }
}
