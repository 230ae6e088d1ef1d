using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace dct
{
    /// <summary>
    /// One language of the dictionary. shortCut is its culture name ("en-GB"), the name of its
    /// file and its prefix in translation strings.
    /// </summary>
    public class LangType
    {
        public string shortCut { get; set; }
    }

    /// <summary>
    /// Language dictionary of the DMS programs. The texts of a language are a XAML
    /// ResourceDictionary of strings, lang\&lt;shortCut&gt;.xaml beside the program. SetLanguage merges
    /// it into the resources given to the constructor, so {DynamicResource Key} in the XAML and
    /// Translate(key) in the code show the same texts; a key without a text shows as itself.
    /// Names the user translates are kept as translation strings, one text per language:
    /// "&lt;shortCut&gt;:&lt;text&gt;,&lt;shortCut&gt;:&lt;text&gt;,".
    /// </summary>
    public class LngDictionary
    {
        const string LANGUAGEFOLDER = "lang";
        const string DEFAULTLANGUAGE = "en-GB";
        // prefix of a name the user set for one job (ChangeChannelName); it is shown instead of
        // the text of the language
        const string TEMPORARY = "temp";

        // ResourceDictionaries kept as IDictionary: a field of a PresentationFramework type would stop
        // every class holding an LngDictionary (DataReaderPort, UnitList) from loading where WPF is
        // missing (Mono); texts is null only in an object made without its constructor there
        private System.Collections.IDictionary Resources;
        private System.Collections.IDictionary texts;
        private List<LangType> languages = new List<LangType>();
        private int language;
        private string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LANGUAGEFOLDER);

        public LngDictionary(ResourceDictionary Resources)
        {
            this.Resources = Resources ?? new ResourceDictionary();
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.xaml").OrderBy(x => x))
                    languages.Add(new LangType() { shortCut = Path.GetFileNameWithoutExtension(file) });
            }
            // the default language is always in the list, even without its file
            if (!languages.Exists(x => x.shortCut == DEFAULTLANGUAGE))
                languages.Insert(0, new LangType() { shortCut = DEFAULTLANGUAGE });
            language = languages.FindIndex(x => x.shortCut == DEFAULTLANGUAGE);
            texts = ReadTexts(DEFAULTLANGUAGE);
        }

        /// <summary>
        /// Text of the key in the current language, or the key itself when it has none.
        /// </summary>
        public string Translate(string key)
        {
            if (key != null && texts != null && texts.Contains(key))
                return texts[key].ToString();
            return key;
        }

        /// <summary>
        /// Switches to the language (an unknown one gives the default language) and returns the
        /// resources holding its texts in place of the previous language's.
        /// </summary>
        public ResourceDictionary SetLanguage(string shortCut)
        {
            int index = languages.FindIndex(x => x.shortCut == shortCut);
            if (index == -1)
                index = languages.FindIndex(x => x.shortCut == DEFAULTLANGUAGE);
            ResourceDictionary resources = (ResourceDictionary)Resources;
            ResourceDictionary newTexts = ReadTexts(languages[index].shortCut);
            int i = resources.MergedDictionaries.IndexOf((ResourceDictionary)texts);
            if (i == -1)
                resources.MergedDictionaries.Add(newTexts);
            else
                resources.MergedDictionaries[i] = newTexts;
            texts = newTexts;
            language = index;
            return resources;
        }

        /// <summary>
        /// The resources with the texts of the current language, for a window's Resources.
        /// </summary>
        public ResourceDictionary SetLanguage()
        {
            ResourceDictionary resources = (ResourceDictionary)Resources;
            if (!resources.MergedDictionaries.Contains((ResourceDictionary)texts))
                resources.MergedDictionaries.Add((ResourceDictionary)texts);
            return resources;
        }

        /// <summary>
        /// Index of the current language in GetLanguageList().
        /// </summary>
        public int GetLanguage()
        {
            return language;
        }

        public List<LangType> GetLanguageList()
        {
            return languages;
        }

        /// <summary>
        /// Name for the current language: the job's own name if set, else the language's text,
        /// else defaultText.
        /// </summary>
        public string ExcludeTranslation(string translations, string defaultText)
        {
            return ExcludeTranslation(translations, defaultText, language);
        }

        public string ExcludeTranslation(string translations, string defaultText, int languageIndex)
        {
            return GetText(translations, TEMPORARY) ?? ShowTranslation(translations, defaultText, languageIndex);
        }

        /// <summary>
        /// Text of the language at languageIndex alone, or defaultText.
        /// </summary>
        public string ShowTranslation(string translations, string defaultText, int languageIndex)
        {
            if (languageIndex < 0 || languageIndex >= languages.Count)
                return defaultText;
            return GetText(translations, languages[languageIndex].shortCut) ?? defaultText;
        }

        public string ExcludeTranslationWithoutTemp(string translations, string defaultText)
        {
            return ShowTranslation(translations, defaultText, language);
        }

        /// <summary>
        /// The name set for the job, "" when there is none.
        /// </summary>
        public string ExcludeTranslationTemp(string translations)
        {
            return GetText(translations, TEMPORARY) ?? "";
        }

        /// <summary>
        /// The translation string with text as the job's name; an empty text removes it.
        /// </summary>
        public string AddOrUpdateTemporaryTranslation(string translations, string text)
        {
            string result = "";
            if (!string.IsNullOrEmpty(translations))
            {
                foreach (string item in translations.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!item.StartsWith(TEMPORARY + ":"))
                        result += item + ",";
                }
            }
            if (!string.IsNullOrWhiteSpace(text))
                result += TEMPORARY + ":" + text + ",";
            return result;
        }

        // text after "<shortCut>:" in a translation string, null when missing or empty
        private static string GetText(string translations, string shortCut)
        {
            if (string.IsNullOrEmpty(translations))
                return null;
            foreach (string item in translations.Split(','))
            {
                if (item.StartsWith(shortCut + ":") && item.Length > shortCut.Length + 1)
                    return item.Substring(shortCut.Length + 1);
            }
            return null;
        }

        private ResourceDictionary ReadTexts(string shortCut)
        {
            ResourceDictionary dictionary = new ResourceDictionary();
            string file = Path.Combine(folder, shortCut + ".xaml");
            if (File.Exists(file))
                dictionary.Source = new Uri(file, UriKind.Absolute);
            return dictionary;
        }
    }
}
