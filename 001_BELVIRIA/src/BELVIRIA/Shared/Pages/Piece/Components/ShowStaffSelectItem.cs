/*
 * Renders one MudSelectItem per staff member, whose value is the Name and whose text is StaffID
 * and Name joined by a hyphen, or a Loading placeholder while staffs is null. OnParametersSet
 * replaces the staffs parameter with an ordered sequence before each render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using BELVIRIA.Shared.Models.Models;

namespace BELVIRIA.Shared.Pages.Piece.Components
{
    public class ShowStaffSelectItem : ComponentBase
    {
        [Parameter]
        public IEnumerable<BELVIRIA.Shared.Models.DB.Staff>? staffs { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (staffs != null)
            {
                foreach (var item in staffs)
                {
                    builder.OpenComponent<MudSelectItem<string>>(0);
                    builder.AddComponentParameter(1, "Value", item.Name);
                    builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(text =>
                    {
                        // For StaffID 7 and Name "X" the text is "7-X"; a null Name gives "7-".
                        text.AddContent(3, string.Join("-", item.StaffID, item.Name));
                    }));
                    builder.CloseComponent();
                }
            }
            else
            {
                builder.OpenComponent<BELVIRIA.Shared.Base.Shared.MyComponents.Loading>(4);
                builder.CloseComponent();
            }
        }

        protected override void OnParametersSet()
        {
            if(staffs != null)
            {
                // The reordered query is deferred, so the sort runs when BuildRenderTree
                // enumerates it, first by IsTechnical, then by StaffID.
                staffs = staffs.OrderBy(o=>o.IsTechnical).ThenBy(t=>t.StaffID);
            }
        }
    }
}
