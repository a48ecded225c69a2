/*
 * One navigation menu entry. Title must be set at creation, and the other fields are optional.
 */
namespace BELVIRIA.Shared.Models.Models;
public class NaveMenuItem
{
    public string? Href { get; set; }
    public string? Icon { get; set; } // png
    public required string Title { get; set; }
    public bool Divider { get; set; }
}
