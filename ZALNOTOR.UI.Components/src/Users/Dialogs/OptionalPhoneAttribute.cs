/*
 * Validation attribute that accepts a missing or blank phone number and otherwise defers to the
 * framework's PhoneAttribute.
 */
using System.ComponentModel.DataAnnotations;

namespace ZALNOTOR.UI.Components.Components.Users.Dialogs;

public class OptionalPhoneAttribute : ValidationAttribute
{
    private readonly PhoneAttribute _phoneAttribute = new();

    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        // Any value that is not a non-blank string passes here, because the as cast gives null for
        // other types.
        if (value == null || string.IsNullOrWhiteSpace(value as string))
            return ValidationResult.Success;

        var phone = value as string;
        if (phone != null)
        {
            if (_phoneAttribute.IsValid(phone)) return ValidationResult.Success;

            // Naming the member ties the message to that field in the form.
            return new ValidationResult("The phone number is not valid.", [validationContext.MemberName]);
        }

        return new ValidationResult("Invalid input type.", [validationContext.MemberName]);
    }
}
