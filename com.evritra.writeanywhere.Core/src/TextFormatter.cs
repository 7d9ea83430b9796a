using System.Text.RegularExpressions;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// Puts recognised text, whose words and punctuation marks come joined by spaces ("Hello , world !"),
    /// into written form before it is typed: no space before a closing mark (. , ; : ! ? ) ] } %) nor
    /// after an opening one (( [ {).
    /// </summary>
    public static class TextFormatter
    {
        private static readonly Regex SpaceBeforeClosingMark = new Regex(@"\s+(?=[.,;:!?)\]}%])");
        private static readonly Regex SpaceAfterOpeningMark = new Regex(@"(?<=[(\[{])\s+");

        public static string Format(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return SpaceAfterOpeningMark.Replace(SpaceBeforeClosingMark.Replace(text, string.Empty), string.Empty);
        }
    }
}
