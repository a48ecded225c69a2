/*
 * Result envelope whose outcome depends only on ErrMsg. Null or empty means success with ErrCode
 * 0, and any text means failure with ErrCode 1.
 */
namespace BELVIRIA.Shared.Models.Models;

public class ErrMessage
{
    public int ErrCode => string.IsNullOrEmpty(ErrMsg) ? 0 : 1;
	public string ErrMsg { get; set; } = string.Empty;
	public string? RspData { get; set; }

    public string? UserData { get; set; }
    public bool IsSuccess => string.IsNullOrEmpty(ErrMsg);
}
