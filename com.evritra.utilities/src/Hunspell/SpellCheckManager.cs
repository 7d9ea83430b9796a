namespace com.evritra.utilities.Hunspell
{
    /// <summary>
    /// The spell checker of the handwriting language: Instance gives the one for the language asked
    /// for, made when the language changes (at start and when the settings are reloaded).
    /// </summary>
    public class SpellCheckManager
    {
        private static SpellCheckManager s_instance;

        private SpellCheckManager(string language)
        {
            Language = language;
        }

        public string Language { get; private set; }

        public static SpellCheckManager Instance(string language)
        {
            if (s_instance == null || s_instance.Language != language)
            {
                s_instance = new SpellCheckManager(language);
            }
            return s_instance;
        }
    }
}
