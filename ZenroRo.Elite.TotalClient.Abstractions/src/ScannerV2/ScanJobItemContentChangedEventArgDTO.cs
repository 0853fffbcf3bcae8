/*
 * Event payload naming a changed item inside a scan job, by both UUIDs, with the CRUD operations.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using System;
using System.Text.Json.Serialization;

namespace ZenroRo.Elite.TotalClient.Abstractions.ScannerV2
{
    public record ScanJobItemContentChangedEventArgDTO(string ScanJobUUID, string ScanJobItemUUID, CrudOperations Operations)
    {
        /// <summary>
        /// UTC time of creation unless an initializer sets it.
        /// </summary>
        public DateTime When { get; init; } = DateTime.UtcNow;
    }
}
