/*
 * Write-only media, where parameters are set as an array but read back as a ValueList.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;

public interface IMediaUpdate
{
    string[] Parameters { set; }
    string Placeholder { set; }
}
