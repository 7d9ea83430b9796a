using System.Collections.Generic;
using System.Text;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.model
{
    public static class PILUtil
    {
        /// <summary>
        /// The words' texts joined by spaces, or run together for a browser address bar. A word
        /// "''" (two single quotes) whose index is in doubleSingles becomes a double quote; words
        /// without text add nothing.
        /// </summary>
        public static string GetText(List<InkWord> words, bool isAddressBar, List<int> doubleSingles)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < words.Count; i++)
            {
                string word = words[i].GetText();
                if (word == "''" && doubleSingles.Contains(i))
                {
                    word = "\"";
                }
                if (word.Length > 0 && text.Length > 0 && !isAddressBar)
                {
                    text.Append(' ');
                }
                text.Append(word);
            }
            return text.ToString();
        }

        /// <summary>
        /// Ink is a drawing when its lines hold words and the recogniser read text in none of them.
        /// </summary>
        public static bool IsDrawing(List<TextLine> lines)
        {
            List<InkWord> words = new List<InkWord>();
            lines.ForEach(line => words.AddRange(line.getWords()));
            return words.Count > 0 && words.TrueForAll(word => word.GetText().Length == 0);
        }

        public static bool IsLatin(RecoLanguage language)
        {
            return language < RecoLanguage.ja_JP;
        }
    }
}
