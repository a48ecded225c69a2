/*
 * Quantity per calendar date, keyed by DateOnly so no time part is carried.
 */
using System;
using System.ComponentModel.DataAnnotations;
using BELVIRIA.Shared.Models.DB;

namespace BELVIRIA.Shared.Models.Models;

public class ProductDateSl
{
    [Display(Name = "日期")]
    public DateOnly Date { get; set; }

    [Display(Name = "数量")]
    public decimal?  Quantity { get; set; }
}
