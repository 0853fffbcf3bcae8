/*
 * Holds identity-related UI switches; Identity is initialized to a new instance, so a new settings
 * object never starts with it null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;


namespace ZALNOTOR.UI.Components;

public record ECMUISettings
{
    public record IdentitySettings
    {
        public bool EnableSelfRegistration { get; set; }
        public bool EnablePasswordReset { get; set; }
    }

    public IdentitySettings Identity { get; set; } = new();
}
