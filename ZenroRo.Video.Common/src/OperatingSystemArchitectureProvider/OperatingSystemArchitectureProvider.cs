/*
 * Turns the current process's architecture into the internal enum. Unlike the operating system
 * provider, this reads ProcessArchitecture, so a 32-bit process on a 64-bit OS yields X86.
 * Architectures not listed throw NotImplementedException.
 */
namespace ZenroRo.Video.Common.OperatingSystemArchitectureProvider;

using System;
using System.Runtime.InteropServices;

internal class OperatingSystemArchitectureProvider : IOperatingSystemArchitectureProvider
{
    public OperatingSystemArchitecture GetArchitecture()
    {
        var result = RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.Arm => OperatingSystemArchitecture.Arm,
            Architecture.Arm64 => OperatingSystemArchitecture.Arm64,
            Architecture.X64 => OperatingSystemArchitecture.X64,
            Architecture.X86 => OperatingSystemArchitecture.X86,
            _ => throw new NotImplementedException()
        };

        return result;
    }
}
