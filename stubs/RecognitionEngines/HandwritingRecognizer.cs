// Stand-in for the handwriting recognition engines behind the page controller (Windows Ink,
// MyScript, Hanvon...), which are hosts (compiled into com.evritra.rallazo.pil.model): it reads no
// text from ink, and offers every RecoLanguage.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.recognition_engine
{
    internal static class HandwritingRecognizer
    {
        internal static string Recognize(List<StrokeNode> strokes)
        {
            return string.Empty;
        }

        internal static List<CultureInfo> SupportedLanguages()
        {
            return Enum.GetValues(typeof(RecoLanguage)).Cast<RecoLanguage>().Where(l => l != RecoLanguage.Default)
                .Select(l => new CultureInfo(l.ToString().Replace('_', '-'))).ToList();
        }
    }
}
