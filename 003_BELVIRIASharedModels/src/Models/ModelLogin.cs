/*
 * Login input of email plus code. Required rejects the empty defaults.
 */
using System.ComponentModel.DataAnnotations;

namespace BELVIRIA.Shared.Models.Models;

public class ModelLogin
{
    [Required]
    [EmailAddress]
    public string Email { get; set; } = string.Empty;

    [Required]
    public string Code { get; set; } = string.Empty;
}
