/*
 * Builds the editor's view of a stored design collection. It loads the design through a read-only
 * file provider and maps the background and each control to DTOs. Each control gets either preview
 * media, identified by a media hash, or a preview-text URL. It also relays change events from the
 * design collection service to its own SomethingChanged subscribers, and Dispose removes that
 * relay. Public methods open one provider per call and do all their reading before the provider is
 * disposed.
 */
using ZenroRo.Core.Tools.AsyncEvent;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Drawing.Abstractions;
using ZenroRo.Elite.Concrete;
using ZenroRo.Elite.Concrete.PersistenceServicesV2;
using ZenroRo.Elite.Jobs.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions;
using ZenroRo.Elite.TotalClient.Abstractions.CommonV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.Elite.TotalClient.Abstractions.PersistenceServicesV2;
using ZenroRo.Elite.TotalClient.CommonV2;
using ZenroRo.Elite.TotalClient.DAL.DeviceModel;
using ZenroRo.Elite.TotalClient.DeviceV2;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using ZenroRo.ElitePI.DesignerV2.Controls;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2.EditorV2
{
    internal partial class DesignCollectionEditorServiceV2 : IDesignCollectionEditorServiceV2, ISimpleRefreshEvent, IDisposable {
        /// <summary>
        /// A semaphore with an initial count of two, so at most two callers can hold it at the same
        /// time.
        /// </summary>
        private readonly SemaphoreSlim semaphoreSlimVideoTranscode = new SemaphoreSlim( 2 );
        /// <summary>
        /// Extension lists grouped by media kind, written without a leading dot.
        /// </summary>
        private readonly string[] image_exts = new[] { "tga", "jpg", "png", "bmp" };
        private readonly string[] video_exts = new[] { "wmv", "avi", "mpg", "mp4" };
        private readonly string[] flash_exts = new[] { "swf" };
        private readonly IServiceProvider serviceProvider;
        private readonly ILogger<DesignCollectionEditorServiceV2> logger;
        private readonly IDbContextFactory<DeviceModelContext> dbFactory;
        private readonly IDesignCollectionEventPublisherServiceV2 designcollectionpublisher;
        private readonly IDesignCollectionAdvancedServiceV2 designCollectionAdvancedServiceV2;
        private readonly ILoggerFactory loggerFactory;
        private readonly IDesignCollectionServiceV2 designCollectionServiceV2;
        private readonly IPersistenceService persistenceService;
        /// <summary>
        /// Created here rather than resolved from the container, so each instance of this service
        /// gets its own pruner.
        /// </summary>
        public readonly IPruner pruneTranscodedCache;
        private readonly IDrawingServiceV2 drawingService;
        public readonly IMemoryCache cache;
        public readonly IDrawingServiceV2 drawingServiceV2;
        public readonly IImageFormatter imageFormatter;
        private readonly IMediaNavigationService mediaNavigationService;
        private readonly IEliteDesignToDrawingConverter eliteDesignToDrawingConverter;
        private readonly KeyedSemaphore _GetMediaAsyncLocks;
        /// <summary>
        /// Static and public, so the count is shared by every instance of this service in the
        /// process.
        /// </summary>
        public static int transcode_counter;

        /// <summary>
        /// Only serviceProvider is null-checked. Every other dependency comes from
        /// GetRequiredService, which throws if the type is not registered, so a missing
        /// registration fails at construction rather than on first use.
        /// </summary>
        public DesignCollectionEditorServiceV2(ILogger<DesignCollectionEditorServiceV2> logger, IServiceProvider serviceProvider) {
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            this.logger = logger;
            this.dbFactory = serviceProvider.GetRequiredService<IDbContextFactory<DeviceModelContext>>();
            this.designcollectionpublisher = serviceProvider.GetRequiredService<IDesignCollectionEventPublisherServiceV2>();
            this.designCollectionAdvancedServiceV2 = serviceProvider.GetRequiredService<IDesignCollectionAdvancedServiceV2>();
            this.loggerFactory = serviceProvider.GetRequiredService<ILoggerFactory>();
            this.designCollectionServiceV2 = serviceProvider.GetRequiredService<IDesignCollectionServiceV2>();
            this.persistenceService = serviceProvider.GetRequiredService<IPersistenceService>();
            this.pruneTranscodedCache = new PruneTranscodedCache(
                logger,
                serviceProvider.GetRequiredService<IPersistenceService>(),
                serviceProvider.GetRequiredService<IOptions<PersistenceServiceOptions>>()
                );
            this.drawingService = serviceProvider.GetRequiredService<IDrawingServiceV2>();
            this.drawingServiceV2 = serviceProvider.GetRequiredService<IDrawingServiceV2>();
            this.cache = serviceProvider.GetRequiredService<IMemoryCache>();
            this.imageFormatter = serviceProvider.GetRequiredService<IImageFormatter>();
            this.mediaNavigationService = serviceProvider.GetRequiredService<IMediaNavigationService>();
            this.eliteDesignToDrawingConverter = serviceProvider.GetRequiredService<IEliteDesignToDrawingConverter>();
            // Each instance owns its own keyed semaphore, so locks taken through it only
            // coordinate callers of this instance.
            this._GetMediaAsyncLocks = new KeyedSemaphore(loggerFactory.CreateLogger<KeyedSemaphore>());
            // This subscription lets the design collection service keep this object alive until
            // Dispose removes the handler again.
            designCollectionServiceV2.SomethingChanged += DesignCollectionServiceV2_SomethingChanged;
        }

        public event AsyncEventHandler? SomethingChanged;

        /// <summary>
        /// Forwards the original sender and event args unchanged, so listeners here see the same
        /// event as listeners on the design collection service.
        /// </summary>
        private async Task DesignCollectionServiceV2_SomethingChanged(object sender, EventArgs eventArgs) {
            await (SomethingChanged).InvokeAsync(sender, eventArgs);
        }

        #region IDisposable support

        /// <summary>
        /// Guards against running the cleanup twice when Dispose is called more than once.
        /// </summary>
        private bool disposedValue;

        protected virtual void Dispose(bool disposing) {
            if ( !disposedValue ) {
                // The handler is removed only on an explicit Dispose call, not when called with
                // disposing false.
                if ( disposing ) {
                    designCollectionServiceV2.SomethingChanged -= DesignCollectionServiceV2_SomethingChanged;
                }

                disposedValue = true;
            }
        }

        public void Dispose() {
            Dispose(true);
            // Tells the runtime that no finalizer needs to run for this instance.
            GC.SuppressFinalize(this);
        }

        #endregion


        /// <summary>
        /// Fetches the collection record first and requires its hash, throwing
        /// ArgumentNullException when it is null. The hash becomes part of the design key and of
        /// every media id built below.
        /// </summary>
        public async Task<DesignDTOV2> GetDesignAsync(string designCollectionUUID, CancellationToken cancellationToken) {
            var dto = await this.designCollectionServiceV2.GetDesignCollectionAsync(designCollectionUUID, cancellationToken);
            ArgumentNullException.ThrowIfNull(dto.DesignCollectionHash, nameof(dto.DesignCollectionHash));
            Design design;
            // The DTO is built inside the using block because CreateDesignDTOV2FromAsync reads
            // media through this provider. The provider is disposed only after the result exists.
            using ( IFileReadProvider? ro_provider = await this.designCollectionAdvancedServiceV2.GetFileReadProviderAsync(designCollectionUUID, cancellationToken) ) {
                design = await DesignHelpers.LoadAsync(this.loggerFactory, ro_provider, cancellationToken);
                var result = await CreateDesignDTOV2FromAsync(designCollectionUUID, dto.DesignCollectionHash, design, ro_provider, cancellationToken);

                return result;
            }

        }

        /// <summary>
        /// Follows the same record-check-and-load sequence as GetDesignAsync, but only returns the
        /// font family names referenced by the loaded design.
        /// </summary>
        public async Task<string[]> GetReferencedFontFamiliesFromDesignAsync(string designCollectionUUID, CancellationToken cancellationToken) {
            var dto = await this.designCollectionServiceV2.GetDesignCollectionAsync(designCollectionUUID, cancellationToken);
            ArgumentNullException.ThrowIfNull(dto.DesignCollectionHash, nameof(dto.DesignCollectionHash));
            Design design;
            using ( IFileReadProvider? ro_provider = await this.designCollectionAdvancedServiceV2.GetFileReadProviderAsync(designCollectionUUID, cancellationToken) ) {
                design = await DesignHelpers.LoadAsync(this.loggerFactory, ro_provider, cancellationToken);
                return FontHelper.GetFontFamilies(design);
            }

        }

        /// <summary>
        /// Adds one stream per font file found through the provider to the manager the caller
        /// passed in, and returns that same instance.
        /// </summary>
        public async Task<IFontManager> LoadFontManagerFromDesignAsync(string designCollectionUUID, IFontManager fontManager, CancellationToken cancellationToken) {
            var dto = await this.designCollectionServiceV2.GetDesignCollectionAsync(designCollectionUUID, cancellationToken);
            ArgumentNullException.ThrowIfNull(dto.DesignCollectionHash, nameof(dto.DesignCollectionHash));
            Design design;
            using ( IFileReadProvider? ro_provider = await this.designCollectionAdvancedServiceV2.GetFileReadProviderAsync(designCollectionUUID, cancellationToken) ) {
                design = await DesignHelpers.LoadAsync(this.loggerFactory, ro_provider, cancellationToken);
                var fonts = await FontHelper.GetFontFilesProviderAsync(ro_provider, cancellationToken);
                foreach ( var fontpath in fonts ) {
                    // The stream is handed to the font manager and is not disposed here.
                    var stream = await ro_provider.GetReadOnlyStreamAsync(fontpath, cancellationToken);
                    fontManager.Add(stream);
                }

                return fontManager;
            }

        }


        /// <summary>
        /// Controls are converted one at a time, in design order, and each control's position
        /// becomes its ordinal. For example, the third control gets ControlKey ordinal 2.
        /// </summary>
        private async Task<DesignDTOV2> CreateDesignDTOV2FromAsync(string designCollectionUUID, string designCollectionHash, Design design, IFileReadProvider ro_provider, CancellationToken cancellationToken) {
            DesignKeyDTO designKey = new DesignKeyDTO(designCollectionUUID, designCollectionHash);
            // Starts empty so the design still loads when the floor names cannot be read.
            FloorDTO[] floors = Array.Empty<FloorDTO>();
            try {
                floors = design.GetFloorNames(Car.DefaultCar).Select(x => x.AsDTO()).ToArray();
            }
            catch ( InvalidOperationException ex ) {
                this.logger.LogWarning(ex, "Failed to get floors for " + designCollectionUUID);
            }

            // Computed before the controls so the background's media id can be built from its
            // hash.
            var bgmediaHash = await this.GetMediaHashCachedAsync(ro_provider, design.Background.Placeholder, designKey, cancellationToken);
            List<ControlDTOV2> controls = new List<ControlDTOV2>();
            foreach ( var (control, index) in design.Controls.Select((x, i) => (x, i)) ) {
                var c = await CreateControlDTOV2Async(designCollectionUUID, designCollectionHash, control, index, ro_provider, floors, cancellationToken);
                controls.Add(c);
            }

            return new DesignDTOV2 {
                DesignKey = designKey,
                Background = CreateMediaDTOV2(designCollectionUUID, RectDTO.CreateFrom(design.Size.AsDTO()), bgmediaHash, DisplayElementTypes.Background, design.Background),
                Controls = controls.ToArray(),
                Floors = floors,
                Resolution = CreateResolutionDTOV2(design.Size),
                Name = Path.GetFileNameWithoutExtension(design.FileName)
            };
        }

        private static ResolutionDTOV2 CreateResolutionDTOV2(ElitePI.DesignerV2.Size size) {
            // Throws ArgumentNullException for a null size before any dimension is read.
            _ = size ?? throw new ArgumentNullException(nameof(size));
            var width = size.Width;
            var height = size.Height;
            return ResolutionFactory.Create(width, height);
        }


        /// <summary>
        /// Fallback preview with the all-zero GUID string as collection id,
        /// DisplayElementTypes.None as type and an empty placeholder. Controls keep it unless a
        /// subtype branch below replaces it.
        /// </summary>
        private static MediaDTOV2 GetNothingToShow(RectDTO rect) {
            return CreateMediaDTOV2(Guid.Empty.ToString(), rect, string.Empty, DisplayElementTypes.None, new Media { Placeholder = "" });
        }


        /// <summary>
        /// Builds a common base DTO first, then replaces it with a richer DTO for floor, arrow and
        /// time/date controls. Message controls keep the base DTO and only change the preview. Any
        /// other control type is returned as the base DTO unchanged. The preview rectangle comes
        /// from control.Bounds, while Location comes from control.Location.Bounds.
        /// </summary>
        private async Task<ControlDTOV2> CreateControlDTOV2Async(string designCollectionUUID, string designCollectionHash, Control control, int ordinal, IFileReadProvider ro_provider, FloorDTO[] floors,
            CancellationToken cancellationToken) {
            var designKey = new DesignKeyDTO(designCollectionUUID, designCollectionHash);
            var previewmedia = GetNothingToShow(control.Bounds.AsDTO());
            ControlDTOV2 returnDTO = new ControlDTOV2() {
                DesignKey = designKey,
                ControlKey = new ControlKeyDTO(ordinal),
                ControlType = CreateControlTypeDTOV2(control.Type),
                IsVisible = control.Visible,
                Location = control.Location.Bounds.AsDTO(),
                Name = control.Name,
                PreviewMedia = previewmedia,
                DisplayElement = control.DisplayElement.AsDTO()
            };
            if ( control is MessageControl mc ) {
                // Only the first scheduled message is previewed. With none, or with the first one
                // Empty or without media (text), the control keeps the nothing-to-show preview.
                var sm = mc.ScheduledMessages.FirstOrDefault();// EExpressV2 doesn't handle multiple yet.
                if ( sm != null && sm.DisplayElementType != DisplayElementTypes.Empty && sm.Media != null ) {
                    string hash;
                    try {
                        hash = await this.GetMediaHashCachedAsync(ro_provider, sm.Media.Placeholder, designKey, cancellationToken);
                    }
                    catch ( Exception ex ) {
                        this.logger.LogError(ex, "Failed to get media hash for " + sm.Media.Placeholder);
                        hash = string.Empty;
                    }

                    previewmedia = CreateMediaDTOV2(designCollectionUUID, control.Bounds.AsDTO(), hash, sm.DisplayElementType, sm.Media);
                    returnDTO = returnDTO with {
                        PreviewMedia = previewmedia,
                    };
                }
            }
            else if ( control is FloorControl fc ) {
                // Uses the control's first text entry, or "1" when the text list is empty, as the
                // sample floor shown in the preview.
                var displaytext = control.DisplayElement.Text.FirstOrDefault("1");
                var temp = new FloorControlDTOV2() {
                    DesignKey = designKey,
                    ControlKey = new ControlKeyDTO(ordinal),
                    ControlType = CreateControlTypeDTOV2(control.Type),
                    IsVisible = control.Visible,
                    Location = control.Location.Bounds.AsDTO(),
                    Name = control.Name,
                    PreviewMedia = previewmedia,
                    Floors = floors,
                    DisplayElement = control.DisplayElement.AsDTO(),
                    PreviewTextURL = "PLACEHOLDER"
                };
                // Font, effects and location are read from the base DTO. They were built from the
                // same control, so they match the values on temp.
                var url = MapExtensions.GetTextURLForMessageDTO(
                    designKey,
                    returnDTO.DisplayElement.Font,
                    returnDTO.DisplayElement.Effects,
                    returnDTO.Location,
                    offsetX: 0,
                    offsetY: 0,
                    new ValueList<string>() { displaytext },
                    this.mediaNavigationService,
                    eliteDesignToDrawingConverter
                );

                // Replaces the base DTO with the floor DTO, which also carries the floor list
                // passed down from CreateDesignDTOV2FromAsync.
                returnDTO = temp with {
                    PreviewTextURL = url
                };
            }
            else if ( control is ArrowControl ac ) {
                // The preview is the arrow image with the longest placeholder path.
                // OrderByDescending is stable, so ties keep the order Up, Down, Both. For example,
                // with Up empty, Down "arrows\down.png" and Both empty, Down is chosen. With all
                // three empty, Up is chosen.
                var choices = new[] { ac.Up, ac.Down, ac.Both };
                var preview = choices.OrderByDescending(x => x.Placeholder.Length).First();
                var mediatype = ElitePathToMediaTypeV2(preview.Placeholder);
                var mediahash = await GetMediaHashCachedAsync(ro_provider, preview.Placeholder, designKey, cancellationToken);
                // Uses the path-based overload because a raw placeholder string is available here
                // instead of a display-element Media object. The media type is derived from the
                // path.
                previewmedia = CreateMediaDTOV2_202409(designCollectionUUID, control.Bounds.AsDTO(), mediahash, mediatype, preview.Placeholder);
                // The arrow DTO repeats the base fields but does not carry floors or a
                // preview-text URL.
                returnDTO = new ArrowControlDTOV2() {
                    DesignKey = designKey,
                    ControlKey = new ControlKeyDTO(ordinal),
                    ControlType = CreateControlTypeDTOV2(control.Type),
                    IsVisible = control.Visible,
                    Location = control.Location.Bounds.AsDTO(),
                    Name = control.Name,
                    PreviewMedia = previewmedia,
                    DisplayElement = control.DisplayElement.AsDTO()
                };
            }
            else if ( control is TimeDateDisplayControl td ) {
                // Both line formats are translated into .NET format strings, and the translated
                // strings are also stored on the DTO.
                var lineOne = this.eliteTimeFormatToDotNet(td.FirstLineFormat);
                var lineTwo = this.eliteTimeFormatToDotNet(td.SecondLineFormat);
                // The preview shows the local time at the moment the DTO is built; it is not
                // refreshed afterwards.
                var firstLine = DateTime.Now.ToString(lineOne);
                // When the translated second format is blank, the second line is an empty string
                // instead of a formatted date.
                var secondLine = string.IsNullOrWhiteSpace(lineTwo) ? string.Empty : DateTime.Now.ToString(lineTwo);
                var temp = new TimeAndDateDTOV2() {
                    DesignKey = designKey,
                    ControlKey = new ControlKeyDTO(ordinal),
                    ControlType = CreateControlTypeDTOV2(control.Type),
                    IsVisible = td.Visible,
                    Location = control.Location.Bounds.AsDTO(),
                    Name = td.Name,
                    PreviewMedia = previewmedia,
                    DisplayElement = control.DisplayElement.AsDTO(),
                    FirstLineFormat = lineOne,
                    SecondLineFormat = lineTwo,
                    PreviewTextURL = "PLACEHOLDER"
                };
                // Both rendered lines are passed as separate text entries, so the preview URL
                // covers the two-line layout.
                var url = MapExtensions.GetTextURLForMessageDTO(
                    designKey,
                    returnDTO.DisplayElement.Font,
                    returnDTO.DisplayElement.Effects,
                    returnDTO.Location,
                    offsetX: 0,
                    offsetY: 0,
                    new ValueList<string>() { firstLine, secondLine },
                    this.mediaNavigationService,
                    eliteDesignToDrawingConverter
                );

                returnDTO = temp with {
                    PreviewTextURL = url
                };
            }

            return returnDTO;
        }

        /// <summary>
        /// Splits on single spaces, translates each token on its own and rejoins with single
        /// spaces. Empty tokens from repeated spaces are kept, so spacing is preserved. For
        /// example, "dddddd t am/pm" becomes "dd/MMM/yyyy hh:mm tt".
        /// </summary>
        private string eliteTimeFormatToDotNet(string eliteFormat) {
            StringBuilder sb = new StringBuilder();
            var eliteSegments = eliteFormat.Split(" ");
            foreach ( var eliteSegment in eliteSegments ) {
                if ( sb.Length > 0 ) {
                    sb.Append(' ');
                }
                switch ( eliteSegment ) {
                    // Month tokens are uppercased because in .NET a lowercase m means minutes and
                    // an uppercase M means month. For example, "mmm" becomes "MMM".
                    case "m":
                    case "mm":
                    case "mmm":
                    case "mmmm":
                        sb.Append(eliteSegment.ToUpper());
                        break;
                    case "ddddd":
                        sb.Append("dd/MM/yyyy");
                        break;
                    case "dddddd":
                        sb.Append("dd/MMM/yyyy");
                        break;
                    // The combined date-time token maps to day/month/year followed by 12-hour
                    // hours and minutes.
                    case "c":
                        sb.Append("dd/MM/yyyy hh:mm");
                        break;
                    // In this format n stands for minutes, so it maps to the .NET minute specifier
                    // m.
                    case "n":
                        sb.Append("m");
                        break;
                    case "nn":
                        sb.Append("mm");
                        break;
                    case "t":
                        sb.Append("hh:mm");
                        break;
                    case "tt":
                        sb.Append("hh:mm:ss");
                        break;
                    // Both letter cases of the AM/PM marker map to the .NET designator tt. The
                    // single-letter a/p form maps to t.
                    case "am/pm":
                    case "AM/PM":
                        sb.Append("tt");
                        break;
                    case "a/p":
                    case "A/P":
                        sb.Append("t");
                        break;
                    // Tokens not listed pass through unchanged. For example, "yyyy" or "HH" are
                    // already valid .NET specifiers and stay as they are.
                    default:
                        sb.Append(eliteSegment);
                        break;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Any type string not listed, including an empty one, is treated as a message display.
        /// </summary>
        private static ControlTypesV2 CreateControlTypeDTOV2(string types) {
            return types switch {
                "TFloorDisplay" => ControlTypesV2.FloorDisplay,
                "TFMTDisplay" => ControlTypesV2.FullMatrix,
                "TArrowDisplay" => ControlTypesV2.ArrowDisplay,
                "TTimeDateDisplay" => ControlTypesV2.TimeAndDate,
                _ => ControlTypesV2.MessageDisplay,
            };
        }


        /// <summary>
        /// The media id is encoded from the collection id, the placeholder path, the rectangle and
        /// the hash. Passing different values for any of these four arguments produces a separately
        /// encoded id.
        /// </summary>
        private static MediaDTOV2 CreateMediaDTOV2(string DesignCollectionUUID, RectDTO rect, string mediahash, DisplayElementTypes DisplayElementType, Media media) {
            return new MediaDTOV2() {
                MediaUUID = Encoders.EncodeMediaUUID(DesignCollectionUUID, media.Placeholder, rect, mediahash),
                MediaPath = media.Placeholder,
                MediaType = DisplayElementType,
                MediaClientRect = rect
            };
        }

        /// <summary>
        /// Same encoding as CreateMediaDTOV2, but it takes a raw path and an explicit media type
        /// instead of a Media object.
        /// </summary>
        private static MediaDTOV2 CreateMediaDTOV2_202409(string DesignCollectionUUID, RectDTO rect, string mediahash, DisplayElementTypes mediaTypeV2, string elitepath) {
            return new MediaDTOV2() {
                MediaUUID = Encoders.EncodeMediaUUID(DesignCollectionUUID, elitepath, rect, mediahash),
                MediaPath = elitepath,
                MediaType = mediaTypeV2,
                MediaClientRect = rect
            };
        }
    }
}
