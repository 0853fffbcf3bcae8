/*
 * Maps the running platform and OS architecture to one OperatingSystem value. It uses the OS
 * architecture, not the process's, so a 32-bit process on 64-bit Windows still yields Windows64.
 * Any combination not matched below ends in an exception rather than a default.
 */
namespace ZenroRo.Video.Common.OperatinSystemProvider;

using System.Runtime.InteropServices;
using System;

public class OperatingSystemProvider : IOperatingSystemProvider
{
    public OperatingSystem GetOperatingSystem()
    {
        // Windows
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // On Windows, 32-bit Arm falls in with x86 as Windows32 and Arm64 with x64 as
            // Windows64. Any other architecture leaves this branch and reaches the throw.
            if (RuntimeInformation.OSArchitecture == Architecture.X86)
            {
                return OperatingSystem.Windows32;
            }
            else if (RuntimeInformation.OSArchitecture == Architecture.X64)
            {
                return OperatingSystem.Windows64;
            }
            else if (RuntimeInformation.OSArchitecture == Architecture.Arm)
            {
                return OperatingSystem.Windows32;
            }
            else if (RuntimeInformation.OSArchitecture == Architecture.Arm64)
            {
                return OperatingSystem.Windows64;
            }
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            // macOS is reported as Osx64 whatever its architecture.
            return OperatingSystem.Osx64;
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.Arm:
                    return OperatingSystem.LinuxArmhf;
                case Architecture.Arm64:
                    return OperatingSystem.LinuxArm64;
                case Architecture.X64:
                    return OperatingSystem.Linux64;
                case Architecture.X86:
                    return OperatingSystem.Linux32;
            }
        }

        // Reached for an unrecognised platform, or for Windows or Linux on an architecture not
        // listed above.
        throw new InvalidOperationException("Missing system type and architecture.");
    }
}
