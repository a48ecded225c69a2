/*
 * A Blazor page at /category that loads the category list over HTTP when it has none yet and shows
 * it in a sortable, searchable MudBlazor table built by hand in BuildRenderTree. Any row can
 * expand into a nested table of its children, and both tables share the same header and cell
 * helpers. The extra master-price column appears only when the cascaded settings flag IsShifu is
 * true. searchString1 drives both the top-level filter and the highlighting in every cell. A
 * successful delete removes the item from the local list, or from its parent's Children, so the
 * view updates without a reload.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BELVIRIA.Shared.Base;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Shared.Services.Interface;

namespace BELVIRIA.Shared.Pages.Category
{
	[Route("/category")]
	public partial class List : ComponentBase
	{
		/// <summary>
		/// Falls back to false when no MainTemplete or settings is cascaded. The header, the row
		/// cells and the child-row colspan all read this same flag, which keeps their column counts
		/// in step.
		/// </summary>
		private bool IsShifu => MainTemplete?.settings?.IsShifu ?? false;

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Sequence numbers are literal constants so the renderer can match frames between
			// renders. Gaps such as 15, 17 and 64 are harmless, but the numbers must not be
			// computed.
			builder.OpenComponent<MyMudTable<Models.DB.Category>>(0);
			builder.AddComponentParameter(1, "Items", categorys);
			builder.AddComponentParameter(2, "Loading", loading);
			builder.AddComponentParameter(3, "AddUrl", "category/add");
			// The delegate reads searchString1 each time the table filters, so typing in the
			// search box changes which rows are shown.
			builder.AddComponentParameter(4, "Filter", new Func<Models.DB.Category, bool>(FilterFunc1));
			builder.AddComponentParameter(5, "Style", "width:100%;table-layout:fixed;");
			builder.AddAttribute(6, "ToolBarContent", (RenderFragment)(toolbar =>
			{
				toolbar.OpenComponent<MudTextField<string>>(0);
				toolbar.AddComponentParameter(1, "Placeholder", "查找");
				toolbar.AddComponentParameter(2, "Adornment", Adornment.Start);
				toolbar.AddComponentParameter(3, "AdornmentIcon", Icons.Material.Filled.Search);
				toolbar.AddComponentParameter(4, "IconSize", Size.Medium);
				toolbar.AddComponentParameter(5, "Class", "mt-0");
				toolbar.AddComponentParameter(6, "Value", searchString1);
				// The callback is created with this as receiver, so setting searchString1
				// re-renders the page and updates both the filter and the highlights.
				toolbar.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => searchString1 = value));
				toolbar.CloseComponent();
			}));
			builder.AddAttribute(15, "ColGroup", (RenderFragment)(colGroup => colGroup.AddMarkupContent(0, "<col style=\"width:160px;\">")));
			// The top table puts a show/hide-all checkbox in the first header column. The nested
			// tables pass null there and get an empty header cell instead.
			builder.AddAttribute(17, "HeaderContent", (RenderFragment)(header => RenderHeaderColumns(header, first =>
			{
				first.OpenComponent<MudCheckBox<bool>>(0);
				first.AddComponentParameter(1, "Label", showAll ? "隐藏下级" : "显示下级");
				// Only ValueChanged is bound, so the checkbox keeps its own checked state while
				// the label follows showAll.
				first.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<bool>(this, e => checkSelected(e)));
				first.CloseComponent();
			})));
			builder.AddAttribute(64, "RowTemplate", new RenderFragment<Models.DB.Category>(RenderRow));
			builder.AddAttribute(124, "ChildRowContent", new RenderFragment<Models.DB.Category>(RenderChildRow));
			builder.AddComponentReferenceCapture(236, value => table = (MyMudTable<Models.DB.Category>)value);
			builder.CloseComponent();
		}

		/// <summary>
		/// Column order here must match RenderRow and RenderRowCells: first column, name, price,
		/// optional master price, operator, time, then the action column shown only with Update
		/// permission.
		/// </summary>
		private void RenderHeaderColumns(RenderTreeBuilder builder, RenderFragment firstColumn)
		{
			builder.OpenComponent<MudTh>(0);
			builder.AddAttribute(1, "ChildContent", firstColumn);
			builder.CloseComponent();
			RenderSortableTh(builder, 2, x => x.FullName, " 名称 ");
			RenderSortableTh(builder, 3, x => x.CategoryPrice, " 单价 ");
			if (IsShifu)
			{
				RenderSortableTh(builder, 4, x => x.CategoryPrice2, " 师傅单价 ");
			}
			RenderSortableTh(builder, 5, x => x.Oprator, "操作人 ");
			RenderSortableTh(builder, 6, x => x.Timestamp, "时间 ");
			builder.OpenComponent<MyAuthorizedView>(7);
			builder.AddComponentParameter(8, "Permissions", Permissions.Update);
			builder.AddAttribute(9, "Authorized", (RenderFragment)(authorized =>
			{
				authorized.OpenComponent<MudTh>(0);
				authorized.AddComponentParameter(1, "id", MySettings.CaptureIgnoredElementId);
				authorized.AddAttribute(2, "ChildContent", (RenderFragment)(th => th.AddContent(0, "操作")));
				authorized.CloseComponent();
			}));
			builder.CloseComponent();
		}

		/// <summary>
		/// The region scopes the helper's own sequence numbers 0 to 2, so several calls can reuse
		/// them under different caller-supplied sequences without clashing.
		/// </summary>
		private static void RenderSortableTh(RenderTreeBuilder builder, int sequence, Func<Models.DB.Category, object> sortBy, string label)
		{
			builder.OpenRegion(sequence);
			builder.OpenComponent<MudTh>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(th =>
			{
				th.OpenComponent<MudTableSortLabel<Models.DB.Category>>(0);
				th.AddComponentParameter(1, "SortBy", sortBy);
				th.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, label)));
				th.CloseComponent();
			}));
			builder.CloseComponent();
			builder.CloseRegion();
		}

		/// <summary>
		/// The first cell flips context.Show. RenderChildRow reads that flag on the next render to
		/// show or hide the nested table for this row.
		/// </summary>
		private RenderFragment RenderRow(Models.DB.Category context) => builder =>
		{
			builder.OpenComponent<MudTd>(0);
			builder.AddComponentParameter(1, "DataLabel", "下级");
			builder.AddAttribute(2, "ChildContent", (RenderFragment)(td =>
			{
				td.OpenComponent<MudButton>(0);
				td.AddComponentParameter(1, "Variant", Variant.Outlined);
				td.AddComponentParameter(2, "Size", Size.Small);
				td.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, o => context.Show = !context.Show));
				td.AddAttribute(4, "ChildContent", (RenderFragment)(button =>
				{
					button.AddContent(0, context.Show ? "隐藏" : "显示");
					button.AddContent(1, "下级");
				}));
				td.CloseComponent();
			}));
			builder.CloseComponent();

			builder.OpenComponent<MudTd>(3);
			builder.AddComponentParameter(4, "DataLabel", "名称");
			builder.AddAttribute(5, "ChildContent", (RenderFragment)(td =>
			{
				td.OpenComponent<MudStack>(0);
				td.AddComponentParameter(1, "Row", true);
				td.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
				{
					stack.OpenComponent<MudAvatar>(0);
					stack.AddComponentParameter(1, "Color", Color.Secondary);
					stack.AddComponentParameter(2, "Size", Size.Small);
					// CategoryName must be non-null and non-empty, because First() takes its first
					// character for the avatar.
					stack.AddAttribute(3, "ChildContent", (RenderFragment)(avatar => avatar.AddContent(0, context.CategoryName.First())));
					stack.CloseComponent();
					stack.OpenComponent<MudText>(4);
					stack.AddAttribute(5, "ChildContent", (RenderFragment)(text => RenderHighlighter(text, context.FullName)));
					stack.CloseComponent();
				}));
				td.CloseComponent();
			}));
			builder.CloseComponent();

			// A parentId of 0 tells delete that the item sits in the top-level list.
			RenderRowCells(builder, 6, context, 0);
		};

		/// <summary>
		/// Renders nothing unless Show is set. When shown, the single cell spans 6 columns (first,
		/// name, price, operator, time, actions), or 7 when the master-price column is present.
		/// </summary>
		private RenderFragment RenderChildRow(Models.DB.Category context) => builder =>
		{
			if (!context.Show)
			{
				return;
			}
			builder.OpenComponent<MudTr>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(tr =>
			{
				tr.OpenElement(0, "td");
				tr.AddAttribute(1, "colspan", IsShifu ? 7 : 6);
				tr.OpenComponent<MudCard>(2);
				tr.AddComponentParameter(3, "Elevation", 0);
				tr.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
				{
					card.OpenComponent<MudCardHeader>(0);
					card.AddAttribute(1, "CardHeaderContent", (RenderFragment)(cardHeader =>
					{
						cardHeader.OpenComponent<MudText>(0);
						cardHeader.AddComponentParameter(1, "Typo", Typo.body1);
						cardHeader.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
						{
							text.OpenElement(0, "strong");
							text.AddContent(1, context.CategoryName);
							text.CloseElement();
							text.AddContent(2, "下级");
						}));
						cardHeader.CloseComponent();
					}));
					card.CloseComponent();

					card.OpenComponent<MudCardContent>(2);
					card.AddComponentParameter(3, "Class", "pa-0");
					card.AddAttribute(4, "ChildContent", (RenderFragment)(cardContent =>
					{
						cardContent.OpenComponent<MudTable<Models.DB.Category>>(0);
						cardContent.AddComponentParameter(1, "Elevation", 0);
						// Children must be non-null here. The nested table gets no Filter, so a
						// search only highlights matches inside it and never hides rows.
						cardContent.AddComponentParameter(2, "Items", context.Children.OrderBy(o => o.FullName));
						cardContent.AddAttribute(3, "ColGroup", (RenderFragment)(colGroup => colGroup.AddMarkupContent(0, "<col style=\"width:160px;\">")));
						cardContent.AddAttribute(4, "HeaderContent", (RenderFragment)(header => RenderHeaderColumns(header, null)));
						cardContent.AddAttribute(5, "RowTemplate", new RenderFragment<Models.DB.Category>(child => row =>
						{
							row.OpenComponent<MudTd>(0);
							row.AddAttribute(1, "ChildContent", (RenderFragment)(td =>
							{
								td.OpenComponent<MudIcon>(0);
								td.AddComponentParameter(1, "Size", Size.Small);
								td.AddComponentParameter(2, "Icon", Icons.Material.Filled.SubdirectoryArrowRight);
								td.CloseComponent();
							}));
							row.CloseComponent();

							row.OpenComponent<MudTd>(2);
							row.AddComponentParameter(3, "DataLabel", "名称");
							row.AddAttribute(4, "ChildContent", (RenderFragment)(td => RenderHighlighter(td, child.FullName)));
							row.CloseComponent();

							// Passing context.Id as parentId lets delete find this parent and
							// remove the child from its Children.
							RenderRowCells(row, 5, child, context.Id);
						}));
						cardContent.CloseComponent();
					}));
					card.CloseComponent();
				}));
				tr.CloseComponent();
				tr.CloseElement();
			}));
			builder.CloseComponent();
		};

		/// <summary>
		/// Renders the trailing cells shared by top-level and child rows inside one region, so the
		/// optional master-price cell does not shift the sequence numbers of the cells after it.
		/// </summary>
		private void RenderRowCells(RenderTreeBuilder builder, int sequence, Models.DB.Category item, int? parentId)
		{
			builder.OpenRegion(sequence);
			RenderPriceTd(builder, 0, "单价", item.CategoryPrice);
			if (IsShifu)
			{
				RenderPriceTd(builder, 1, "师傅单价", item.CategoryPrice2);
			}

			builder.OpenComponent<MudTd>(2);
			builder.AddComponentParameter(3, "DataLabel", "操作人");
			builder.AddComponentParameter(4, "HideSmall", true);
			builder.AddAttribute(5, "ChildContent", (RenderFragment)(td => RenderHighlighter(td, item.Oprator)));
			builder.CloseComponent();

			builder.OpenComponent<MudTd>(6);
			builder.AddComponentParameter(7, "DataLabel", "时间");
			builder.AddComponentParameter(8, "HideSmall", true);
			builder.AddAttribute(9, "ChildContent", (RenderFragment)(td => td.AddContent(0, item.Timestamp)));
			builder.CloseComponent();

			builder.OpenComponent<MyAuthorizedView>(10);
			builder.AddComponentParameter(11, "Permissions", Permissions.Update);
			builder.AddAttribute(12, "Authorized", (RenderFragment)(authorized =>
			{
				authorized.OpenComponent<MyOpratorButtons>(0);
				authorized.AddComponentParameter(1, "EditUrl", $"category/edit/{item.Id}");
				// The string argument of the callback is ignored, and delete's returned message is
				// discarded here.
				authorized.AddComponentParameter(2, "deleteEvent", EventCallback.Factory.Create<string>(this, o => delete(item.Id, parentId)));
				authorized.CloseComponent();
			}));
			builder.CloseComponent();
			builder.CloseRegion();
		}

		private static void RenderPriceTd(RenderTreeBuilder builder, int sequence, string dataLabel, decimal price)
		{
			builder.OpenRegion(sequence);
			builder.OpenComponent<MudTd>(0);
			builder.AddComponentParameter(1, "DataLabel", dataLabel);
			builder.AddAttribute(2, "ChildContent", (RenderFragment)(td =>
			{
				td.OpenComponent<MyPrice>(0);
				td.AddComponentParameter(1, "num", price);
				td.CloseComponent();
			}));
			builder.CloseComponent();
			builder.CloseRegion();
		}

		/// <summary>
		/// MudHighlighter marks occurrences of the current search text within the given text.
		/// </summary>
		private void RenderHighlighter(RenderTreeBuilder builder, string text)
		{
			builder.OpenComponent<MudHighlighter>(0);
			builder.AddComponentParameter(1, "HighlightedText", searchString1);
			builder.AddComponentParameter(2, "Text", text);
			builder.CloseComponent();
		}

		[CascadingParameter]
		public MainTemplete MainTemplete { get; set; }
		/// <summary>
		/// Sets Show on every top-level category only; children keep their own flag. ToList is used
		/// so that ForEach is available on the IList.
		/// </summary>
		private void checkSelected(bool e)
		{
			categorys?.ToList().ForEach(f =>
			{
				f.Show = e;
			});
			showAll = e;
		}
		[Inject]
		IHttpClient http { get; set; }
		private IList<Models.DB.Category> categorys;
		private bool loading = false;
		[Inject]
		ISnackbar Snackbar { get; set; }
		MyMudTable<Models.DB.Category> table;

		/// <summary>
		/// Fetches only when no request is running and no list is held yet. If the request returns
		/// null, the next parameter set tries again.
		/// </summary>
		protected override async Task OnParametersSetAsync()
		{
			if (!loading)
			{
				if (categorys == null)
				{
					// The callback given to MyDisposableService is the only place in this class
					// that sets loading.
					using var disposable = new Services.Services.MyDisposableService(value => { loading = value; });
					var url = "evtano/category";
					categorys = await http.GetAsync<IList<Models.DB.Category>>(url);
					if (categorys != null && categorys.Count > 0)
					{
						// Caches only a non-empty result, under the same url it was fetched from.
						http.SetMemoryCache(categorys, url);
					}
				}
			}
		}

		/// <summary>
		/// Refuses while a request is running and returns a wait message instead. A null parentId
		/// takes the top-level branch, because null &gt; 0 is false. Example: deleting child 12 of
		/// parent 5 calls evtano/category/12, finds the category with Id 5 in categorys, and
		/// removes child 12 from its Children.
		/// </summary>
		protected async Task<string> delete(int id,int? parentId=0)
		{
			if (loading)
			{
				return "请稍候！";
			}
			using var disposable = new Services.Services.MyDisposableService(value => { loading = value; });
			var res = await http.DeleteAsync($"evtano/category/{id}");
			if (res?.IsSuccess == true)
			{
				if (parentId > 0)
				{
					// SingleOrDefault relies on ids being unique, since more than one match
					// throws. A parent that cannot be found leaves the list untouched and shows no
					// message.
					var parent = categorys?.SingleOrDefault(s => s.Id == parentId);
					if(parent!=null)
                    {
						var findcatory = parent.Children.SingleOrDefault(s => s.Id == id);
						if (findcatory != null)
						{
							parent.Children.Remove(findcatory);
							Snackbar.Add($"{findcatory.CategoryName}已经被删除", Severity.Success);
						}
					}
				}
				else
				{
					var findcatory = categorys?.SingleOrDefault(s => s.Id == id);
					if (findcatory != null)
					{
						Snackbar.Add($"{findcatory.CategoryName}已经被删除", Severity.Success);
						categorys?.Remove(findcatory);
					}
				}

			}
			else
			{
				// Falls back to MySettings.FailedString when there is no response or it carries no
				// error message.
				Snackbar.Add(res?.ErrMsg ?? MySettings.FailedString, Severity.Error);
				
			}
			// The return value is null on success without a message and also when there is no
			// response.
			return res?.ErrMsg;
		}

		private bool FilterFunc1(Models.DB.Category element) => FilterFunc(element, searchString1);

		/// <summary>
		/// A blank or whitespace-only search matches every row. Otherwise the name and operator are
		/// joined with two spaces and searched case-insensitively. For example, searching "ab"
		/// keeps a parent whose own fields lack it when a child is named "Abc", so matches among
		/// children stay reachable.
		/// </summary>
		private bool FilterFunc(Models.DB.Category element, string searchString)
		{
			if (string.IsNullOrWhiteSpace(searchString))
				return true;
			if ($"{element.CategoryName}  {element.Oprator}".Contains(searchString, StringComparison.OrdinalIgnoreCase))
				return true;
			if (element.Children != null && element.Children.Any(child => child.CategoryName != null && child.CategoryName.Contains(searchString, StringComparison.OrdinalIgnoreCase)))
				return true;
			return false;
		}

		/// <summary>
		/// Starts empty so every row passes the filter on first render.
		/// </summary>
		private string searchString1 = "";
		/// <summary>
		/// Tracks the last checkbox value and only chooses the header label text.
		/// </summary>
		private bool showAll = false;
	}
}
