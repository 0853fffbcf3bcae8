/*
 * Flag values for create, update and delete; Insert equals Create.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.CommonV2;

[Flags]
public enum CrudOperations
{
    Create = 1,
    Update = 2,
    Delete = 4,
    Insert = Create
}
