/*
 * Finds font files and groups them by family name, for the fonts a Design uses, for .ttf files
 * under a directory, for the SixLabors.Fonts system collection, or for files behind an
 * IFileReadProvider. Scanning loads each file's FontDescription, keys it by font name so one file
 * per distinct font name survives, then groups the surviving files by family name into
 * FontFamilyFiles records. GetFontFamiliesInPathIncludeSystemFonts merges the directory scan with
 * the system families, letting a family found under the path hide a system family of the same
 * name.
 */
using ZenroRo.ElitePI.DesignerV2.Abstractions.Storage;

using SixLabors.Fonts;

namespace ZenroRo.ElitePI.DesignerV2;
public static class FontHelper
{
	/// <summary>
	/// Distinct uses the default case-sensitive string comparison, so a family used by several
	/// controls appears once.
	/// </summary>
	public static string[] GetFontFamilies(this Design design)
	=> design.Controls.SelectMany(x => x.GetFontFamilies()).Distinct().ToArray();

	private const string fontext = ".ttf";
	private const string fontextfilter = "*" + fontext;

	/// <summary>
	/// FullPaths and RelativePaths run in parallel, one entry per file.
	/// </summary>
	public record FontFamilyFiles(string FontFamilyName, string[] FullPaths, string[] RelativePaths, FontFamilyLocations FontFamilyLocation);

	public enum FontFamilyLocations
	{
		Embedded,
		System
	}

	public static List<FontFamilyFiles> GetFontFamiliesInPathIncludeSystemFonts(string path, SearchOption searchOption = SearchOption.AllDirectories, string searchPattern = fontextfilter)
	{
		// System paths are made relative to path, which for files outside it gives ".." segments,
		// or the full path when they sit on another root.
		List<FontFamilyFiles> systemFontFamilies =
			GetFontFamiliesSystemPaths().Select(x => x with { RelativePaths = x.RelativePaths.Select(a => Path.GetRelativePath(path, a)).ToArray() }).ToList();

		List<FontFamilyFiles> embeddedfontfamilies = GetFontFamiliesInPath(path, SearchOption.AllDirectories);

		// A system family is left out when an embedded family has exactly the same name, compared
		// case-sensitively; the merged list is sorted by family name.
		return embeddedfontfamilies // Embedded System Fonts aren't really System fonts
				.Union(systemFontFamilies.Where(x => !embeddedfontfamilies.Any(z => z.FontFamilyName == x.FontFamilyName)))
				.OrderBy(x => x.FontFamilyName)
				.ToList();
	}

	public static List<FontFamilyFiles> GetFontFamiliesSystemPaths()
	{
		var results = new List<FontFamilyFiles>();
		foreach (var item in SystemFonts.Families.ToList())
		{
			// Families with a blank name, or whose file paths TryGetPaths cannot report, are
			// skipped.
			if (!string.IsNullOrWhiteSpace(item.Name) && item.TryGetPaths(out IEnumerable<string>? paths))
				results.Add(new(item.Name, paths.ToArray(), paths.ToArray(), FontFamilyLocations.System));
		}

		return results;
	}

	public static List<FontFamilyFiles> GetFontFamiliesInPath(string path, SearchOption searchOption = SearchOption.AllDirectories, string searchPattern = fontextfilter)
	{
		var allFontsPaths = Directory.GetFiles(path, searchPattern, searchOption);
		// Maps font name to (file, family name); the first file returned for a font name wins, so
		// duplicate copies of one font add only one path.
		var temp = new Dictionary<string, (string, string)>();

		foreach (string file in allFontsPaths)
		{
			FontDescription? descr = null;
			using (FileStream fs = File.OpenRead(file))
			{
				// The file is closed straight after the description is read, because only its name
				// fields are used afterwards.
				descr = SixLabors.Fonts.FontDescription.LoadDescription(fs);
			}
			string family = descr.FontName(System.Globalization.CultureInfo.InvariantCulture);
			string familyName = descr.FontFamily(System.Globalization.CultureInfo.InvariantCulture);

			if (!temp.Keys.Contains(family) && !string.IsNullOrWhiteSpace(familyName) && !string.IsNullOrWhiteSpace(family))
				temp.Add(family, (file, familyName));
		}

		// Example: Regular.ttf and Bold.ttf reporting family "Foo" with font names "Foo" and "Foo
		// Bold" become one record holding two full paths and their two paths relative to path.
		return temp.GroupBy(x => x.Value.Item2, x => x.Value.Item1).Select(x => new FontFamilyFiles(x.Key, x.Select(y => y).ToArray(), x.Select(y => Path.GetRelativePath(path, y)).ToArray(), FontFamilyLocations.Embedded)).ToList();
	}

	public static async Task<string[]> GetFontFilesProviderAsync(this IFileReadProvider fileReadProvider, CancellationToken cancellationToken)
	=> (await fileReadProvider.GetDirectoryListingAsync(cancellationToken)).Where(x => x.EndsWith(fontext, StringComparison.OrdinalIgnoreCase)).ToArray();

	[Obsolete]
	public static async Task<List<FontFamilyFiles>> GetFontFamiliesFromFileProviderAsync(this IFileReadProvider fileReadProvider, CancellationToken cancellationToken)
	{
		var allFonts = (await fileReadProvider.GetDirectoryListingAsync(cancellationToken)).Where(x => x.EndsWith(fontext, StringComparison.OrdinalIgnoreCase)).ToList();
		var temp = new Dictionary<string, (string, string)>();

		foreach (string file in allFonts)
		{
			FontDescription? descr = null;
			using (Stream fs = await fileReadProvider.GetReadOnlyStreamAsync(file, cancellationToken))
			{
				using (var ms = new MemoryStream())
				{
					await fs.CopyToAsync(ms, cancellationToken);
					// CopyToAsync leaves the memory stream at its end, so it is rewound to
					// position 0 before the description is loaded from it.
					ms.Position = 0;

					descr = SixLabors.Fonts.FontDescription.LoadDescription(ms);
				}
			}
			string family = descr.FontName(System.Globalization.CultureInfo.InvariantCulture);
			string familyName = descr.FontFamily(System.Globalization.CultureInfo.InvariantCulture);

			if (!temp.Keys.Contains(family) && !string.IsNullOrWhiteSpace(familyName) && !string.IsNullOrWhiteSpace(family))
				temp.Add(family, (file, familyName));
		}

		return temp.GroupBy(x => x.Value.Item2, x => x.Value.Item1).Select(x => new FontFamilyFiles(x.Key, x.Select(y => y).ToArray(), x.Select(y => y).ToArray(), FontFamilyLocations.Embedded)).ToList();
	}
}
