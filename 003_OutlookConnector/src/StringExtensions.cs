/*
 * Negates string.IsNullOrWhiteSpace and can be called on a null string.
 */
namespace OutlookConnector
{
    internal static class StringExtensions
    {
        public static bool IsNotNullOrWhitespace(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }
    }
}
