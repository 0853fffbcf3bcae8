/*
 * Picks a file name that does not clash, ignoring case, with any existing name by inserting (1),
 * (2) and so on before the extension.
 */
namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2.EditorV2;

internal class FileNameHelper
{
	internal static string GetUniqueFileName(string fileName, string[] existingfiles)
	{
		string nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
		string extension = Path.GetExtension(fileName);
		// Only names that start with the base name can collide, since every candidate begins with
		// it.
		HashSet<string> hashSet = (from x in existingfiles
                                   where x.StartsWith(nameWithoutExtension, StringComparison.OrdinalIgnoreCase)
                                   select x).ToHashSet(StringComparer.OrdinalIgnoreCase);
		if (!hashSet.Contains(fileName))
		{
			return fileName;
		}
		int num = 1;
		string candidate;
		do
		{
			// Example: for logo.png, with logo.png and LOGO(1).png already present, (1) is taken,
			// so logo(2).png is returned.
			candidate = $"{nameWithoutExtension}({num}){extension}";
			num++;
		}
		while (hashSet.Contains(candidate));
		return candidate;
	}
}
