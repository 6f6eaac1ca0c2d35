/*
 * Wraps a localization term key and a fallback name, and turns them into translated text. The text
 * is filled either by replacing "{key}" placeholders from a dictionary or by positional
 * string.Format. GetTranslation and GetTranslationFormat both route through
 * GetTranslationFormatWithName, so the fallback handling lives in one place. GetTerms builds the
 * editor dropdown entries from the full term list.
 */
using Builtin.Log;
using Framework.Language;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 获取翻译 或者 格式翻译
/// </summary>
[Serializable]
public class I2Term
{
	public string term;

	public string name;

	string display => Lang.T(term, name);

	public I2Term()
	{
	}

	public I2Term(string term)
	{
		this.term = term;
	}

	/// <summary>
	/// 获取翻译 带名字参数
	/// </summary>
	/// <param name="args"></param>
	/// <param name="placeholder"></param>
	/// <returns></returns>
	public string GetTranslationFormatWithName(Dictionary<string, string> args = null, string placeholder = null)
	{
		var translation =
			I2.Loc.LocalizationManager.GetTranslation(term, true, 0, true, false, null);

		// A missing or empty translation returns the placeholder as given, which is null when the
		// caller supplied none.
		if (string.IsNullOrEmpty(translation)) { return placeholder; }

		if (args == null || args.Count == 0)
		{
			return translation;
		}

		foreach (var (key, value) in args)
		{
			// Example: key "count" becomes "{count}", and every occurrence of it in the text is
			// replaced.
			var placeholderKey = $"{{{key}}}";
			translation = translation.Replace(placeholderKey, value);
		}

		return translation;
	}

	/// <summary>
	/// 获取翻译 若没有 则返回名字
	/// </summary>
	/// <param name="customNames"></param>
	/// <returns></returns>
	public string GetTranslation(Dictionary<string, string> customNames = null, string placeholder = null)
	{
		// name is used as the fallback only when no explicit placeholder is passed.
		return GetTranslationFormatWithName(customNames, placeholder ?? name);
	}

	/// <summary>
	/// 获取翻译的字符串 传入的参数来格式化游戏内文本
	/// </summary>
	/// <param name="args"></param>
	/// <returns></returns>
	public string GetTranslationFormat(params object[] args)
	{
		var translation = GetTranslation();

		// Reaching here means neither a translation nor a name existed, so formatting runs on an
		// empty string and yields "".
		if (string.IsNullOrEmpty(translation))
		{
			Debugger.Error(term + " can't find translation");
			translation = string.Empty;
		}

		return string.Format(translation, args);
	}

	public IEnumerable<ValueDropdownItem> GetTerms()
	{
		var list = I2.Loc.LocalizationManager.GetTermsList(null);
		foreach (var item in list)
		{
			var path = item;
			// Example: "A/B/C" has two slashes and is shown as "A/B|C", while "A/B" keeps its
			// single slash. The stored value is always the unmodified term.
			if (path.Count(t => t == '/') > 1)
			{
				var lastIndex = path.LastIndexOf('/');
				if (lastIndex != -1)
				{
					// 替换最后一个 / 为 |
					path = path.Substring(0, lastIndex) + "|" + path.Substring(lastIndex + 1, path.Length - lastIndex - 1);
				}
			}
			yield return new ValueDropdownItem(path, item);
		}
	}
}
