/*
 * Builds a two-level MudBlazor tree from the categories passed in, with each category as a parent
 * node and its direct children as leaf nodes, and reports the current selection back to the parent
 * component. OnParametersSetAsync rebuilds the tree data whenever parameters arrive, and
 * checkedChanged forwards SelectedValues through SelectedChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using MudBlazor;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Services;
namespace BELVIRIA.Shared.Pages.Category
{
    public partial class ShowMudList
    {
        [Parameter]
        public IList<Models.DB.Category> categorys { get; set; }

        public IReadOnlyCollection<Models.DB.Category> SelectedValues = Array.Empty<Models.DB.Category>();

        [Parameter]
        public EventCallback<IReadOnlyCollection<Models.DB.Category>> SelectedChanged { get; set; }

        public bool TriState = true;

        public bool ReadOnly = false;

        public bool AutoSelectParent = true;

        private List<TreeItemData<Models.DB.Category>> items { get; set; } = new();

        public MudTreeView<Models.DB.Category> TreeView;

        public async Task checkedChanged(bool e)
        {
            // The bool argument is ignored; the callback always receives the whole current
            // SelectedValues collection.
            await SelectedChanged.InvokeAsync(SelectedValues);
        }
        protected override Task OnParametersSetAsync()
        {
            // When categorys is null, items keeps its previous tree, which starts out empty.
            if (categorys != null)
            {
                // A new list is built on each parameter set, so nodes from an earlier categorys
                // list do not carry over.
                items = new List<TreeItemData<Models.DB.Category>>();

                foreach (var category in categorys)
                {
                    List<TreeItemData<Models.DB.Category>> children = new List<TreeItemData<Models.DB.Category>>();
                    // Only one level is added: a child's own Children are not turned into nodes.
                    foreach (var childrenCategory in category.Children)
                    {
                        children.Add(new TreeItemData<Models.DB.Category>() { Value = childrenCategory });
                    }
                    items.Add(new TreeItemData<Models.DB.Category>() { Value = category, Children = children });
                }
            }

            return base.OnParametersSetAsync();
        }
    }
}
