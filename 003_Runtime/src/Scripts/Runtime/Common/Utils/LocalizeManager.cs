/*
 * Loads a JSON text asset of numbered text entries once, when the lock-guarded singleton is first
 * read, and returns each entry's string for the current language setting. The language comes from
 * ServiceConfiguration, is normalised, and picks a TextNode field by reflection, with English and
 * then Chinese as fallback.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using BraroNia.Service.Core.Runtime.Configuration;
using Newtonsoft.Json;
using UnityEngine;

namespace BraroNia.Common.Utils
{
    public enum LanguageEnum
    {
        zh,
        es,
        zh_CN
    }
    /// <summary>
    /// 游戏多语言单例
    /// </summary>
    public partial class LocalizeManager
    {
        /// <summary>
        /// Keyed by the parsed numeric form of each JSON key; it is filled only in the constructor.
        /// </summary>
        private readonly Dictionary<int, TextNode> m_content;

        private const string DefaultLanguage = "en";

        private static LocalizeManager m_instance;
        private static readonly object padlock = new object();

        private LocalizeManager()
        {
            // A non-numeric key makes int.Parse throw, and two keys that parse to the same number,
            // such as "1" and "01", make Add throw.
            var jsonText = Resources.Load<TextAsset>("LocalText").text;
            try
            {
                var ret = JsonConvert.DeserializeObject<Dictionary<string, TextNode>>(jsonText);
                m_content = new Dictionary<int, TextNode>();
                foreach (var pair in ret)
                {
                    m_content.Add(int.Parse(pair.Key), pair.Value);
                }
            }
            catch (JsonException ex)
            {
                throw;
            }
        }

        public static LocalizeManager Instance
        {
            get
            {
                lock (padlock)
                {
                    // Creation happens inside the lock, so concurrent first reads still load the
                    // JSON only once.
                    return m_instance ?? (m_instance = new LocalizeManager());
                }
            }
        }

        public string GetLocalTextById(int id)
        {
            var language = GetGameLanguage();
            if (language == null)
            {
                language = DefaultLanguage;
            }
            var node = m_content[id];
            // The field name must match the language exactly. "zh_CN" has no TextNode field, so it
            // takes the fallback below.
            var filed = node.GetType().GetField(language);
            if (filed != null)
            {
                var text = filed.GetValue(node);
                if (text != null)
                {
                    return (string)text;
                }
            }
            // Used when the field is absent or null. An id missing from m_content throws in the
            // indexer before this point.
            return node.en ?? node.zh;
        }

        public string GetLocalArea()
        {
            var language = GetGameLanguage();
            if (language == null)
            {
                language = DefaultLanguage;
            }

            return language;
        }

        private string GetGameLanguage()
        {
            var tempStr = ServiceConfiguration.Instance.LanguageSetting;
            if (string.IsNullOrEmpty(tempStr))
            {
                return null;
            }
            // Names defined in LanguageEnum pass unchanged. Otherwise each '-' or '_' becomes '_',
            // so "pt-BR" yields "pt_BR".
            return Enum.IsDefined(typeof(LanguageEnum), tempStr)
                ? tempStr
                : Regex.Replace(tempStr, @"[_-]", "_");
        }
    }

    public class TextNode
    {
        public string zh;
        public string en;
        public string vi;
    }
}
