// Stand-in for I2 Localization (Inter Illusion): term tables per language in LanguageSourceData, filled
// from CSV text (Key,Type,Desc,<language columns>; a column may be "English [en]"). An unknown term
// translates to null, as in I2; a known term with no text in the current language falls back to the
// first language that has one. Parameters ({[NAME]}) are left as they are: no parameter managers exist.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public enum eSpreadsheetUpdateMode { None, Replace, Merge, AddNewTerms }

    internal class LanguageData
    {
        public string Name;
        public string Code;
    }

    internal class TermData
    {
        public string Term;
        public string Description;
        public string[] Languages = Array.Empty<string>();
    }

    public class LanguageSourceData
    {
        internal List<LanguageData> mLanguages = new List<LanguageData>();
        internal List<TermData> mTerms = new List<TermData>();
        readonly Dictionary<string, TermData> dict = new Dictionary<string, TermData>(StringComparer.Ordinal);

        internal int GetLanguageIndex(string language, bool allowDiscartingRegion = true)
        {
            for (int i = 0; i < mLanguages.Count; i++)
                if (string.Equals(mLanguages[i].Name, language, StringComparison.OrdinalIgnoreCase)) return i;
            if (allowDiscartingRegion && language != null)
            {
                var bare = LocalizationManager.WithoutRegion(language);
                for (int i = 0; i < mLanguages.Count; i++)
                    if (string.Equals(LocalizationManager.WithoutRegion(mLanguages[i].Name), bare, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }

        internal TermData GetTermData(string term) => term != null && dict.TryGetValue(term, out var t) ? t : null;

        internal bool TryGetTranslation(string term, out string translation, string overrideLanguage = null)
        {
            translation = null;
            var data = GetTermData(term);
            if (data == null) return false;
            int li = GetLanguageIndex(overrideLanguage ?? LocalizationManager.CurrentLanguage);
            if (li >= 0 && li < data.Languages.Length && !string.IsNullOrEmpty(data.Languages[li])) translation = data.Languages[li];
            else
                foreach (var l in data.Languages)
                    if (!string.IsNullOrEmpty(l)) { translation = l; break; }
            translation ??= "";
            return true;
        }

        /// <summary>Reads CSV text: a header (Key, Type, Desc, languages...) then one row per term.</summary>
        public string Import_CSV(string Category, string CSVstring, eSpreadsheetUpdateMode UpdateMode = eSpreadsheetUpdateMode.Replace, char Separator = ',')
        {
            var rows = ReadCsv(CSVstring ?? "", Separator);
            if (rows.Count == 0) return "Empty CSV";
            if (UpdateMode == eSpreadsheetUpdateMode.Replace) { mLanguages.Clear(); mTerms.Clear(); dict.Clear(); }

            var header = rows[0];
            int first = 1;
            if (header.Length > 1 && header[1].Trim().Equals("Type", StringComparison.OrdinalIgnoreCase)) first = 2;
            if (header.Length > first && header[first].Trim().StartsWith("Desc", StringComparison.OrdinalIgnoreCase)) first++;

            var columnLang = new int[header.Length];
            for (int c = first; c < header.Length; c++)
            {
                string name = header[c].Trim(), code = null;
                int br = name.IndexOf('[');
                if (br >= 0)
                {
                    int end = name.IndexOf(']', br);
                    code = name.Substring(br + 1, (end > br ? end : name.Length) - br - 1).Trim();
                    name = name.Substring(0, br).Trim();
                }
                if (name.Length == 0) { columnLang[c] = -1; continue; }
                int li = GetLanguageIndex(name, false);
                if (li < 0) { mLanguages.Add(new LanguageData { Name = name, Code = code }); li = mLanguages.Count - 1; }
                columnLang[c] = li;
            }
            foreach (var t in mTerms)
                if (t.Languages.Length < mLanguages.Count) Array.Resize(ref t.Languages, mLanguages.Count);

            for (int r = 1; r < rows.Count; r++)
            {
                var row = rows[r];
                if (row.Length == 0 || string.IsNullOrEmpty(row[0])) continue;
                string term = string.IsNullOrEmpty(Category) ? row[0] : Category + "/" + row[0];
                var data = GetTermData(term);
                if (data == null)
                {
                    data = new TermData { Term = term, Languages = new string[mLanguages.Count] };
                    mTerms.Add(data);
                    dict[term] = data;
                }
                else if (UpdateMode == eSpreadsheetUpdateMode.AddNewTerms) continue;
                if (first > 2 && row.Length > first - 1) data.Description = row[first - 1];
                for (int c = first; c < row.Length && c < header.Length; c++)
                    if (columnLang[c] >= 0) data.Languages[columnLang[c]] = row[c];
            }
            return string.Empty;
        }

        static List<string[]> ReadCsv(string text, char sep)
        {
            var rows = new List<string[]>();
            var row = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                        else quoted = false;
                    }
                    else cell.Append(ch);
                    continue;
                }
                if (ch == '"' && cell.Length == 0) { quoted = true; any = true; }
                else if (ch == sep) { row.Add(cell.ToString()); cell.Clear(); any = true; }
                else if (ch == '\r') { }
                else if (ch == '\n')
                {
                    row.Add(cell.ToString()); cell.Clear();
                    rows.Add(row.ToArray()); row.Clear(); any = false;
                }
                else { cell.Append(ch); any = true; }
            }
            if (any || cell.Length > 0) { row.Add(cell.ToString()); rows.Add(row.ToArray()); }
            return rows;
        }
    }

    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();
        public static event OnLocalizeCallback OnLocalizeEvent;

        static List<LanguageSourceData> sources;
        static string currentLanguage = "";

        /// <summary>The loaded sources; the first is created empty on first use (the game fills it by Import_CSV).</summary>
        public static List<LanguageSourceData> Sources
        {
            get
            {
                if (sources == null) sources = new List<LanguageSourceData> { new LanguageSourceData() };
                return sources;
            }
        }

        internal static string WithoutRegion(string language)
        {
            if (language == null) return null;
            int p = language.IndexOf('(');
            return (p > 0 ? language.Substring(0, p) : language).Trim();
        }

        static bool AnyLanguage()
        {
            foreach (var s in Sources) if (s.mLanguages.Count > 0) return true;
            return false;
        }

        static string GetSupportedLanguage(string language)
        {
            foreach (var s in Sources)
            {
                int i = s.GetLanguageIndex(language, false);
                if (i >= 0) return s.mLanguages[i].Name;
            }
            foreach (var s in Sources)
            {
                int i = s.GetLanguageIndex(language, true);
                if (i >= 0) return s.mLanguages[i].Name;
            }
            return null;
        }

        /// <summary>
        /// The language translations are read in. Setting it to a language the sources have (or any while no
        /// source has languages yet) keeps it in PlayerPrefs "I2 Language" and relocalizes everything.
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                if (string.IsNullOrEmpty(currentLanguage) && AnyLanguage())
                {
                    var saved = PlayerPrefs.GetString("I2 Language", "");
                    currentLanguage = GetSupportedLanguage(saved) ?? Sources.Find(s => s.mLanguages.Count > 0).mLanguages[0].Name;
                }
                return currentLanguage;
            }
            set
            {
                var supported = AnyLanguage() ? GetSupportedLanguage(value) : value;
                if (string.IsNullOrEmpty(supported) || supported == currentLanguage) return;
                currentLanguage = supported;
                PlayerPrefs.SetString("I2 Language", supported);
                LocalizeAll(true);
            }
        }

        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            foreach (var s in Sources)
                if (s.GetLanguageIndex(Language, AllowDiscartingRegion) >= 0) return true;
            return false;
        }

        public static List<string> GetTermsList(string Category = null)
        {
            var list = new List<string>();
            foreach (var s in Sources)
                foreach (var t in s.mTerms)
                    if (!list.Contains(t.Term) && (string.IsNullOrEmpty(Category) || t.Term.StartsWith(Category + "/", StringComparison.Ordinal)))
                        list.Add(t.Term);
            return list;
        }

        static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0,
            bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null,
            bool allowLocalizedParameters = true)
        {
            Translation = null;
            if (string.IsNullOrEmpty(Term)) return false;
            foreach (var s in Sources)
                if (s.TryGetTranslation(Term, out Translation, overrideLanguage)) return true;
            return false;
        }

        /// <summary>The translation in the current language; null when no source has the term.</summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            TryGetTranslation(Term, out var t, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage, allowLocalizedParameters);
            return t;
        }

        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
            => GetTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage, allowLocalizedParameters);

        /// <summary>Relocalizes every Localize component and raises OnLocalizeEvent.</summary>
        public static void LocalizeAll(bool Force = false)
        {
            foreach (var l in UnityEngine.Object.FindObjectsOfType<Localize>()) l.OnLocalize(Force);
            OnLocalizeEvent?.Invoke();
        }
    }

    /// <summary>Writes its term's translation into the Text on its GameObject.</summary>
    /// <summary>I2's settings store, kept in PlayerPrefs (the current language is "I2 Language").</summary>
    public static class PersistentStorage
    {
        public static string GetSetting_String(string key, string defaultValue) => PlayerPrefs.GetString(key, defaultValue);
    }

    public class Localize : MonoBehaviour
    {
        [SerializeField] string mTerm = "";

        public string Term
        {
            get => mTerm;
            set { SetTerm(value); }
        }

        public void SetTerm(string primary)
        {
            if (!string.IsNullOrEmpty(primary)) mTerm = primary;
            OnLocalize(true);
        }

        void OnEnable() => OnLocalize();

        internal void OnLocalize(bool Force = false)
        {
            if (string.IsNullOrEmpty(mTerm)) return;
            var translation = LocalizationManager.GetTranslation(mTerm);
            if (translation == null) return;
            var text = GetComponent<Text>();
            if (text != null) text.text = translation;
        }
    }
}
