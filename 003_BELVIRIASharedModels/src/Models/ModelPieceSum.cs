/*
 * One grouped total: the group key and its summed value.
 */
namespace BELVIRIA.Shared.Models.Models;

public class ModelPieceSum
{
	public double Sum { get; set; }
	public string GroupBy { get; set; } = string.Empty;
}
