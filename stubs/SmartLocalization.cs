// Stand-in for SmartLocalization's LanguageManager: reads the language strings shipped in
// src/Resources/Language.en.xml (data elements with a name and a value).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace SmartLocalization
{
    public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);

    public class LanguageManager
    {
        static LanguageManager instance;
        readonly Dictionary<string, string> texts;

        /// <summary>
        /// Only the English file is read and this event is never raised here, so the language
        /// cannot change.
        /// </summary>
        public event ChangeLanguageEventHandler OnChangeLanguage;

        LanguageManager()
        {
            TextAsset asset = Resources.Load<TextAsset>("Language.en");
            texts = XDocument.Parse(asset.text).Root.Elements("data").ToDictionary(d => (string)d.Attribute("name"), d => (string)d.Element("value"));
        }

        public static LanguageManager Instance { get { return instance ?? (instance = new LanguageManager()); } }
        public static bool HasInstance { get { return instance != null; } }

        public string GetTextValue(string key)
        {
            return texts.TryGetValue(key, out string value) ? value : null;
        }
    }
}
