/*
 * Response record carrying the UUID string of a created scan job.
 */
namespace ZenroRo.Elite.TotalClient.Abstractions.ScannerV2
{
    public record CreateScanJobResponseDTO(string ScanJobUUID);
}
