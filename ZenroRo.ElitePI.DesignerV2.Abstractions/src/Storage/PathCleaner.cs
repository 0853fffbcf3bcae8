/*
 * Replaces only the first occurrence of search in text, so ("~/a~b", "~", "") gives "/a~b"; text
 * without a match comes back unchanged.
 */
namespace ZenroRo.ElitePI.DesignerV2.Abstractions.Storage
{
    public static class PathCleaner
    {
        public static string ReplaceFirst(string text, string search, string replace)
        {
            int pos = text.IndexOf(search);
            if (pos >= 0)
            {
                return text.Substring(0, pos) + replace + text.Substring(pos + search.Length, text.Length - (pos + search.Length));
            }

            return text;
        }
    }
}
