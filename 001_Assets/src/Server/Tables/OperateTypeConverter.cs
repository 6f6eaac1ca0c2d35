/*
 * Parses OperateType names through a name table built lazily and matched case-sensitively. Null or
 * empty input defaults to OperateType.Add.
 */
using System;
using System.Collections.Generic;

public static class OperateTypeConverter
{
    private static Dictionary<string, OperateType> _cache;

    private static Dictionary<string, OperateType> cache
    {
        get
        {
            // Built once on first use and reused afterwards.
            if (_cache is {Count: > 0})
            {
                return _cache;
            }
            
            _cache = new Dictionary<string, OperateType>();
            var enumDataTable = Enum.GetValues(typeof(OperateType));
            foreach (var val in enumDataTable)
            {
                _cache.Add(val.ToString(), (OperateType)val);
            }

            return _cache;
        }
    }
    
    public static OperateType Convert(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return OperateType.Add;
        }

        // A name that is not an OperateType member makes the indexer throw KeyNotFoundException.
        var op = cache[value];
        return op;
    }
}
