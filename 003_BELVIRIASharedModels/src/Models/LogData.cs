/*
 * Plain carrier for a log entry's level, message, category and optional extra key-value pairs.
 */
using System.Collections.Generic;

namespace BELVIRIA.Shared.Models.Models
{
    public class LogData
    {
        public string? Level { get; set; }
        public string? Message { get; set; }
        public string? Category { get; set; }
        public Dictionary<string, string>? Extras { get; set; }
    }
}
