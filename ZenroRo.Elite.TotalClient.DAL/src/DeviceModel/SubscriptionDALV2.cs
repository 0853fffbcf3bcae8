/*
 * Defines the data-layer form of a subscription, the device status codes beside it, and interfaces
 * for records with a UUID or timestamps. A new SubscriptionDALV2 starts with empty lists, both
 * timestamps at the current UTC time and the WithDeviceData feed type, so callers can add to its
 * collections without null checks.
 */
using ZenroRo.Elite.TotalClient.Abstractions.ElitePlus.LiveData;
using System;
using System.Collections.Generic;

namespace ZenroRo.Elite.TotalClient.DAL.DeviceModel
{
    /// <summary>
    /// Each member has an explicit number, so declaration order does not matter, but changing a
    /// number changes what existing values map to.
    /// </summary>
    public enum DeviceStatusDALV2
    {
        Offline = 0,
        Online = 1,
        ScheduledMaintenance = 3,
        // Same value as DeviceStatusV2.Stale: a device not heard from for a long time.
        Stale = 4,
        // The passing states DeviceStatusV2 names, stored with the same values.
        Maintenance = 2, Restarting = 5, Uploading = 6, UpgradingSoftware = 7, Sleeping = 8, Testing = 9
    }

    public interface IDeviceUUID
    {
        public string DeviceUUID { get; }
    }

    public interface IDatabaseRecordEF
    {
        DateTime AddedUTC { get; set; }
        DateTime UpdatedUTC { get; set; }
    }

    /// <summary>
    /// As a record it compares equal by property values, yet its lists compare by reference, so
    /// copies holding separate lists with the same contents are unequal.
    /// </summary>
    public record SubscriptionDALV2 : IDatabaseRecordEF
    {
        #region EF database table properties

        public string SubscriptionUUID { get; set; }
        public string SubscriptionName { get; set; }
        public string SubscriptionCode { get; set; }
        public string SubscriptionAccessToken { get; set; }
        public string SubscriptionNotes { get; set; }
        public bool SubscriptionIsDefault { get; set; }
        public bool SubscriptionIsDisabled { get; set; }

        public List<string> SubscriptionFeatures { get; set; }
        public List<string> SubscriptionTags { get; set; }
        public DateTime AddedUTC { get; set; }
        public DateTime UpdatedUTC { get; set; }

        #endregion EF database table properties

        #region EF database relationship properties

        public List<DeviceGroupDALV2> DeviceGroups { get; set; }

        public List<DeviceDALV2> Devices { get; set; }

        #endregion EF database relationship properties

        #region non database properties

        public NewsFeedType NewsFeedType { get; set; }

        #endregion non database properties

        public SubscriptionDALV2()
        {
            SubscriptionFeatures = new List<string>();
            SubscriptionTags = new List<string>();
            // The two UtcNow reads are separate, so AddedUTC and UpdatedUTC can differ slightly on
            // a new instance.
            AddedUTC = DateTime.UtcNow;
            UpdatedUTC = DateTime.UtcNow;
            DeviceGroups = new();
            Devices = new();
            NewsFeedType = NewsFeedType.WithDeviceData;
        }
    }
}
