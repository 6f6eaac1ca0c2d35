/*
 * Maps EqualMode names to enum values through a name table built lazily and matched
 * case-sensitively. Null or empty input falls back to TidKey.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// ServerItem and ItemAction use it to merge same items
/// </summary>
public static class EqualModeConverter
{
    private static Dictionary<string, EqualMode> _cache;

    private static Dictionary<string, EqualMode> cache
    {
        get
        {
            // The table is filled on first access and reused afterwards.
            if (_cache is {Count: > 0})
            {
                return _cache;
            }
            
            _cache = new Dictionary<string, EqualMode>();
            var enumDataTable = Enum.GetValues(typeof(EqualMode));
            foreach (var val in enumDataTable)
            {
                _cache.Add(val.ToString(), (EqualMode)val);
            }

            return _cache;
        }
    }
    
    public static EqualMode Convert(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return EqualMode.TidKey;
        }

        // A name that is not an EqualMode member makes the dictionary indexer throw
        // KeyNotFoundException.
        var op = cache[value];
        return op;
    }
}
