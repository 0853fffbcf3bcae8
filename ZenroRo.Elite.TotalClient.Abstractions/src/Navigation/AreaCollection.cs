namespace ZenroRo.Elite.TotalClient.Abstractions.Navigation;

/// <summary>
/// Route areas named by value; each name is the area's segment in <see cref="URIAreas"/>.
/// </summary>
public enum AreaCollection
{
    EPlusSubs,
}
