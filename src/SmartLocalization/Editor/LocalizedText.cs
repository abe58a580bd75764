using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using SmartLocalization.Editor;

namespace SmartLocalization.Editor
{
    // We can't use LocalizedText.cs script for UI.Text - and i rewrited it a bit.
    [RequireComponent(typeof(UnityEngine.UI.Text))]

    public class LocalizedText : MonoBehaviour
    { // Taken from SmartLocalized objects
        private Text textObject;

        /// <summary>
        /// Key to be used for localization.
        /// </summary>
        public string localizedKey = "INSERT_KEY_HERE";

        /// <summary>
        /// Subscribes first and then applies the current language at once, so the text is filled in
        /// before any language change is raised.
        /// </summary>
        void Start ()
        {
            textObject = GetComponent<UnityEngine.UI.Text>();
            LanguageManager languageManager = LanguageManager.Instance;
            languageManager.OnChangeLanguage += new ChangeLanguageEventHandler(OnChangeLanguage);
            OnChangeLanguage(languageManager);
        }

        void OnDestroy()
        {
            // Only unsubscribes while a manager exists.
            if (LanguageManager.HasInstance) 
            {
                LanguageManager.Instance.OnChangeLanguage -= new ChangeLanguageEventHandler(OnChangeLanguage);
            }
        }

        void OnChangeLanguage(LanguageManager languageManager)
        {
            textObject.text = LanguageManager.Instance.GetTextValue(localizedKey);
        }
    }
}
