/*
 * Finds the default device group, which is the row whose UUID equals Guid.Empty.ToString(), and
 * makes sure it is flagged as the default. A missing group is only added to the context, so the
 * caller must save it; an existing group that lacks the flag is updated and saved here. Either
 * change raises a group-changed event. A group that is already correct comes back with no write
 * and no event.
 */
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.GroupsV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ZenroRo.Elite.TotalClient.CommonV2
{
    internal static class EntityModelHelpers
    {
        internal static async Task<DeviceGroupDALV2> GetOrCreateDefaultGroup(DeviceModelContext db, ILogger logger, IDeviceGroupEventPublisherServiceV2 deviceGroupEventPublisherV2, CancellationToken cancellationToken)
        {
            var defaultgroup = await db.DeviceGroups.FirstOrDefaultAsync(x => x.DeviceGroupUUID == Guid.Empty.ToString(), cancellationToken);
            if (defaultgroup is null)
            {
                logger.LogInformation("Creating Default Device Group, because none was found");
                defaultgroup = new DeviceGroupDALV2 { DeviceGroupUUID = Guid.Empty.ToString(), DeviceGroupName = "No Group", DeviceGroupCode = "None", AddedUTC = DateTime.UtcNow, UpdatedUTC = DateTime.UtcNow, DeviceGroupNotes = "Default Group", DeviceGroupColor = "#D3D3D3", DeviceGroupIsDefault = true };
                db.DeviceGroups.Add(defaultgroup);
                // The Create event is raised while the new row exists only in the tracked context
                // and has not yet been saved.
                deviceGroupEventPublisherV2.OnDeviceGroupChanged(defaultgroup.DeviceGroupUUID, CrudOperations.Create);
            }
            else if (!defaultgroup.DeviceGroupIsDefault)
            {
                logger.LogInformation($"Setting default group as true for {defaultgroup.DeviceGroupUUID}");
                defaultgroup.DeviceGroupIsDefault = true;
                // The save happens before the Update event, so listeners can read the new flag
                // from the database.
                await db.SaveChangesAsync(cancellationToken);
                deviceGroupEventPublisherV2.OnDeviceGroupChanged(defaultgroup.DeviceGroupUUID, CrudOperations.Update);
            }
            return defaultgroup;
        }
    }
}
