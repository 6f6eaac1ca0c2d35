/// <summary>
/// Extension methods on GenericsDict that insert or update a key: AddOrEdit overwrites an existing
/// value, and the AddOrPlus overloads add the given int or long amount to it. Both use the indexer
/// for existing keys and Add for new ones.
/// </summary>
public static class DictExtension
{
    public static void AddOrEdit<TKey,TValue>(this GenericsDict<TKey,TValue> dict,TKey key,TValue value)
    {
        if (dict.TryGetValue(key, out var _))
        {
            dict[key] = value;
        }
        else
        {
            dict.Add(key,value);
        }
    }

    public static void AddOrPlus<TKey>(this GenericsDict<TKey,int> dict,TKey key,int value)
    {
        if (dict.TryGetValue(key, out var old))
        {
            dict[key] = old + value;
        }
        else
        {
            dict.Add(key,value);
        }
    }
    
    public static void AddOrPlus<TKey>(this GenericsDict<TKey,long> dict,TKey key,long value)
    {
        if (dict.TryGetValue(key, out var old))
        {
            dict[key] = old + value;
        }
        else
        {
            dict.Add(key,value);
        }
    }
}
