/*
 * Plain carrier for the app's name, package, version and build strings, plus the dark mode flag.
 */
namespace BELVIRIA.Shared.Models.Models
{
    public class ModelAppInfo
    {
        public string? AppName { get; set; }
        public string? PackageName { get; set; }
        public string? VersionString { get; set; }
        public string? BuildString { get; set; }
        public bool IsDarkMode { get; set; }
    }
}
