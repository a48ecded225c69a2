/*
 * The list keeps the piece entries that its parent hands in and lets the user delete one. After
 * the server confirms a delete, the entry is removed from that same list and the change is
 * reported back through entitysChanged. IsShifu is read from the cascading MainTemplete settings.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using BELVIRIA.Shared.Base.Shared;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;
using BELVIRIA.Shared.Models.Statics;

namespace BELVIRIA.Shared.Pages.Piece.Components;

/// <summary>
/// The piece-work entries handed in by the page, with their amounts, a footer total and delete.
/// </summary>
public partial class List
{
	[Inject] ISnackbar Snackbar { get; set; } = null!;
	[Inject] IHttpClient _http { get; set; } = null!;
	[CascadingParameter] public MainTemplete? MainTemplete { get; set; }
	[Parameter] public IList<Models.DB.Piece>? entitys { get; set; }
	[Parameter] public EventCallback<IList<Models.DB.Piece>> entitysChanged { get; set; }

	/// <summary>
	/// 查找的字符
	/// </summary>
	[Parameter] public string? searchString1 { get; set; }
	[Parameter] public bool IsLoading { get; set; }
	[Parameter] public string? Addurl { get; set; }

	/// <summary>
	/// False until the settings have loaded, or when no MainTemplete cascades.
	/// </summary>
	private bool IsShifu => MainTemplete?.settings?.IsShifu ?? false;

	/// <summary>
	/// A missing quantity counts as zero, e.g. a quantity of 3 at a price of 1.50 gives 4.50, and
	/// none at all gives 0.
	/// </summary>
	private static decimal Amount(Models.DB.Piece p) => (p.Quantity ?? 0M) * p.Price;

	protected async Task<string> delete(int id)
	{
		// A delete asked for while one is running is answered with this text and never reaches the
		// server.
		if (IsLoading) return "请稍候！";
		using (new MyDisposableService(value => IsLoading = value))
		{
			var err = await _http.DeleteAsync($"evtano/piece/{id}");
			// A null reply is treated as a failure.
			if (err?.IsSuccess ?? false)
			{
				// SingleOrDefault throws if two entries share the id, so ids in the list are taken
				// to be unique.
				var curr = entitys?.SingleOrDefault(s => s.Id == id);
				if (curr is not null)
				{
					// Removes the entry from the parent's own list instance and then raises
					// entitysChanged, so the parent's binding sees the shorter list.
					entitys!.Remove(curr);
					Snackbar.Add($"ID:{curr.Id}已经被删除", Severity.Success);
					await entitysChanged.InvokeAsync(entitys);
				}
			}
			else
				Snackbar.Add(err?.ErrMsg ?? MySettings.FailedString, Severity.Error);
			// The caller gets the reply's ErrMsg, or FailedString when no reply came, on success
			// as well as on failure.
			return err?.ErrMsg ?? MySettings.FailedString;
		}
	}
}
