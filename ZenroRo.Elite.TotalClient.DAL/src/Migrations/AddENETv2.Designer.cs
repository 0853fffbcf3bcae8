#nullable disable

using System;
using System.Collections.Generic;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ZenroRo.Elite.TotalClient.DAL.Migrations
{
    [DbContext(typeof(DeviceModelContext))]
    [Migration("20240903154416_AddENETv2")]
    partial class AddENETv2
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "8.0.7");

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", b =>
                {
                    b.Property<string>("DesignCollectionUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("DesignCollectionBasedOnCollectionUUID")
                        .HasColumnType("TEXT");

                    b.Property<string>("DesignCollectionCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DesignCollectionHash")
                        .HasColumnType("TEXT");

                    b.Property<string>("DesignCollectionName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DesignCollectionNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<bool>("DesignCollectionReadonly")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.ComplexProperty<Dictionary<string, object>>("DesignCollectionResolution", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2.DesignCollectionResolution#ResolutionValueTuple", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<int>("Height")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Width")
                                .HasColumnType("INTEGER");
                        });

                    b.HasKey("DesignCollectionUUID");

                    b.ToTable("DesignCollections", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignDevicePublicationLogDALV2", b =>
                {
                    b.Property<string>("DesignDevicePublicationLogUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("DesignCollectionUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ReplacedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ReplacedWithDesignCollectionUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("DesignDevicePublicationLogUUID");

                    b.HasIndex("DesignCollectionUUID");

                    b.HasIndex("DeviceUUID");

                    b.HasIndex("ReplacedWithDesignCollectionUUID");

                    b.ToTable("DesignDevicePublicationLogs", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", b =>
                {
                    b.Property<string>("DeviceUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("DesignCollectionUUID")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceGroupUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceTags")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ExecutablePath")
                        .HasColumnType("TEXT");

                    b.Property<string>("ParamConfigFilename")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProgramVersion")
                        .HasColumnType("TEXT");

                    b.Property<string>("SubscriptionUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.ComplexProperty<Dictionary<string, object>>("EnetDevice", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2.EnetDevice#DisplayDeviceNetworkInfoDALV2", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<string>("IPAddress")
                                .HasColumnType("TEXT");

                            b1.Property<string>("PhysicalAddress")
                                .HasColumnType("TEXT");

                            b1.Property<ushort>("Port")
                                .HasColumnType("INTEGER");
                        });

                    b.ComplexProperty<Dictionary<string, object>>("LocalNet", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2.LocalNet#DisplayDeviceNetworkInfoWithGatewayDALV2", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<string>("GatewayIPAddress")
                                .HasColumnType("TEXT");

                            b1.Property<string>("IPAddress")
                                .HasColumnType("TEXT");

                            b1.Property<string>("PhysicalAddress")
                                .HasColumnType("TEXT");

                            b1.Property<ushort>("Port")
                                .HasColumnType("INTEGER");
                        });

                    b.ComplexProperty<Dictionary<string, object>>("Resolution", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2.Resolution#ResolutionValueTuple", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<int>("Height")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Width")
                                .HasColumnType("INTEGER");
                        });

                    b.HasKey("DeviceUUID");

                    b.HasIndex("DesignCollectionUUID");

                    b.HasIndex("DeviceGroupUUID");

                    b.HasIndex("SubscriptionUUID");

                    b.ToTable("DisplayDevices", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceGroupDALV2", b =>
                {
                    b.Property<string>("DeviceGroupUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceGroupCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceGroupColor")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<bool>("DeviceGroupIsDefault")
                        .HasColumnType("INTEGER");

                    b.Property<string>("DeviceGroupName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceGroupNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SubscriptionUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.HasKey("DeviceGroupUUID");

                    b.HasIndex("SubscriptionUUID");

                    b.ToTable("DeviceGroups", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceLogDALV2", b =>
                {
                    b.Property<string>("LogUUID")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ExceptionMessages")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ExceptionNames")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("LogLevel")
                        .HasColumnType("INTEGER");

                    b.Property<string>("LogMessage")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("LogNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("LogWhenUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("StackTrace")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasKey("LogUUID");

                    b.HasIndex("DeviceUUID");

                    b.ToTable("DeviceLogs", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceScreenShotDALV2", b =>
                {
                    b.Property<string>("DeviceScreenShotUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ContentType")
                        .HasColumnType("TEXT");

                    b.Property<string>("DesignCollectionUUID")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ETag")
                        .HasColumnType("TEXT");

                    b.Property<string>("Hash")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<long>("Length")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.ComplexProperty<Dictionary<string, object>>("Resolution", "ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceScreenShotDALV2.Resolution#ResolutionValueTuple", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<int>("Height")
                                .HasColumnType("INTEGER");

                            b1.Property<int>("Width")
                                .HasColumnType("INTEGER");
                        });

                    b.HasKey("DeviceScreenShotUUID");

                    b.HasIndex("DesignCollectionUUID");

                    b.HasIndex("DeviceUUID");

                    b.ToTable("DeviceScreenShots", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceUptimeLogDALV2", b =>
                {
                    b.Property<string>("DeviceUptimeLogUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("DeviceUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("When")
                        .HasColumnType("TEXT");

                    b.HasKey("DeviceUptimeLogUUID");

                    b.HasIndex("DeviceUUID");

                    b.ToTable("DeviceUptimeLogs", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ENETDALV2", b =>
                {
                    b.Property<string>("ENETUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("ENETCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ENETColor")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ENETIPAddress")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ENETName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ENETNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ENETTags")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.HasKey("ENETUUID");

                    b.HasAlternateKey("ENETIPAddress");

                    b.ToTable("ENETDevices", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.NetworkRangeDALV2", b =>
                {
                    b.Property<string>("NetworkRangeUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<bool>("AutoSenseLocalNetork")
                        .HasColumnType("INTEGER");

                    b.Property<string>("IPAddressEndScan")
                        .HasColumnType("TEXT");

                    b.Property<string>("IPAddressStartScan")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IncludedInAutoScanning")
                        .HasColumnType("INTEGER");

                    b.Property<string>("NetworkRangeCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("NetworkRangeName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("NetworkRangeNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ScanPorts")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.Property<bool>("UseDefaultPorts")
                        .HasColumnType("INTEGER");

                    b.HasKey("NetworkRangeUUID");

                    b.ToTable("NetworkRanges", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobDALV2", b =>
                {
                    b.Property<string>("ScanJobUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedUTC")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("FinishedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("InternalNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasColumnType("TEXT");

                    b.HasKey("ScanJobUUID");

                    b.ToTable("ScanJobs", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobItemDALV2", b =>
                {
                    b.Property<string>("ScanJobItemUUID")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExistingDeviceUUIDs")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("FinishedUTC")
                        .HasColumnType("TEXT");

                    b.Property<string>("IPAddressOrHostName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("MissingDeviceUUIDs")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("NewDeviceUUIDs")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("Ports")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("RetryCount")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SSHPorts")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ScanJobUUID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("StartedUTC")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("Step1FinishedUTC")
                        .HasColumnType("TEXT");

                    b.HasKey("ScanJobItemUUID");

                    b.HasIndex("ScanJobUUID");

                    b.ToTable("ScanJobItems", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.SubscriptionDALV2", b =>
                {
                    b.Property<string>("SubscriptionUUID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("AddedUTC")
                        .HasColumnType("TEXT");

                    b.Property<int>("NewsFeedType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SubscriptionAccessToken")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SubscriptionCode")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SubscriptionFeatures")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<bool>("SubscriptionIsDefault")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("SubscriptionIsDisabled")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SubscriptionName")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SubscriptionNotes")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("SubscriptionTags")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedUTC")
                        .HasColumnType("TEXT");

                    b.HasKey("SubscriptionUUID");

                    b.ToTable("Subscriptions", (string)null);
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignDevicePublicationLogDALV2", b =>
                {
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "DesignCollection")
                        .WithMany("DesignDevicePublicationLogs")
                        .HasForeignKey("DesignCollectionUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "ReplacedWithDesignCollection")
                        .WithMany()
                        .HasForeignKey("ReplacedWithDesignCollectionUUID")
                        .OnDelete(DeleteBehavior.NoAction)
                        .IsRequired();

                    b.Navigation("DesignCollection");

                    b.Navigation("Device");

                    b.Navigation("ReplacedWithDesignCollection");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", b =>
                {
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "DesignCollection")
                        .WithMany("Devices")
                        .HasForeignKey("DesignCollectionUUID");

                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceGroupDALV2", "DeviceGroup")
                        .WithMany()
                        .HasForeignKey("DeviceGroupUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.SubscriptionDALV2", "Subscription")
                        .WithMany("Devices")
                        .HasForeignKey("SubscriptionUUID");

                    b.Navigation("DesignCollection");

                    b.Navigation("DeviceGroup");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceGroupDALV2", b =>
                {
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.SubscriptionDALV2", "Subscription")
                        .WithMany("DeviceGroups")
                        .HasForeignKey("SubscriptionUUID");

                    b.Navigation("Subscription");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceLogDALV2", b =>
                {
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Device");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceScreenShotDALV2", b =>
                {
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", "DesignCollection")
                        .WithMany("DesignCollectionScreenShots")
                        .HasForeignKey("DesignCollectionUUID");

                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("DesignCollection");

                    b.Navigation("Device");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceUptimeLogDALV2", b =>
                {
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DeviceDALV2", "Device")
                        .WithMany()
                        .HasForeignKey("DeviceUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Device");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobItemDALV2", b =>
                {
                    b.HasOne("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobDALV2", null)
                        .WithMany("ScanReportItems")
                        .HasForeignKey("ScanJobUUID")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.DesignCollectionDALV2", b =>
                {
                    b.Navigation("DesignCollectionScreenShots");

                    b.Navigation("DesignDevicePublicationLogs");

                    b.Navigation("Devices");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.ScanJobDALV2", b =>
                {
                    b.Navigation("ScanReportItems");
                });

            modelBuilder.Entity("ZenroRo.Elite.TotalClient.DAL.DeviceModel.SubscriptionDALV2", b =>
                {
                    b.Navigation("DeviceGroups");

                    b.Navigation("Devices");
                });
#pragma warning restore 612, 618
        }
    }
}
