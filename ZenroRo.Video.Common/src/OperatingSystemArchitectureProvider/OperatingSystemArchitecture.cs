/*
 * Internal processor architectures that the architecture provider can report.
 */
namespace ZenroRo.Video.Common.OperatingSystemArchitectureProvider;

internal enum OperatingSystemArchitecture
{
    X86,
    X64,
    Arm,
    Arm64
}
