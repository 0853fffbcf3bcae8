/*
 * Wraps a parsed INI section for a display design and reads its settings from that section on
 * demand. Parse attaches the section to a Design created with a logger. MultiCar, Size,
 * GetFloorNames, SectionName and the line and path getters all read that section, so Parse must
 * run first. When lines are written back, the BackgroundFileName entry is replaced by the
 * placeholder of the Background media.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using ZenroRo.ElitePI.DesignerV2.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenroRo.ElitePI.DesignerV2
{
    public class Design : IInifileSectionProvider, IInifileLineProvider, IHasControls
    {
        #region MASKS
        /// <summary>
        /// Day-of-week bit flags, one bit per day starting from Sunday, plus a separate bit for all
        /// days.
        /// </summary>
        public const uint SUN_MASK = 0x00000001;
        public const uint MON_MASK = 0x00000002;
        public const uint TUE_MASK = 0x00000004;
        public const uint WED_MASK = 0x00000008;
        public const uint THU_MASK = 0x00000010;
        public const uint FRI_MASK = 0x00000020;
        public const uint SAT_MASK = 0x00000040;
        public const uint ALL_MASK = 0x00000080;
        #endregion
        public const int MAXTIMEPERIODS = 604;
        public const int MAXDATAITEMS = 252;
        public const int MAXTIMEITEMS = 151;
        public const int MAXFLOORS = 250;
        public const int MAXMESSAGES = 63;
        /// <summary>
        /// Integer division: 252 / 15 gives 16.
        /// </summary>
        public const int MAXLAYERS = (int)MAXDATAITEMS / 15;

        private readonly Microsoft.Extensions.Logging.ILogger<Design> logger;
        private const string MULTICAR_KEY = nameof(MultiCar);
        private const string BACKGROUNDFILENAME_KEY = "BackgroundFileName";
        private const string WIDTH_KEY = "DesignWidth";
        private const string HEIGHT_KEY = "DesignHeight";

        /// <summary>
        /// A car with Ordinal 0 gives the key "FloorNames0".
        /// </summary>
        private readonly Func<Car, string> FLOORNAME_KEY = car => $"FloorNames{car.Ordinal}";

        public Design(Microsoft.Extensions.Logging.ILogger<Design> logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// A missing key means single-car.
        /// </summary>
        public bool MultiCar { get { return IniSection.GetValueAsBooleanSingleOrDefault(MULTICAR_KEY, false); }}

        public List<Floor> GetFloorNames(Car car)
        {
            // The floor names text for this car is parsed by DesignHelpers, which also gets the
            // logger.
            var raw = IniSection.GetValueAsTextSingle(FLOORNAME_KEY(car));
            return DesignHelpers.ParseFloorFormatedString(logger, raw);
        }



        public Media Background { get; set; }

        public List<Control> Controls { get; set; }

        public DemoProperties Demo { get; set; }

        [Obsolete("Not Needed Yet")]
        public LiveDataKind LiveData { get; set; }

        /// <summary>
        /// Pixel dimensions of the entire display as defined by the design file.
        /// </summary>
        public Size Size {  get { return new Size() { Width = IniSection.GetValueAsInt32SingleOrDefault(WIDTH_KEY, 640), Height = IniSection.GetValueAsInt32SingleOrDefault(HEIGHT_KEY, 480) }; } }

        /// <summary>
        /// Used temporarily to write the file to disk without actually opening and re-parsing the reference files
        /// </summary>
        private IniSection IniSection { get; set; }

        [Obsolete("Becarefull Disposable !! Consider removing in future",false)]
        public IFileReadProvider FileReadProvider { get; init; }
        public string FileName { get; set; }

        public string SectionName => IniSection.SectionName;

        public IReadOnlyList<string> GetSectionLineItems(Func<string, bool>[] omitfuncs)
        {
            // Any line whose text begins with BackgroundFileName is rewritten, including longer
            // keys that share that prefix. Background must be set whenever such a line exists.
            return IniSection.GetSectionLineItems(omitfuncs).Select(x => x.StartsWith(BACKGROUNDFILENAME_KEY) ? $"{BACKGROUNDFILENAME_KEY}={Background.Placeholder}" : x).ToList();
        }
        /// <summary>
        /// Stores only the section reference, so values are read from the section on each property
        /// access.
        /// </summary>
        internal static Design Parse(IniSection section, Design design)
        {
            design.IniSection = section;
            return design;
        }

        public IReadOnlyList<string> GetSectionReferencedFilePaths()
        {
            return IniSection.GetSectionReferencedFilePaths();
        }
    }
}
