/*
 * Lists supported platform and bitness pairs; lowercased names pick binary folders.
 */
namespace ZenroRo.Video.Common.OperatinSystemProvider;

public enum OperatingSystem
{
    Windows64,
    Windows32,
    Osx64,
    Linux64,
    Linux32,
    LinuxArmhf,
    LinuxArm64,
}
