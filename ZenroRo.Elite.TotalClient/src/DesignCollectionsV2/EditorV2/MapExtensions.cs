/*
 * Converts designer schedule periods, scheduled messages and floor messages into the V2 DTOs used
 * by the collection editor. Each period's day flags become DayOfWeek arrays, its times are moved
 * onto a fixed date, and far-off dates or near-full-day time spans are cleared to null. Both
 * message mappers require a media hash whenever media is present, build the DTO with a placeholder
 * preview URL, and then copy it with a URL obtained from the media navigation service through
 * GetTextURLForMessageDTO. Media, when present, is mapped by MapMedia, and scheduled messages also
 * get an aggregate schedule built from their mapped periods.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.DesignElements;
using ZenroRo.Elite.TotalClient.Abstractions.DesignCollectionsV2.EditorV2;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.Elite.TotalClient.Abstractions.Navigation;
using ZenroRo.ElitePI.DesignerV2.Controls;
using ZenroRo.Core.Tools.Collections;
using ZenroRo.Core.Tools.Enums;
using ZenroRo.Drawing.Abstractions;

namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2.EditorV2
{
    internal static class MapExtensions
    {
        static readonly int LEGACY_VALID_DAYS = 365*20;
        /// <summary>
        /// An age in days (7300) at or beyond which a period's start date is treated as a legacy
        /// "always valid" value and dropped.
        /// </summary>
        static readonly int OLDEST_VALID_DAY = 365*20;
        /// <summary>
        /// Days ahead of today (5475) beyond which a period's end date is treated as a legacy
        /// "always valid" value and dropped.
        /// </summary>
        static readonly int FURTHEST_VALID_DAY = 365*15;
        /// <summary>
        /// Compared with the minutes between a period's end and start times in MapSchedulePeriod.
        /// </summary>
        static readonly int LEGACY_VALID_MINS = 24 * 60 - 1;  // 23h 59m

        /* there just doesn't appear to be a neat way of doing this, I thought maybe orthogonal flags were
        supposed to be something you could just mask, but no, C# enums don't support that, and so
        now I have this .. prioritize making it work in a consistent (but maybe inelegant) way..
        */
        internal static DayOfWeek[] MapFlags(ScheduleDays days)
        {
            /* 
             * The designer must have some way to set days to "Every Day" and "No Day"; it's
             * probably easier to use commonly-used optimizations in problem space; if a schedule
             * is meant to run every day or no day, assert that's the intent with these labelled
             * special cases
             */
            
            if (days.HasFlag(ScheduleDays.EveryDay)) return [DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday];
            else if (days == ScheduleDays.None) return [];
            else
            {
                // Keeps only the single-day options by dropping None, EveryDay and All. Any other
                // value left here would make MapOne throw.
                var AllDays = ExtensionsEnums.EnumAsOptions<ScheduleDays>().Where(x => x.Value switch { ScheduleDays.None or ScheduleDays.EveryDay or ScheduleDays.All => false, _ => true }).ToList();

                // The result follows the order of the options from EnumAsOptions, not the order
                // the flags were set in; for example, Monday|Friday gives [Monday, Friday].
                var aDayOfWeek = AllDays.Where(x => days.HasFlag(x.Value)).Select(x => MapOne(x.Value)).ToArray();

                return aDayOfWeek;
            }
        }

        // map a single flag to a single DayOfWeek value .. throws if there's no day or 2+ days in day
        internal static DayOfWeek MapOne(ScheduleDays day)
        {
            // None or a value combining several days reaches the discard arm and throws
            // NotImplementedException.
            return day switch
            {
                ScheduleDays.Sunday => DayOfWeek.Sunday,
                ScheduleDays.Monday => DayOfWeek.Monday,
                ScheduleDays.Tuesday => DayOfWeek.Tuesday,
                ScheduleDays.Wednesday => DayOfWeek.Wednesday,
                ScheduleDays.Thursday => DayOfWeek.Thursday,
                ScheduleDays.Friday => DayOfWeek.Friday,
                ScheduleDays.Saturday => DayOfWeek.Saturday,
                _ => throw new NotImplementedException(),
            };
        }

        /// <summary>
        /// Both times are placed on DateTime.MinValue's date, so only hours, minutes and seconds of
        /// each TimeSpan survive and any day part is discarded. The direction flags become two
        /// independent booleans.
        /// </summary>
        internal static SchedulePeriodDTOV2 MapSchedulePeriod(SchedulePeriod period)
        {
            var dow = MapFlags(period.Days);

            var dto = new SchedulePeriodDTOV2
            {
                Duration = period.Duration,
                EndDate = period.EndDate,
                EndTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, period.EndTime.Hours, period.EndTime.Minutes, period.EndTime.Seconds),
                StartDate = period.StartDate,
                StartTime = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, period.StartTime.Hours, period.StartTime.Minutes, period.StartTime.Seconds),
                DaysOfWeek = dow,
                Down = period.ValidDirections.HasFlag(ValidDirections.Down),
                Up = period.ValidDirections.HasFlag(ValidDirections.Up)
            };

            // Some design collections store legacy "always valid" values
            // where a range is expected

            // scan for legacy values .. note there are multiple cases

            if ((dto.EndDate.Value - DateTime.Today).TotalDays > FURTHEST_VALID_DAY) dto = dto with { EndDate = null };
            // Dates are measured against DateTime.Today. The start check uses >= while the end
            // check above uses a strict >, so an end exactly 5475 days ahead is kept.
            if ((DateTime.Today - dto.StartDate.Value).TotalDays >= OLDEST_VALID_DAY) dto = dto with { StartDate = null };

            // Both times share one date, so the difference is the plain time-of-day span. Start
            // 00:00:00 and end 23:59:00 give exactly 1439 minutes and both are cleared, while an
            // end of 23:59:30 gives 1439.5 and both are kept.
            if ((dto.EndTime.Value - dto.StartTime.Value).TotalMinutes == LEGACY_VALID_MINS) dto = dto with { EndTime = null, StartTime = null };

            return dto;
        }

        /// <summary>
        /// The text lines are joined with '\n' into one string. Highlight and shadow offsets are
        /// the converter's direction/depth offsets plus the same base offset as the normal text, so
        /// the effects move with it. The normal layer always uses the default TextEffectStyle.
        /// </summary>
        internal static string GetTextURLForMessageDTO(
            DesignKeyDTO designKey,
            FontDTO font, FontEffectsDTO effects, RectDTO location,
            int offsetX, int offsetY,
            ValueList<string> text,
            IMediaNavigationService mediaNavigationService,
            IEliteDesignToDrawingConverter eliteDesignToDrawingConverter)
        {
            return mediaNavigationService.GetRenderedText(

                designKey.DesignCollectionUUID, font.Face,
                string.Join('\n', text),
                font.Size,
                eliteDesignToDrawingConverter.MapEliteAlignment(effects.Alignment),
                eliteDesignToDrawingConverter.MapEliteFontStyle(font.Style),
                Width: location.Width, Height: location.Height,
                NormalColor: eliteDesignToDrawingConverter.MapEliteColorToDrawColor(font.Color),
                HighlightColor: eliteDesignToDrawingConverter.MapEliteColorToDrawColor(effects.Highlight.Color),

                ShadowColor: eliteDesignToDrawingConverter.MapEliteColorToDrawColor(effects.Shadow.Color),
                NormalTextEffectStyle: default(TextEffectStyle),
                HighlightTextEffectStyle: eliteDesignToDrawingConverter.MapEliteEffectStyle(effects.Highlight.Style),
                ShadowTextEffectStyle: eliteDesignToDrawingConverter.MapEliteEffectStyle(effects.Shadow.Style),
                NormalOffsetX: offsetX,
                NormalOffsetY: offsetY,

                HighlightOffsetX: eliteDesignToDrawingConverter.MapXOffset(effects.Highlight.Direction, effects.Highlight.Depth) + offsetX,
                HighlightOffsetY: eliteDesignToDrawingConverter.MapYOffset(effects.Highlight.Direction, effects.Highlight.Depth) + offsetY,

                ShadowOffsetX: eliteDesignToDrawingConverter.MapXOffset(effects.Shadow.Direction, effects.Shadow.Depth) + offsetX,
                ShadowOffsetY: eliteDesignToDrawingConverter.MapYOffset(effects.Shadow.Direction, effects.Shadow.Depth) + offsetY
            );

        }

        internal static ScheduledMessageDTOV2 MapScheduledMessage(IDesignControlCompositeKey keys, MessageKeyDTO MessageKey, RectDTO rect, string? mediahash, ScheduledMessage scheduledMessage , IMediaNavigationService mediaNavigationService, IEliteDesignToDrawingConverter eliteDesignToDrawingConverter)
        {
            // Checked before any mapping, so a message with media but no hash fails without
            // calling the navigation service.
            if (mediahash == null && scheduledMessage.Media != null)
                throw new InvalidOperationException("Media hash is required when media is present");

            // Every period passes through MapSchedulePeriod first, so legacy values are already
            // nulled before the aggregate schedule is built.
            var scheduleDto = MapAggregateSchedule(scheduledMessage.Periods.Select(MapSchedulePeriod).ToArray());

            // Font and effects come from this converted form. The preview URL below is computed
            // from these DTO values rather than from the message itself.
            var messageDTO = scheduledMessage.AsDTO();

            // PreviewTextURL is a placeholder only until the record copy below replaces it,
            // because the URL needs the mapped font, effects and text.
            var dto = new ScheduledMessageDTOV2
            {
                // these are the new required fields
                PreviewTextURL = "PLACEHOLDER",
                DesignKey = keys.DesignKey,
                ControlKey = keys.ControlKey,
                MessageKey = MessageKey,

                // these are all overlaps of ScheduledMessageDTO
                DisplayElementType = scheduledMessage.DisplayElementType,
                Effects = messageDTO.Effects,
                Font = messageDTO.Font,
                Media = scheduledMessage.Media != null ? MapMedia(keys.DesignKey.DesignCollectionUUID, rect, mediahash, scheduledMessage) : null,
                Text = [.. scheduledMessage.Text],
                RunningSchedule = scheduleDto,

            };

            // A non-destructive record copy. The placeholder instance is discarded and only dto2
            // is returned.
            var dto2 = dto with
            {
                PreviewTextURL = GetTextURLForMessageDTO(keys.DesignKey, dto.Font, dto.Effects, rect, 0, 0, dto.Text, mediaNavigationService, eliteDesignToDrawingConverter),
            };

            // Scheduled message previews are rendered with zero offsets in both directions.
            return dto2;
        }

        /// <summary>
        /// Follows the same steps as MapScheduledMessage, except that it has no running schedule,
        /// carries the floor name and ordinal, and shifts the preview text vertically.
        /// </summary>
        internal static FloorMessageDTOV2 MapFloorMessage(IDesignControlCompositeKey keys, MessageKeyDTO MessageKey, RectDTO rect, string? mediahash, FloorMessage scheduledMessage , IMediaNavigationService mediaNavigationService, IEliteDesignToDrawingConverter eliteDesignToDrawingConverter, Type controlType)
        {
            // Same guard as in MapScheduledMessage: a hash must accompany any media.
            if (mediahash == null && scheduledMessage.Media != null)
                throw new InvalidOperationException("Media hash is required when media is present");

            var messageDTO = scheduledMessage.AsDTO();

            var dto = new FloorMessageDTOV2
            {
                // these are the new required fields
                PreviewTextURL = "PLACEHOLDER",
                DesignKey = keys.DesignKey,
                ControlKey = keys.ControlKey,
                MessageKey = MessageKey,

                // these are all overlaps of ScheduledMessageDTO
                DisplayElementType = scheduledMessage.DisplayElementType,
                Effects = messageDTO.Effects,
                Font = messageDTO.Font,
                Media = scheduledMessage.Media != null ? MapMedia(keys.DesignKey.DesignCollectionUUID, rect, mediahash, scheduledMessage) : null,
                Text = [.. scheduledMessage.Text],

                FloorNameCar0 = scheduledMessage.FloorNameCar0,
                FloorOrdinal = scheduledMessage.FloorOrdinal,        


            };

            // Divisor for the vertical preview offset. By default the text is offset by the full
            // rect height.
            int div2 = 1;
            // Exact type comparison, so a subclass of FloorControl keeps the divisor of 1.
            if (controlType == typeof(FloorControl))
            {
                // Integer division follows. A height of 45 gives an offset of 4 for FloorControl,
                // but 45 for other controls.
                div2 = 10;
            }

            var dto2 = dto with
            {
                PreviewTextURL = GetTextURLForMessageDTO(keys.DesignKey, dto.Font, dto.Effects, rect, 0, rect.Height / div2, dto.Text, mediaNavigationService, eliteDesignToDrawingConverter),
            };

            return dto2;
        }

        /// <summary>
        /// Holds the periods both as an editable simple definition derived from them and as the raw
        /// array itself.
        /// </summary>
        internal static ScheduleAggregateDTO MapAggregateSchedule(SchedulePeriodDTOV2[] schedulePeriods)
        {
            return new ScheduleAggregateDTO(
                simpleScheduleDefinitionMutable: SimpleScheduleDefinitionMutable.FromDTO(schedulePeriods),
                schedulePeriods: schedulePeriods
            );
        }

        /// <summary>
        /// Called only when the element's Media is non-null.
        /// </summary>
        internal static MediaDTOV2 MapMedia(string DesignCollectionUUID, RectDTO rect, string mediahash, DisplayElement de)
        {
            // The UUID combines the collection UUID, placeholder path, client rect and media hash,
            // so changing any of them yields a different MediaUUID. Parameters are spread into a
            // new collection.
            var updateMedia = new MediaDTOV2
            {
                MediaType = de.DisplayElementType,
                MediaPath = de.Media.Placeholder,
                MediaParameters = [.. de.Media?.Parameters],
                MediaClientRect = rect,
                MediaUUID = Encoders.EncodeMediaUUID(DesignCollectionUUID, de.Media.Placeholder!, rect, mediahash),
            };
            return updateMedia;
        }
        

    }
}
