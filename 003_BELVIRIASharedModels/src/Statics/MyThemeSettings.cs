/*
 * Two display switches, dark mode and table mode, both off by default.
 */
namespace BELVIRIA.Shared.Models.Statics;

public class MyThemeSettings
{
    public bool DarkMode { get; set; }
	public bool TableMode { get; set; }
}
