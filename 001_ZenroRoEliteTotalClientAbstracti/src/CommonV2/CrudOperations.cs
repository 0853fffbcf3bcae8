namespace ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

[Flags]
public enum CrudOperations
{
    Create,
    Update,
    Delete,
    Insert = Create
}
