/*
 * Exports the Items collection as a CSV file with a header row. Reflection picks which properties
 * become columns and labels each one. capture builds one row array per item, then passes the same
 * property list to ExportCsvAsync. ExportCsvAsync re-reads Items to write the text, turns the
 * Base64 text into a URL through the generatefile JavaScript function, and tries three ways to
 * open it before showing an error.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Text;
using BELVIRIA.Shared.Models.Attributes;
using BELVIRIA.Shared.Services.Interface;
using BELVIRIA.Shared.Services.Services;

namespace BELVIRIA.Shared.Base.Shared.MyComponents;

public partial class MyExcelExporter<T> : ComponentBase
{
    [Inject] ISystemAPI _sysapi { get; set; } = null!;
    [Inject] ISnackbar Snackbar { get; set; } = null!;
    [Inject] IJSRuntime _js { get; set; } = null!;

    /// <summary>
    /// Each entry holds one item's label–value pairs, in the order of the exported properties.
    /// </summary>
    List<MyColume[]> rows = [];

    bool loading;
    [Parameter] public IEnumerable<T>? Items { get; set; }

    class MyColume
    {
        public string name { get; set; } = null!;
        public string? value { get; set; }
    }

    /// <summary>
    /// 获取允许导出的属性
    /// </summary>
    private PropertyInfo[] GetExportProps()
    {
        // The type must match one of these exactly, so long, double and bool? properties are left
        // out. ExportIgnore is also honoured when it comes from an inherited declaration.
        return typeof(T).GetProperties()
            .Where(p => p.CanRead &&
                       (p.PropertyType == typeof(int) ||
                        p.PropertyType == typeof(int?) ||
                        p.PropertyType == typeof(string) ||
                        p.PropertyType == typeof(decimal?) ||
                        p.PropertyType == typeof(decimal) ||
                        p.PropertyType == typeof(DateTime) ||
                        p.PropertyType == typeof(DateTime?) ||
                        p.PropertyType == typeof(DateOnly) ||
                        p.PropertyType == typeof(DateOnly?) ||
                        p.PropertyType == typeof(bool)) &&
                       !p.IsDefined(typeof(ExportIgnoreAttribute), true))
            .ToArray();
    }

    /// <summary>
    /// 获取属性的显示名称（优先 DisplayAttribute）
    /// </summary>
    private string GetDisplayName(PropertyInfo prop)
    {
        // A Display name wins over a DisplayName, and the property name is used last. A null or
        // empty name at either level falls through to the next.
        var displayAttr = prop.GetCustomAttribute<DisplayAttribute>();
        if (displayAttr is not null && !string.IsNullOrEmpty(displayAttr.Name))
        {
            return displayAttr.Name;
        }

        var nameAttr = prop.GetCustomAttribute<DisplayNameAttribute>();
        if (nameAttr is not null && !string.IsNullOrEmpty(nameAttr.DisplayName))
        {
            return nameAttr.DisplayName;
        }

        return prop.Name;
    }

    async Task capture()
    {
        // Returns at once when there is nothing to export or an export is already running.
        if (Items is null || loading)
            return;

        using MyDisposableService _ = new(value => loading = value);

        var exportProps = GetExportProps();

        // 清空之前的数据
        rows.Clear();

        // 逐行生成数据
        foreach (var item in Items)
        {
            // A null property value is stored as a null string.
            var rowData = exportProps.Select(s => new MyColume
            {
                name = GetDisplayName(s),
                value = s.GetValue(item)?.ToString()
            }).ToArray();

            if (rowData is not null)
            {
                rows.Add(rowData);
            }
        }

        // Passing exportProps keeps the CSV columns the same as the rows just built.
        await ExportCsvAsync(exportProps);
    }

    /// <summary>
    /// 导出为CSV
    /// </summary>
    async Task ExportCsvAsync(PropertyInfo[]? props = null)
    {
        if (Items is null)
            return;

        props ??= GetExportProps();

        var sb = new StringBuilder();
        // Header labels are written without quotes.
        sb.AppendLine(string.Join(",",
            props.Select(p => GetDisplayName(p))));

        foreach (var item in Items)
        {
            // Every value is quoted and inner quotes are doubled, so He said "hi" becomes "He said
            // ""hi""". A null becomes "".
            sb.AppendLine(string.Join(",",
                props.Select(p =>
                    $"\"{p.GetValue(item)?.ToString()?.Replace("\"", "\"\"")}\"")));
        }

        // The text goes to generatefile as Base64 of its UTF-8 bytes, led by the byte-order mark so
        // that spreadsheet programs read it as UTF-8.
        var content = Convert.ToBase64String(Encoding.UTF8.GetBytes("\uFEFF" + sb));
        // The name is the local time as 14 digits, so exports made in the same second get the same
        // name.
        var filename = $"{DateTime.Now:yyyyMMddHHmmss}.csv";
        var url = await _js.InvokeAsync<string>("generatefile", filename, content, "text/csv");

        // Sharing is tried only if launching fails, and the browser only if sharing fails.
        if (!await _sysapi.LancherAsync(url))
        {
            if (!await _sysapi.ShareRequst(url, filename!))
            {
                if (await _sysapi.BrowerOpenAsync(url))
                {
                    return;
                }

                Snackbar.Add("无法打开文件，请手动复制链接到浏览器地址栏打开", Severity.Error);
            }
        }
    }
}
