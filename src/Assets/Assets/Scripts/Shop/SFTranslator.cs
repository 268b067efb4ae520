using UnityEngine.Events;

namespace SFTranslation
{
    /// <summary>
    /// The game's translator: whoever shows texts registers here to hear when the language is updated.
    /// </summary>
    public class SFTranslator
    {
        private static SFTranslator _instance;
        private UnityAction _languageUpdatedHandler;

        public static SFTranslator Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SFTranslator();
                }
                return _instance;
            }
        }

        public void AddOnLanguageUpdatedHandler(UnityAction handler)
        {
            _languageUpdatedHandler -= handler;
            _languageUpdatedHandler += handler;
        }
    }
}
