/*
 * Turns game enum values and plain string keys into localized names and descriptions. Each enum
 * overload builds a translation term from the value's enum type and caches it. It then passes that
 * term to Lang.T and caches the result as well, so after the first call a lookup is a dictionary
 * hit. String keys take the same path, with terms under a Detail prefix and their own caches.
 * Clear empties only the translated-text caches, so the next Name or Info call translates again
 * while the built terms are reused.
 */
using System;
using System.Collections.Generic;
using Framework.Language;

public static class DetailUtils
{
    /// <summary>
    /// Keys are boxed enums, and Enum equality compares both type and value, so two enum types that
    /// share an underlying number never collide.
    /// </summary>
    private static readonly Dictionary<Enum, string> _names = new();
    private static readonly Dictionary<Enum, string> _infos = new();
    private static readonly Dictionary<Enum, string> _nameTerms = new();
    private static readonly Dictionary<Enum, string> _infoTerms = new();

    /// <summary>
    /// The four term caches are kept because terms are built only from the key and never from Lang.
    /// </summary>
    public static void Clear()
    {
        _names.Clear();
        _infos.Clear();
        _dNames.Clear();
        _dInfos.Clear();
    }

    public static string Name(Enum target)
    {
        // Null returns empty without touching any cache.
        if (target == null)
        {
            return string.Empty;
        }

        if (_names.TryGetValue(target, out var name))
        {
            return name;
        }

        // An enum type with no case in GetNameTerm gets an empty term, and whatever Lang.T returns
        // for it is cached like any other name.
        name = Lang.T(NameTerm(target));
        _names[target] = name;
        return name;
    }

    public static string Info(Enum target)
    {
        if (target == null)
        {
            return string.Empty;
        }

        if (_infos.TryGetValue(target, out var info))
        {
            return info;
        }

        info = Lang.T(InfoTerm(target));
        
        // Only a buff whose plain description translated to a non-empty string gets the text from
        // the live buff object.
        if (!string.IsNullOrEmpty(info))
        {
            if (target is EBuffId buffId)
            {
                var buff = BuffManager.Instance.GetBuffById(buffId);
                // If GetTranslatedInfo throws, the error is logged and info keeps the Lang.T text,
                // which is then cached.
                try
                {
                    if (buff != null)
                    {
                        info = buff.GetTranslatedInfo();
                    }
                }
                catch (Exception e)
                {
                    Builtin.Log.Debugger.Error($"{buffId} {info} {e}");
                }
            }
        }

        // Cached even when empty or when the buff lookup failed, so a buff's info is computed once
        // until Clear.
        _infos[target] = info;

        return info;
    }
    
    public static (string name, string info) NameInfo(Enum target)
    {
        return (Name(target), Info(target));
    }

    public static string NameTerm(Enum target)
    {
        if (target == null)
        {
            return string.Empty;
        }

        if (_nameTerms.TryGetValue(target, out var term))
        {
            return term;
        }

        term = GetNameTerm(target);
        _nameTerms[target] = term;
        return term;
    }

    public static string InfoTerm(Enum target)
    {
        if (target == null)
        {
            return string.Empty;
        }

        if (_infoTerms.TryGetValue(target, out var term))
        {
            return term;
        }

        term = GetInfoTerm(target);
        _infoTerms[target] = term;

        return term;
    }

    public static (string name, string info) NameInfoTerm(Enum target)
    {
        return (NameTerm(target), InfoTerm(target));
    }
    

    /// <summary>
    /// Example: for an EBuffId member named X the term is Buff/X/BuffName, since an enum in an
    /// interpolated string prints its member name. ETeamSkin shares the ETeamId prefix, followed by
    /// the team id and then the skin string.
    /// </summary>
    private static string GetNameTerm(Enum target)
    {
        switch (target)
        {
            case EPropId propId:
                return $"{ETranslateType.Prop}/{propId}/{ETranslateType.PropName}";
            case ETeamId teamId:
                return $"{ETranslateType.ETeamId}/{teamId}";
            case EBuffId buffId:
                return $"{ETranslateType.Buff}/{buffId}/{ETranslateType.BuffName}";
            case ETeamSkin skin:
                return $"{ETranslateType.ETeamId}/{skin.ToTeamId()}/{skin.ToSkinString()}";
            case EScene eScene:
                return $"{ETranslateType.EScene}/{eScene}";
            case ESkillId skillId:
                return $"{ETranslateType.Skill}/{skillId}/{ETranslateType.SkillName}";
            case EAchievement achievement:
                return $"{ETranslateType.Achievement}/{achievement}/name";
            default:
                return string.Empty;
        }
    }
    
    
    

    /// <summary>
    /// Unlike the name term, the team info term puts a literal info segment before the id.
    /// ETeamSkin and EScene have no case here, so their info terms are empty.
    /// </summary>
    private static string GetInfoTerm(Enum target)
    {
        switch (target)
        {
            case EPropId propId:
                return $"{ETranslateType.Prop}/{propId}/{ETranslateType.PropInfo}";
            case ETeamId teamId:
                return $"{ETranslateType.ETeamId}/info/{teamId}";
            case EBuffId buffId:
                return $"{ETranslateType.Buff}/{buffId}/{ETranslateType.BuffInfo}";
            case ESkillId skillId:
                return $"{ETranslateType.Skill}/{skillId}/{ETranslateType.SkillInfo}";
            case EAchievement achievement:
                return $"{ETranslateType.Achievement}/{achievement}/info";
            default:
                return string.Empty;
        }
    }

    private static readonly Dictionary<string, string> _dNames = new();
    private static readonly Dictionary<string, string> _dInfos = new();
    private static readonly Dictionary<string, string> _dNameTerms = new();
    private static readonly Dictionary<string, string> _dInfoTerms = new();

  
    public static string Name(string target)
    {
        // target must not be null, because a Dictionary lookup throws on a null key and these
        // overloads have no null guard.
        if (_dNames.TryGetValue(target, out var name))
        {
            return name;
        }

        name = Lang.T(NameTerm(target));
        _dNames[target] = name;
        return name;
    }

    public static string Info(string target)
    {
        if (_dInfos.TryGetValue(target, out var info))
        {
            return info;
        }

        info = Lang.T(InfoTerm(target));
        _dInfos[target] = info;
        return info;
    }

    public static (string name, string info) NameInfo(string target)
    {
        return (Name(target), Info(target));
    }

    public static string NameTerm(string target)
    {
        if (_dNameTerms.TryGetValue(target, out var term))
        {
            return term;
        }

        // Example: key Foo gives Detail/Foo, and its info term is Detail/Foo/info.
        term = $"Detail/{target}";
        _dNameTerms[target] = term;
        return term;
    }

    public static string InfoTerm(string target)
    {
        if (_dInfoTerms.TryGetValue(target, out var term))
        {
            return term;
        }

        term = $"Detail/{target}/info";
        _dInfoTerms[target] = term;

        return term;
    }

    public static (string name, string info) NameInfoTerm(string target)
    {
        return (NameTerm(target), InfoTerm(target));
    }

   
}
