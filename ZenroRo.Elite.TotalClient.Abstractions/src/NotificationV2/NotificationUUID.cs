/*
 * Wraps an identifier string; records with equal strings compare equal.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.NotificationV2;

public record NotificationUUID
{
    public NotificationUUID(string UUID)
    {
        this.UUID = UUID;
    }

    public string UUID
    {
        get;
        init;
    }

}
