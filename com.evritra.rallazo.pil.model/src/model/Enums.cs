using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.model
{
    public delegate void StrokeCollectedDelegate(StrokeNode node);

    public enum InputMode { Ink, Command, StrokeEraser, PixelEraser, Unknown }

    /// <summary>
    /// The first four keep the numbers of com.evritra.utilities.RecoEngine, which LanguageManager
    /// casts to.
    /// </summary>
    public enum RecoEngine { Microsoft_Win_8, Microsoft_XP_Tablet, MyScript, Hanvon, Google, UWPOld }

    /// <summary>
    /// Culture names with '_' for '-'. The languages written in Latin letters come before ja_JP
    /// (PILUtil.IsLatin relies on it); Default stands for en_US.
    /// </summary>
    public enum RecoLanguage
    {
        Default, de_DE, en_GB, en_US, es_ES, fr_CA, fr_FR, it_IT, nl_NL, pt_BR, pt_PT,
        ja_JP, ko_KR, ru_RU, zh_CN, zh_TW
    }

    public enum Filter { GAUSSIAN_5 }
}
