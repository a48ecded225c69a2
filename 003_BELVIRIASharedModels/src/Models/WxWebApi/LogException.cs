/*
 * Entity holding one exception flattened into strings, one column per exception property, with the
 * operator and time taken from the shared base columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BELVIRIA.Shared.Models.DB;

namespace BELVIRIA.Shared.Models.Models.WxWebApi
{
    public class LogException:  MySharedTableColumns
    {
        public string? ExceptionMessage { get; set; }
        public string? ExceptionStackTrace { get; set; }
        public string? ExceptionSource { get; set; }
        public string? ExceptionTargetSite { get; set; }
        public string? ExceptionType { get; set; }
        /// <summary>
        /// Stored as text only; the inner exception gets no row of its own.
        /// </summary>
        public string? ExceptionInnerException {get; set; }
        public string? ExceptionHelpLink { get; set; }
        public string? ExceptionData { get; set; }

    }
}
