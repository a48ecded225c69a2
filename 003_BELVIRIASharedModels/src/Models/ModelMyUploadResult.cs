/*
 * Outcome of a file upload, with its paths, URL, size and error text.
 */
namespace BELVIRIA.Shared.Models.Models;

public class ModelMyUploadResult
{
	public   string? ImageUrl { get; set; }
	public string? Thumbnail { get; set; }
	public string? ErrString { get; set; }
	/// <summary>
	/// Set separately from ErrString, and nothing here keeps the two consistent.
	/// </summary>
	public bool IsSuccessful { get; set; }
	public string? FileName { get; set; }         // 文件名：不含路径
    public string? FilePath { get; set; }         // 基于根的相对路径 uploads/item/image/abc.jpg
    public string? FileDataUrl { get; set; }      // 浏览器可直接访问的 URL（含端口、基础路径）
	public long FileSize { get; set; }        // 文件大小（字节）
	/// <summary>
	/// 10 × 1024 × 1024 bytes.
	/// </summary>
	public long MaxSize { get; set; } = 10485760;//10M
}
