/*
 * Extension methods that read an element of a split string array by index. They return a default
 * when the index is past the end, or, for integers, when the text does not parse.
 */
namespace ZenroRo.ElitePI.DesignerV2
{
    public static class DeserializerHelper
    {
        public static string SoftGetString(this string[] array, int index, string defaultvalue = null)
        {
            if (array.Length > index )
            {
                return array[index];
            }
            else
            {
                return defaultvalue;
            }
        }

        public static int SoftGetInt32(this string[] array, int index, int defaultvalue = 0)
        {
            int value;
            array.SoftAssign(index, out value, defaultvalue);
            return value;
        }

        public static void SoftAssign(this string[] array, int index, out int item, int defaultvalue = 0)
        {
            int value;
            // Example: for ["7","x"], index 0 gives 7, while index 1 and index 5 give the default.
            if (array.Length > index && int.TryParse(array[index], out value))
            {
                item = value;
                return;
            }

            item = defaultvalue;
        }

      
    }
}
