// Stand-in for I2 Localization (I2.Loc): term lookup in the language file Resources/I2Languages.json
// ({"Languages":[{"Name":..,"Code":..},..],"Terms":{"term":["text in language 1",..]}}); the current language starts
// as the first one; a term with no translation gives the term itself. Localize components show a term in their text
// and follow the language when it changes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static (string Name, string Code)[] _languages;
        static Dictionary<string, string[]> _terms;
        static int _current;

        static LocalizationManager() => UpdateSources();

        public static string CurrentLanguage
        {
            get => _languages[_current].Name;
            set => Select(Array.FindIndex(_languages, l => l.Name == value));
        }

        public static string CurrentLanguageCode
        {
            get => _languages[_current].Code;
            set => Select(Array.FindIndex(_languages, l => l.Code == value));
        }

        static void Select(int index)
        {
            if (index < 0) return;
            _current = index;
            foreach (var localize in UnityEngine.Object.FindObjectsOfType<Localize>()) localize.OnLocalize();
        }

        public static void UpdateSources()
        {
            string current = _languages?[_current].Name;
            var asset = Resources.Load<TextAsset>("I2Languages") ?? throw new InvalidOperationException("Resources/I2Languages.json is missing");
            var json = JObject.Parse(asset.text);
            _languages = json["Languages"].Select(l => ((string)l["Name"], (string)l["Code"])).ToArray();
            _terms = json["Terms"].ToObject<Dictionary<string, string[]>>();
            _current = Math.Max(0, Array.FindIndex(_languages, l => l.Name == current));
        }

        public static string[] GetAllLanguages() => _languages.Select(l => l.Name).ToArray();

        public static string GetLanguageCode(string language) => _languages.FirstOrDefault(l => l.Name == language).Code ?? "";

        public static string GetTermTranslation(string term)
        {
            if (term != null && _terms.TryGetValue(term, out var texts) && _current < texts.Length && !string.IsNullOrEmpty(texts[_current]))
                return texts[_current];
            return term;
        }
    }

    public class Localize : MonoBehaviour
    {
        public string Term;

        void OnEnable() => OnLocalize();

        /// <summary>
        /// This stub writes only to a TMP_Text on the same object and fails if there is none. I2's
        /// Localize detects several kinds of target, such as Unity UI Text, TextMeshPro and
        /// sprites.
        /// </summary>
        public void OnLocalize() => GetComponent<TMPro.TMP_Text>().text = LocalizationManager.GetTermTranslation(Term);
    }

    [Serializable]
    public class LocalizedString
    {
        public string mTerm;

        public static implicit operator LocalizedString(string term) => new LocalizedString { mTerm = term };

        public static implicit operator string(LocalizedString localized) => localized?.ToString();

        public override string ToString() => LocalizationManager.GetTermTranslation(mTerm);

        public string ToString(params object[] args)
        {
            string translation = LocalizationManager.GetTermTranslation(mTerm);
            return args.Length == 0 ? translation : string.Format(translation, args);
        }
    }

    public static class ScriptLocalization
    {
        public static string Human_player_name => Term();
        public static string Reengagement_Notification => Term();
        public static string Vehicle_available_to_purchase => Term();

        public static string Get(string term) => LocalizationManager.GetTermTranslation(term);

        /// <summary>
        /// The term is the calling property's name with underscores turned into spaces, so
        /// Human_player_name looks up "Human player name". I2's generated ScriptLocalization spells
        /// out each term in its own property.
        /// </summary>
        static string Term([CallerMemberName] string property = null) => Get(property.Replace('_', ' '));
    }
}
