/*
 * Event payload naming a changed scan job and the CRUD operations applied to it.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using System;
using System.Text.Json.Serialization;

namespace ZenroRo.Elite.TotalClient.Abstractions.ScannerV2
{
    public record ScanJobContentChangedEventArgDTO(string ScanJobUUID, CrudOperations Operations)
    {
        /// <summary>
        /// Defaults to the UTC time of creation; an initializer can override it.
        /// </summary>
        public DateTime When { get; init; } = DateTime.UtcNow;
    }
}
