/*
 * Exceptions for a missing entity; for T named Device and key 42, the generic form's message reads
 * Device:'42' was not found.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

public class EntityNotFoundException : Exception
{
    public EntityNotFoundException()
        : base("Enity was not found.")
    {
    }

    public EntityNotFoundException(string message)
        : base(message)
    {
    }

}


public class EntityNotFoundException<T> : EntityNotFoundException
{
    public EntityNotFoundException(string entitkey)
        : base($"{typeof(T).Name}:'{entitkey}' was not found.")
    {
    }

}
