/*
 * Strips double quotes from a string only when it both starts and ends with one.
 */
namespace ZenroRo.Elite.TotalClient.DesignCollectionsV2.EditorV2
{
    internal static class DesignCollectionEditorHelpers
    {
        internal static string RemoveSurroundingQuotes(string input)
        {
            // Trim removes every leading and trailing quote, so ""a"" becomes a.
            return input.StartsWith("\"") && input.EndsWith("\"") ? input.Trim('"') : input;
        }
    }
}
