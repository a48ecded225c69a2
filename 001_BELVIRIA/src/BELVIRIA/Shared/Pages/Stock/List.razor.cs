/*
 * Deletes one stock record through the web API and, on success, removes it from the bound list and
 * tells the parent through entitysChanged. IsLoading both blocks overlapping deletes and reflects
 * the running request.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using BELVIRIA.Shared.Base.Shared.MyComponents;
using BELVIRIA.Shared.Models.DB;
using BELVIRIA.Shared.Models.Models.WxWebApi;
using BELVIRIA.Shared.Models.Statics;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Pages.Stock;

public partial class List
{
	[Inject] ISnackbar Snackbar { get; set; } = null;
	[Inject] IHttpClient _http { get; set; } = null;
	[Parameter] public IList<Models.DB.Stock> entitys { get; set; }
	[Parameter] public EventCallback<IList<Models.DB.Stock>> entitysChanged { get; set; }

	/// <summary>
	/// 查找的字符
	/// </summary>
	[Parameter] public string searchString1 { get; set; }
	[Parameter] public bool IsLoading { get; set; }

	protected async Task<string> delete(int id)
	{
		// Returns early while a request is running, so repeated clicks cannot start a second
		// delete.
		if (IsLoading) return "请稍候！";
		// The using block ensures the service is disposed even if the request throws.
		using (var service = new MyDisposableService(value => IsLoading = value))
		{
			var err = await _http.DeleteAsync($"evtano/stock/{id}");
			if (err?.IsSuccess ?? false)
			{
				// SingleOrDefault throws if two entries share this id.
				var curr = entitys?.SingleOrDefault(s => s.Id == id);
				if (curr is not null)
				{
					entitys?.Remove(curr);
					Snackbar.Add($"ID:{curr.Id}已经被删除", Severity.Success);
					// Passes the updated list back so the parent's two-way binding stays in sync.
					await entitysChanged.InvokeAsync(entitys);
					StateHasChanged();
				}
			}
			else
				Snackbar.Add(err?.ErrMsg ?? MySettings.FailedString, Severity.Error);

			return err?.ErrMsg ?? MySettings.FailedString;
		}
	}
}
