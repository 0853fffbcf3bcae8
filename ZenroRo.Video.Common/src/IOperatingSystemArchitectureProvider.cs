/*
 * Declares a source of the processor architecture as the internal enum.
 */
namespace ZenroRo.Video.Common;

using ZenroRo.Video.Common.OperatingSystemArchitectureProvider;

internal interface IOperatingSystemArchitectureProvider
{
    OperatingSystemArchitectureProvider.OperatingSystemArchitecture GetArchitecture();
}
