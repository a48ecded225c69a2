/*
 * Base columns for the entities that inherit them: key, operator, save time and row version.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BELVIRIA.Shared.Models.Attributes;

namespace BELVIRIA.Shared.Models.DB;

public class MySharedTableColumns
{
    [Key]
    [Column(Order = 0)]
    public int Id { get; set; }


    [Column(Order = 99)]
    [Display(Name = "操作人")]
    public string Oprator { get; set; } = "SYS";

    [Column(Order = 100)]
    [Display(Name = "操作时间")]
    public DateTime Timestamp { get; set; } = DateTime.Now;

    /// <summary>
    /// Row version that EF Core uses as a concurrency token. Saving a row whose Version changed
    /// after it was read throws instead of overwriting.
    /// </summary>
    [Timestamp]
    [ExportIgnore]
    public byte[] Version { get; set; } = [];
}
