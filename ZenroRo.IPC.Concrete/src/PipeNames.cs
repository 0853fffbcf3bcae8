/*
 * Exposes one fixed pipe name as a read-only static property.
 */
namespace ZenroRo.IPC.Concrete;
public class PipeNames
{
    public static string ShutdownPipeName { get; } = "ECMShutdown";
}
