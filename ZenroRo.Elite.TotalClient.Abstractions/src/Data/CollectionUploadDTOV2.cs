using System.Text.Json.Serialization;

namespace ZenroRo.Elite.TotalClient.Abstractions.Data;

/// <summary>
/// This record is effectively a tuple.
/// </summary>
/// <param name="DeviceUUID">A device uuid.</param>
/// <param name="DesignCollectionUUID">A design collection uuid.</param>
public record CollectionUploadDTOV2(string DeviceUUID, string DesignCollectionUUID);
