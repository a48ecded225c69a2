/*
 * Validation attribute that rejects zero and, when no ErrorMessage is set, builds a default error
 * text from the field name.
 */
using System.ComponentModel.DataAnnotations;

public class NotZeroAttribute : ValidationAttribute
{
    public override bool IsValid(object? value)
    {
        // Null fails, and so does any type other than decimal or int, so a long or double of 5
        // also fails.
        if (value == null) return false;
        if (value is decimal d) return d != 0m;
        if (value is int i) return i != 0;
        return false;
    }

    public override string FormatErrorMessage(string name)
    {
        // A custom ErrorMessage is returned exactly as written, without the name inserted.
        if (string.IsNullOrEmpty(name)) name = "数量";
        if (string.IsNullOrEmpty(ErrorMessage))
            return $"{name} 不能为0。";
        else
            return ErrorMessage;
    }
}
