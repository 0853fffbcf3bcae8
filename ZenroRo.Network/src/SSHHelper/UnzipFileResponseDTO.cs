/*
 * Reports only whether an unzip request succeeded.
 */
namespace ZenroRo.Network.SSHHelper;

public record UnzipFileResponseDTO(bool Success)
{
   
}
