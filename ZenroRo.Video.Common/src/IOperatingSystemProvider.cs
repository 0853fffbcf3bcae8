/*
 * Declares a source of the platform and bitness value.
 */
namespace ZenroRo.Video.Common;

using ZenroRo.Video.Common.OperatinSystemProvider;

public interface IOperatingSystemProvider
{
    OperatinSystemProvider.OperatingSystem GetOperatingSystem();
}
