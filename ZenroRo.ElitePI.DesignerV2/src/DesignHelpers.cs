/*
 * Loads a design from an INI-style stream into a Design with typed controls, and saves a design
 * plus the files and fonts it references through a write provider. Loading parses the "Master"
 * section into design-wide settings and floor names, then maps every other section to a control
 * class by its "type", "advtype" or "emstype" key. Saving writes the master section and then each
 * control as a numbered section, collecting referenced media paths and font families as it goes.
 * The full save then copies those files, the fonts held by the source provider, and local or
 * system fonts for any still-missing family, reporting progress per item. A JSON table of contents
 * is written last, and GetHashAsync derives one SHA-256 value from the hashes it lists.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Text;
using System.Text.Json;

using ZenroRo.Core.Tools.BackgroundProgress;
using ZenroRo.ElitePI.DesignerV2;
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;
using ZenroRo.ElitePI.DesignerV2.Controls;

using Microsoft.Extensions.Logging;

using SixLabors.Fonts;

namespace ZenroRo.ElitePI.DesignerV2;

public static class DesignHelpers
{
    /// <summary>
    /// Exactly one section must carry this name; otherwise the Single call in LoadAsync throws.
    /// </summary>
    private const string MASTER_SECTION_NAME = "Master";
    /// <summary>
    /// Relative path of the JSON table of contents that ReadTOCAsync reads; writing it goes through
    /// the provider's own TOC methods.
    /// </summary>
    private const string tocpath = "tocindex.json";

    /// <summary>
    /// Both arguments are required. The design stream is disposed when loading finishes or fails.
    /// Parse errors in typed controls are rethrown as ApplicationException naming the section type
    /// and file name.
    /// </summary>
    public static async Task<Design> LoadAsync(ILoggerFactory loggerFactory, IFileReadProvider fileProvider, CancellationToken cancellationToken = default)
    {
        //Load Data
        if (loggerFactory is null)
        {
            throw new ArgumentNullException(nameof(loggerFactory));
        }
        if (fileProvider == null)
        {
            throw new ArgumentNullException(nameof(fileProvider));
        }
        ILogger<Design> logger = loggerFactory.CreateLogger<Design>();

        //Read Ini
        (var stream, var _name) = await fileProvider.GetDesignReadOnlyStreamAsync(cancellationToken);
        using (stream)
        {
            var contentstring = new IniFileParser(stream);
            var ini = await contentstring.ReadSectionsAsync();

            // Single throws InvalidOperationException when the file has no Master section or more
            // than one.
            var MasterSection = ini.Where(x => x.SectionName == MASTER_SECTION_NAME).Single();

            DemoProperties demoprops = DemoProperties.Parse(MasterSection);
            // Only the leading tilde is stripped before conversion, so "~/img/bg.png" becomes
            // "/img/bg.png".
            var background = Media.FromVirtualPath(MasterSection.GetValueAsTextSingle("BackgroundFileName").TrimStart('~'));

            var overlaysections = ini.ToLookup(x => x.GetValueAsRawStringSingleOrDefault("type"), x => x);
            List<Control> _Controls = new List<Control>();

            Floor[] floors = Array.Empty<Floor>();
            // A provisional design is parsed from the master section only to obtain floor names
            // for car ordinal 0. The floor and message parsers need these before the final design
            // is built.
            var design_templist = new Design(loggerFactory.CreateLogger<Design>())
            {
                Demo = demoprops,
                Background = background,
                Controls = _Controls,
                FileReadProvider = fileProvider,
                FileName = _name
            };
            design_templist = Design.Parse(MasterSection, design_templist);
            floors = design_templist.GetFloorNames(new Car { Ordinal = 0 }).ToArray();

            // Sections are visited in file order, and the control list keeps that order, which
            // later decides the section indices written on save.
            foreach (var sectionitempair1 in ini.Where(x => x.SectionName != MASTER_SECTION_NAME))
            {
                var sectionitempair = sectionitempair1;
                var type = sectionitempair.GetValueAsRawStringSingleOrDefault("type");
                // Without a "type" key, "advtype" is checked before "emstype", so a section that
                // has both becomes an AdvancedControl.
                if (string.IsNullOrWhiteSpace(type))
                {
                    if (string.IsNullOrWhiteSpace(sectionitempair.GetValueAsRawStringSingleOrDefault("advtype")))
                    {
                        if (string.IsNullOrWhiteSpace(sectionitempair.GetValueAsRawStringSingleOrDefault("emstype")))
                        {
                            string msg = $"Control 'Type','advtype' or 'emstype' is missing: {type} {_name}";
                            logger.LogWarning(msg);
                            // One section with none of the three keys aborts the whole load.
                            throw new ApplicationException(msg);
                        }
                        else
                            _Controls.Add(Control.ParseControlBase(sectionitempair, new EMSControl()));
                    }
                    else
                        _Controls.Add(Control.ParseControlBase(sectionitempair, new AdvancedControl()));
                }
                else
                {
                    // Only typed controls are inside this try. Exceptions from the advtype and
                    // emstype branches propagate unwrapped.
                    try
                    {
                        ArgumentException.ThrowIfNullOrWhiteSpace(type, "type is required");
                        switch (type)
                        {
                            case "TArrowDisplay":
                                _Controls.Add(ArrowControl.Parse(sectionitempair, new ArrowControl()));
                                break;
                            case "TFloorDisplay":
                                _Controls.Add(FloorControl.Parse(sectionitempair, new FloorControl(), floors));
                                break;
                            case "TFMTDisplay":
                                _Controls.Add(MessageControl.Parse(sectionitempair, new MessageControl(), floors));
                                break;
                            case "TTimeDateDisplay":
                                _Controls.Add(TimeDateDisplayControl.Parse(sectionitempair, new TimeDateDisplayControl()));
                                break;
                            // Unknown types are kept as GenericControl, so their sections are
                            // still written back on save. They are only logged at Debug level.
                            default:
                                logger.LogDebug("Found unknown control " + type);
                                _Controls.Add(Control.ParseControlBase(sectionitempair, new GenericControl()));
                                break;

                        }
                    }
                    catch (Exception ex)
                    {
                        string msg = $"Error Parsing Control in {type} of {_name}";
                        logger.LogWarning(msg);
                        throw new ApplicationException(msg, ex);
                    }
                }
            }
            // The final design gets the same settings and control list as the provisional one and
            // is parsed from the same master section.
            var design = new Design(loggerFactory.CreateLogger<Design>())
            {
                Demo = demoprops,
                Background = background,
                Controls = _Controls,
                FileReadProvider = fileProvider,
                FileName = _name
            };
            design = Design.Parse(MasterSection, design);
            return design;
        }
    }
    /// <summary>
    /// The header uses the index when one is given and the section's own name otherwise. Blank and
    /// whitespace-only lines are dropped, so saving removes empty lines from a section.
    /// </summary>
    private static async Task WriteIniSection(IInifileSectionProvider iniSection, string? index, StreamWriter streamWriter)
    {
        await streamWriter.WriteLineAsync($"[{index ?? iniSection.SectionName}]");
        var lines = iniSection.GetSectionLineItems();
        foreach (string line in lines)
        {
            if (!string.IsNullOrWhiteSpace(line))
            {
                await streamWriter.WriteLineAsync(line);
            }
        }
    }

    /// <summary>
    /// Copies from the input's current position to its end; the input is left open for the caller.
    /// </summary>
    public static byte[] streamToByteArray(System.IO.Stream input)
    {
        using (var memoryStream = new MemoryStream())
        {
            input.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }
    }
    /// <summary>
    /// Same as SaveCopyAsync2 without a progress callback.
    /// </summary>
    public static Task SaveCopyAsync(Design design, IFileWriteProvider fileWriteProvider, CancellationToken cancellationToken = default, bool skipcontent = false)
    {
        return SaveCopyAsync2(design, fileWriteProvider, null, cancellationToken, skipcontent);
    }
    /// <summary>
    /// Writes the design file under the normalized form of design.FileName. It returns every
    /// referenced path and font family, possibly with duplicates and blanks, which callers filter.
    /// </summary>
    private static async Task<(string[] attachmentsImagesVideos, string[] FontFamilies)> WriteCollectionAsync(Design design, IFileWriteProvider fileWriteProvider, CancellationToken cancellationToken)
    {
        List<string> FontFamilies = new();
        var attachmentsImagesVideos = design.GetSectionReferencedFilePaths().ToList();
        attachmentsImagesVideos.Add(design.Background.Placeholder);

        WritePathTuple normalizedpath = fileWriteProvider.GetNormalizedPath(design.FileName);
        var encodingProvider = System.Text.CodePagesEncodingProvider.Instance;
        // Code page 1252 is taken straight from CodePagesEncodingProvider, so no global encoding
        // registration is needed for this call.
        var hdmux = encodingProvider.GetEncoding(1252);

        using (MemoryStream designstream = new MemoryStream())
        {
            using (var sw = new StreamWriter(designstream, hdmux))
            {
                await WriteIniSection(design, null, sw);
                // Controls are renumbered by position, replacing their original section names;
                // three controls are written as [0], [1] and [2].
                foreach (var im in design.Controls.ToArray().Select((x, i) => new { Control = x, Index = i }))
                {
                    // A blank line separates each control section from the one before it.
                    await sw.WriteLineAsync();
                    await WriteIniSection(im.Control, im.Index.ToString(), sw);
                    attachmentsImagesVideos.AddRange(im.Control.GetSectionReferencedFilePaths());
                    FontFamilies.AddRange(im.Control.GetFontFamilies());
                }
                // Flushing pushes buffered text into designstream before ToArray. The copy gives
                // the provider a fresh stream positioned at 0 while the writer still owns
                // designstream.
                sw.Flush();
                using (MemoryStream ms2 = new MemoryStream(designstream.ToArray()))
                {
                    await fileWriteProvider.WriteStreamAsync(normalizedpath, ms2, cancellationToken);
                }
            }
        }
        return (attachmentsImagesVideos.ToArray(), FontFamilies.ToArray());
    }
    /// <summary>
    /// The design file is always written first. Even with skipcontent, fonts stored in the source
    /// provider are still copied and the TOC is still rebuilt; only design-referenced files and
    /// local font lookups are skipped.
    /// </summary>
    public static async Task SaveCopyAsync2(Design design, IFileWriteProvider fileWriteProvider, Func<BackgroundProgressDTOs, Task>? progresscallback, CancellationToken cancellationToken, bool skipcontent = false)
    {
        var backgroundProgressHelper = new BackgroundProgressHelper(progresscallback);

        (string[] attachmentsImagesVideos, string[] FontFamilies) = await WriteCollectionAsync(design, fileWriteProvider, cancellationToken);
        if (skipcontent)
        {
            attachmentsImagesVideos = [];
            FontFamilies = [];
        }
        // Duplicates and blank paths are removed, so each file is copied once.
        attachmentsImagesVideos = attachmentsImagesVideos.Distinct().Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
        FontFamilies = FontFamilies.Distinct().ToArray();

        // Every item is registered up front with its path or family name as UUID, so the later
        // GetTaskByUUID lookups find an entry to update.
        backgroundProgressHelper.UpsertTask(attachmentsImagesVideos.Select(x => new BackgroundTaskProgressDTO { TaskUUID = x, Message = x }).ToArray());
        backgroundProgressHelper.UpsertTask(FontFamilies.Select(x => new BackgroundTaskProgressDTO { TaskUUID = x, Message = x }).ToArray());
        foreach (var _file_item_path in attachmentsImagesVideos)
        {
            var path = _file_item_path;
            // Each file moves from 0 to 100 percent and is marked completed only after a
            // successful copy.
            backgroundProgressHelper.UpsertTask([backgroundProgressHelper.GetTaskByUUID(path) with { Progress = 0 }]);
            try
            {
                using (System.IO.Stream sreard = await design.FileReadProvider.GetReadOnlyStreamAsync(path, cancellationToken))
                {
                    WritePathTuple normalizedpath = fileWriteProvider.GetNormalizedPath(path);
                    await fileWriteProvider.WriteStreamAsync(normalizedpath, sreard, cancellationToken);
                }
            }
            catch (FileNotFoundException ex)
            {
                throw new ApplicationException("Error Copying File " + path, ex);
            }
            backgroundProgressHelper.UpsertTask([backgroundProgressHelper.GetTaskByUUID(path) with { Progress = 100, IsCompleted = true }]);
        }

        List<string> emebbedfontfamilies = new();

        try
        {
            // Every font file the source provider reports is copied, whether or not a control uses
            // it, and its family name is recorded as embedded.
            string[] foundFiles = await FontHelper.GetFontFilesProviderAsync(design.FileReadProvider, cancellationToken);
            backgroundProgressHelper.UpsertTask(foundFiles.Select(x => new BackgroundTaskProgressDTO { TaskUUID = x, Message = x }).ToArray());

            foreach (var _file_font_item_path in foundFiles)
            {
                string path = _file_font_item_path;

                backgroundProgressHelper.UpsertTask([backgroundProgressHelper.GetTaskByUUID(path) with { Progress = 0 }]);
                using (System.IO.Stream sreard = await design.FileReadProvider.GetReadOnlyStreamAsync(path, cancellationToken))
                {
                    WritePathTuple normalizedpath = fileWriteProvider.GetNormalizedPath(path);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The font is buffered because it is read twice: once to parse its
                        // description and once to copy it. The position is reset to 0 before each
                        // read.
                        await sreard.CopyToAsync(ms, cancellationToken);
                        ms.Position = 0;
                        FontDescription fontDescription = FontDescription.LoadDescription(ms);
                        fontDescription.FontName(CultureInfo.InvariantCulture); //breaks hard without this line
                        var fontfamily = fontDescription.FontFamily(CultureInfo.InvariantCulture);
                        emebbedfontfamilies.Add(fontfamily);
                        ms.Position = 0;
                        using (Stream target = await fileWriteProvider.GetWritableStreamAsync(normalizedpath, cancellationToken))
                        {
                            ms.CopyTo(target);
                        }
                    }
                }
                backgroundProgressHelper.UpsertTask([backgroundProgressHelper.GetTaskByUUID(path) with { Progress = 100, IsCompleted = true }]);
            }
        }
        catch (Exception ex)
        {
            throw new ApplicationException("Error Copying Font File", ex);
        }
        emebbedfontfamilies = emebbedfontfamilies.Distinct().ToList();
        // Referenced families already covered by embedded fonts are marked complete without
        // further copying.
        backgroundProgressHelper.UpsertTask(FontFamilies.Intersect(emebbedfontfamilies).Select(x => backgroundProgressHelper.GetTaskByUUID(x) with { Progress = 100, IsCompleted = true }).ToArray());


        // Uses the default case-sensitive comparison, while the local lookup below matches family
        // names ignoring case.
        List<string> missingfontfamilies = FontFamilies.Except(emebbedfontfamilies).ToList();

        // Local fonts are searched recursively under the assembly's folder for *.ttf files, with
        // system fonts included as well.
        var local_folder = Path.GetDirectoryName(typeof(DesignHelpers).Assembly.Location);

        List<FontHelper.FontFamilyFiles> LocalFonts = FontHelper.GetFontFamiliesInPathIncludeSystemFonts(local_folder!, searchOption: SearchOption.AllDirectories, "*.ttf");
        foreach (var fontfamily in missingfontfamilies)
        {
            backgroundProgressHelper.UpsertTask([backgroundProgressHelper.GetTaskByUUID(fontfamily) with { Progress = 0 }]);
            var fullpaths_matchingfamilyname = LocalFonts.Where(x => x.FontFamilyName.Equals(fontfamily, StringComparison.OrdinalIgnoreCase)).ToList();
            // Every file of each matching family is copied and stored under its bare file name, so
            // folder structure is not kept.
            foreach (var fontfamilyfile in fullpaths_matchingfamilyname)
            {
                foreach (var fontfilefullpath in fontfamilyfile.FullPaths)
                {
                    using (System.IO.FileStream fs = System.IO.File.Open(fontfilefullpath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        var fontfilename = Path.GetFileName(fontfilefullpath);
                        WritePathTuple normalizedpath = fileWriteProvider.GetNormalizedPath(fontfilename);
                        using (Stream target = await fileWriteProvider.GetWritableStreamAsync(normalizedpath, cancellationToken))
                        {
                            fs.CopyTo(target);
                        }
                    }
                }
            }
            // A family is marked complete even when no local file matched it.
            backgroundProgressHelper.UpsertTask([backgroundProgressHelper.GetTaskByUUID(fontfamily) with { Progress = 100, IsCompleted = true }]);
        }
        // The TOC is written last so that it covers every file written above.
        await fileWriteProvider.WriteTOCFromHashStreamsAsync(cancellationToken);
    }

    /// <summary>
    /// Rewrites the design file into an existing collection and then merges the table of contents
    /// instead of replacing it.
    /// </summary>
    public static async Task SaveCollectionUpdatesAsync(Design design, IFileReadWriteProvider fileReadWriteProvider, CancellationToken cancellationToken, bool skipcontent = false)
    {
        (var attachmentsImagesVideos, var FontFamilies) = await WriteCollectionAsync(design, fileReadWriteProvider, cancellationToken);
        if (skipcontent)
        {
            attachmentsImagesVideos = [];
            FontFamilies = [];
        }

        // The old TOC is read before it is regenerated so that its entries can be carried over.
        var org_toc = await ReadTOCAsync(fileReadWriteProvider, cancellationToken);
        await fileReadWriteProvider.WriteTOCFromHashStreamsAsync(cancellationToken);
        var new_toc = await ReadTOCAsync(fileReadWriteProvider, cancellationToken);

        var threepart3 = new_toc.Select(x => x.ElitePath).ToList();
        // Old entries are kept only where the new TOC lacks their path. Old {a, b} and new {b', c}
        // merge to {a, b', c}.
        var merged = org_toc.Where(x => !threepart3.Contains(x.ElitePath)).ToList().Union(new_toc).ToList();
        await fileReadWriteProvider.WriteTOCAsync(merged.ToArray(), cancellationToken);
    }

    /// <summary>
    /// Expands a comma-separated floor list into Floor objects. "1-3, B|G, 5" gives 1, 2, 3, B, G,
    /// 5 with ordinals 1 to 6.
    /// </summary>
    internal static List<Floor> ParseFloorFormatedString(ILogger logger, string text)
    {
        try
        {
            List<string> floornames = new();
            foreach (string item in text.Split(",", StringSplitOptions.TrimEntries))
            {
                // The dash test comes first, so "1-2|3" is treated as a range and fails on "2|3".
                // A negative number like "-1" splits into an empty part and also fails.
                if (item.Contains('-'))
                {
                    try
                    {
                        string[] range = item.Split('-', StringSplitOptions.TrimEntries);
                        // "1-2-3" yields three parts and is rejected.
                        if (range.Length != 2)
                        {
                            throw new ApplicationException($"Floor List Parsing Error FloorList '{text}' item '{item}' needs to be two numbers");
                        }
                        int low = int.Parse(range[0]);
                        int high = int.Parse(range[1]);
                        // "5-3" throws here. This exception is not caught by the FormatException
                        // handler below, so it reaches the outer handler unwrapped.
                        if (low > high)
                        {
                            throw new ArgumentOutOfRangeException($"Floor Range Invalid Low {low} is greater than high {high}");
                        }
                        // The count is high - low + 1, so "2-4" adds 2, 3, 4 and "3-3" adds only
                        // 3.
                        floornames.AddRange(Enumerable.Range(low, high - low + 1).Select(x => x.ToString()));
                    }
                    catch (FormatException ex)
                    {
                        throw new ApplicationException($"Floor List Parsing Error FloorList '{text}' item '{item}' needs to be two numbers", ex);
                    }
                }
                else if (item.Contains('|'))
                {
                    floornames.AddRange(item.Split('|', StringSplitOptions.TrimEntries));
                }
                else
                {
                    floornames.Add(item);
                }
            }
            // Ordinals are 1-based in list order, and duplicate names are kept.
            return floornames.Select((x, i) => new Floor { Name = x, Ordinal = i + 1 }).ToList();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "ParseFloorFormatedString");
            // A bare throw rethrows after logging and keeps the original stack trace.
            throw;
        }
    }

    /// <summary>
    /// The hash depends only on the TOC. Entries are reduced to one per path (the first seen),
    /// sorted by path with the default string comparer, and their hash bytes are concatenated; null
    /// hashes are skipped. Any failure, including an unreadable TOC, becomes
    /// DesignHashNotSupportedException.
    /// </summary>
    public static async Task<string> GetHashAsync(IFileReadProvider tempprovider, CancellationToken cancellationToken)
    {
        try
        {
            using (var memoryStream = new MemoryStream())
            {
                var readTOCAsync = await ReadTOCAsync(tempprovider, cancellationToken);
                var items = readTOCAsync.DistinctBy(x => x.ElitePath).OrderBy(x => x.ElitePath);
                foreach (var readable in items)
                {
                    if (readable.Hash != null)
                    {
                        memoryStream.Write(readable.Hash, 0, readable.Hash.Length);
                    }
                }
                // The stream is rewound so that ComputeHash reads every written byte.
                memoryStream.Position = 0;
                return CalculateHashString(memoryStream);
            }
        }
        catch (Exception ex)
        {
            throw new DesignHashNotSupportedException("GetHashAsync Failed", ex);
        }
    }

    /// <summary>
    /// Returns the raw 32-byte SHA-256 of the stream from its current position.
    /// </summary>
    private static byte[] CalculateHashBytes(Stream stream)
    {
        using (var sha256 = System.Security.Cryptography.SHA256.Create())
        {
            return sha256.ComputeHash(stream);
        }
    }

    /// <summary>
    /// Produces 64 lowercase hex characters, two per hash byte.
    /// </summary>
    private static string CalculateHashString(Stream stream)
    {
        using (var sha256 = System.Security.Cryptography.SHA256.Create())
        {
            byte[] hash = sha256.ComputeHash(stream);
            var sb = new StringBuilder();
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// A TOC whose JSON is the literal null yields an empty list instead of null.
    /// </summary>
    public static async Task<IReadOnlyList<TOCTupleJson>> ReadTOCAsync(IFileReadProvider tempprovider, CancellationToken cancellationToken)
    {
        var toc = new List<TOCTupleJson>();
        using (Stream tocs = await tempprovider.GetReadOnlyStreamAsync(tocpath, cancellationToken))
        using (var tocsr = new StreamReader(tocs))
        {
            toc.AddRange(JsonSerializer.Deserialize<List<TOCTupleJson>>(await tocsr.ReadToEndAsync()) ?? Enumerable.Empty<TOCTupleJson>());
        }
        return toc;
    }
}
