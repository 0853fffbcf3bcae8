/*
 * Holds demo-mode timings, the scan slot range and the floor and message lists read from an INI
 * section. Parse builds an instance, using the public defaults for any missing key, and ToIni
 * writes the same values back as INI lines in a fixed order. The setters are private, so Parse is
 * the only way here to fill values. The parameterless constructor leaves times at zero and strings
 * null.
 */
using ZenroRo.ElitePI.DesignerV2.Serializers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenroRo.ElitePI.DesignerV2
{
    public class DemoProperties
    {
        

        public TimeSpan FloorAccelerationTime { get; private set; }

        public TimeSpan FloorRunTime { get; private set; }

        public string Floors { get; private set; }

        public TimeSpan FloorStopTime { get; private set; }

        public int MaxScan { get; private set; }

        public string Messages { get; private set; }

        public TimeSpan MessageShowTime { get; private set; }

        public int MinFloorRun { get; private set; }

        public int MinScan { get; private set; }

        public TimeSpan TimeBetweenMessages { get; private set; }
        /// <summary>
        /// 250000 ms is 250 seconds between priority messages.
        /// </summary>
        public static readonly TimeSpan PriorityOffTimeDefault = TimeSpan.FromMilliseconds(250000);
        public static readonly TimeSpan PriorityOnTimeDefault = TimeSpan.FromMilliseconds(5000);
        public static readonly TimeSpan FloorAcDcTimeDefault = TimeSpan.FromMilliseconds(1000);
        public static readonly TimeSpan FloorRunTimeDefault = TimeSpan.FromMilliseconds(800);
        public static readonly TimeSpan FloorStopTimeDefault = TimeSpan.FromMilliseconds(500);
        public static readonly string ValidFloorsDefault = string.Empty;
        public static readonly string ValidMessagesDefault = string.Empty;
        public const int MaxScanSlotDefault = 119;
        public const int MinScanSlotDefault = 0;
        public const int MinFloorRunDefault = 5;

        public DemoProperties()
        {
            
        }

        public List<string> ToIni()
        {
            // Times are written as whole milliseconds, truncated by the int cast. FloorAcDcTime is
            // the exception: it is written in whole seconds to match Parse's FromSeconds, so 1500
            // ms would be written as 1.
            return new[] {
          IniLine.NewNumber("MinScanSlot", MinScan),
          IniLine.NewNumber("MaxScanSlot", MaxScan),
          IniLine.NewNumber("MinFloorRun", MinFloorRun),
          IniLine.NewNumber("FloorRunTime", (int)FloorRunTime.TotalMilliseconds),
          IniLine.NewNumber("FloorStopTime", (int)FloorStopTime.TotalMilliseconds),
          IniLine.NewNumber("FloorAcDcTime", (int)FloorAccelerationTime.TotalSeconds),
          IniLine.NewNumber("PriorityOnTime", (int)MessageShowTime.TotalMilliseconds),
          IniLine.NewNumber("PriorityOffTime", (int)TimeBetweenMessages.TotalMilliseconds),
          IniLine.NewData("ValidFloors", Floors),
          IniLine.NewData("ValidMessages", Messages)
        }.ToList();
        }

        /// <summary>
        /// Property names differ from INI keys: MessageShowTime maps to PriorityOnTime,
        /// TimeBetweenMessages to PriorityOffTime, and MinScan and MaxScan to MinScanSlot and
        /// MaxScanSlot. The FloorAcDcTime default goes through TotalSeconds, so
        /// FloorAcDcTimeDefault of 1000 ms becomes 1 and reads back as one second.
        /// </summary>
        public static DemoProperties Parse(IniSection section)
        {
            return new DemoProperties()
            {
                FloorAccelerationTime = TimeSpan.FromSeconds(section.GetValueAsInt32SingleOrDefault("FloorAcDcTime", (int)FloorAcDcTimeDefault.TotalSeconds)),
                FloorRunTime = section.GetValueAsTimeSpanSingleOrDefault("FloorRunTime", FloorRunTimeDefault),
                Floors = section.GetValueAsRawStringSingleOrDefault("ValidFloors", ValidFloorsDefault),
                FloorStopTime = section.GetValueAsTimeSpanSingleOrDefault("FloorStopTime", FloorStopTimeDefault),
                MaxScan = section.GetValueAsInt32SingleOrDefault("MaxScanSlot", MaxScanSlotDefault),
                Messages = section.GetValueAsRawStringSingleOrDefault("ValidMessages", ValidMessagesDefault),
                MessageShowTime = section.GetValueAsTimeSpanSingleOrDefault("PriorityOnTime", PriorityOnTimeDefault),
                MinFloorRun = section.GetValueAsInt32SingleOrDefault("MinFloorRun", MinFloorRunDefault),
                MinScan = section.GetValueAsInt32SingleOrDefault("MinScanSlot", MinScanSlotDefault),
                TimeBetweenMessages = section.GetValueAsTimeSpanSingleOrDefault("PriorityOffTime", PriorityOffTimeDefault)
            };
        }
    }

}
