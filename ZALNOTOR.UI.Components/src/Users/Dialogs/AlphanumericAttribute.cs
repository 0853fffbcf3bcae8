/*
 * Accepts null, values that are not strings, and strings made only of ASCII letters and digits,
 * the empty string included; any other string gives an error tied to the validated member's name.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace ZALNOTOR.UI.Components.Components.Users.Dialogs;

public class AlphanumericAttribute : ValidationAttribute
{
    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        if (value == null)
            return ValidationResult.Success;

        string strValue = value as string;
        if (strValue != null && !Regex.IsMatch(strValue, "^[a-zA-Z0-9]*$"))
        {
            return new ValidationResult("Only alphanumeric characters are allowed.", new[] { validationContext.MemberName });
        }

        return ValidationResult.Success;
    }
}
