/*
 * Extension helpers for lists, sets and dictionaries. They cover insert-or-keep and
 * insert-or-replace, additive counters, nearest-key lookups, random picks and shuffles, weighted
 * sampling without repeats, removals from either end, and subset enumeration. Random choices use
 * UnityEngine.Random unless a System.Random instance is passed in. RandomItems and the exclude
 * variants work on copies and leave the source list as it was, while RemoveRandom, RemoveRandoms,
 * RemoveItemsAhead, RemoveFirst and RemoveLast change the list they are given.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;


public static class ShuffleListExtensions
{
	/// <summary>
	/// 克隆字典并且克隆其值
	/// </summary>
	public static Dictionary<TK,TV> CloneDictionaryCloningValues<TK,TV>(Dictionary<TK,TV> original) where TV:ICloneable
	{
		// Keeps the original comparer and presizes the result. Keys are shared, and each value is
		// replaced by its own Clone result.
		Dictionary<TK,TV> ret = new Dictionary<TK,TV>(original.Count,original.Comparer);
		foreach (KeyValuePair<TK, TV> entry in original)
		{
			ret.Add(entry.Key, (TV)entry.Value.Clone());
		}
		return ret;
	}

	public static T AddOrDiscard<T>(this List<T> list, Func<T,bool> match, Func<T> defaultValueGetter)
	{
		// FirstOrDefault yields default(T) on a miss, so the null test can only take the add
		// branch for reference or nullable T. A matched element that is itself null also leads to
		// an add.
		var find = list.FirstOrDefault(match);
		if (find is null)
		{
			find = defaultValueGetter();
			list.Add(find);
		}
		return find;
	}

	public static T AddOrEdit<T>(this List<T> list, Predicate<T> match, Func<T> defaultValueGetter)
	{
		// defaultValueGetter is called exactly once in either branch. When a match exists, its
		// slot is overwritten by the new value.
		var index = list.FindIndex(match);
		if (index == -1)
		{
			var find = defaultValueGetter();
			list.Add(find);
			return find;
		}

		list[index] = defaultValueGetter();
		return list[index];
	}

	public static bool AddOrDiscard<T>(this List<T> list, T value)
	{
		if (list.Contains(value))
		{
			return false;
		}
		list.Add(value);
		return true;
	}

	public static bool AddOrDiscard<TK, TV>(this IDictionary<TK, TV> dict, TK key, TV value)
	{
		// TryAdd leaves an existing value untouched and returns false for a key that is already
		// present.
		return dict.TryAdd(key,value);
	}

	public static void AddOrEdit<TK, TV>(this IDictionary<TK, TV> dict, TK key, TV value)
	{
		dict[key] = value;
	}

	public static void AddOrPlus<TK>(this IDictionary<TK, int> dict, TK key, int value)
	{
		// For example, with {a:3}, AddOrPlus(a, 2) gives 5, and a missing key b is stored as 2.
		if (!dict.TryAdd(key,value))
		{
			dict[key]+=value;
		}
	}

	public static void AddOrEdit<TK, TV>(this IDictionary<TK, TV> dict, IList<TK> keyList, TV value)
	{
		foreach (var key in keyList)
		{
			AddOrEdit(dict,key, value);
		}
	}

	public static bool TryRemove<TK,TV>(this IDictionary<TK, TV> dict, TK key)
	{
		// The null check returns false instead of passing a null key to ContainsKey.
		if (key != null && dict.ContainsKey(key))
		{
			dict.Remove(key);
			return true;
		}
		return false;
	}

	public static TV TryGet<TK,TV>(this IDictionary<TK, TV> dict, TK key)
	{
		// A missing key and a stored default value both return default.
		return dict.TryGetValue(key, out TV value) ? value : default;
	}

	public static KeyValuePair<TK,TV> RemoveRandom<TK,TV>(this IDictionary<TK, TV> dict)
	{
		if (dict.Count <= 0) return default;
		// The integer Random.Range excludes its max, so the index is in 0..Count-1 and is resolved
		// in the dictionary's enumeration order.
		var randomIndex = UnityEngine.Random.Range(0, dict.Count);
		var element = dict.ElementAtOrDefault(randomIndex);
		dict.Remove(element.Key);
		return element;
	}

	public static KeyValuePair<TK,TV> RandomItem<TK,TV>(this IDictionary<TK, TV> dict)
	{
		if (dict.Count <= 0) return default;
		var randomIndex = UnityEngine.Random.Range(0, dict.Count);
		var element = dict.ElementAtOrDefault(randomIndex);
		return element;
	}

	/// <summary>
	/// 字典使用剩余方法，从字典中找出一个key最接近但不大于目标key的值
	/// </summary>
	public static TV LastAvailItem<TV>(this IDictionary<int, TV> dict, int key)
	{
		var result = default(TV);
		// Tracks the largest key not above the target. With {1:a, 5:b, 10:c} and key 7, only keys
		// 1 and 5 qualify, so b wins. Keys below -1111 are never chosen, and with no qualifying
		// key the result is default.
		var diff = (-1111);
		foreach (var pair in dict)
		{
			if(key>=pair.Key && pair.Key >= diff)
			{
				result = pair.Value;
				diff = pair.Key;
			}
		}
		return result;
	}

	/// <summary>
	/// 字典使用剩余方法，从字典中找出一个key最接近但不大于目标key的值
	/// </summary>
	public static KeyValuePair<int,TV> LastAvailPair<TV>(this IDictionary<int, TV> dict, int key)
	{
		var result = default(KeyValuePair<int,TV>);
		var diff = (-1111);
		foreach (var pair in dict)
		{
			if(key>=pair.Key && pair.Key >= diff)
			{
				result = pair;
				diff = pair.Key;
			}
		}
		return result;
	}

	/// <summary>
	/// 字典使用剩余方法，从字典中找出一个key最接近但不小于目标key的值
	/// </summary>
	public static KeyValuePair<int,TV> NextAvailPair<TV>(this IDictionary<int, TV> dict, int key)
	{
		var result = default(KeyValuePair<int,TV>);
		// Mirror of LastAvailPair: tracks the smallest key not below the target, so key 7 in {1,
		// 5, 10} yields 10. Keys above 9999 are never chosen, and with no qualifying key a default
		// pair with key 0 comes back.
		var diff = 9999;
		foreach (var pair in dict)
		{
			if(key<=pair.Key && pair.Key <= diff)
			{
				result = pair;
				diff = pair.Key;
			}
		}
		return result;
	}

	public static int RemoveAll<TK,TV>(this IDictionary<TK, TV> dictionary, Predicate<TK> match)
	{
		if (dictionary == null || match == null)
			return 0;
		// The matching keys are copied with ToList before anything is removed, so the dictionary
		// is not changed while its Keys are being enumerated.
		var filterKeys = dictionary.Keys.Where(k => match(k)).ToList();
		if (filterKeys.Count > 0)
		{
			foreach (var key in filterKeys)
			{
				dictionary.Remove(key);
			}
		}
		return filterKeys.Count;
	}

	public static void RenameKey<TK, TV>(this IDictionary<TK, TV> dic,
		TK fromKey, TK toKey)
	{
		// The indexer throws if fromKey is missing, and an existing toKey is overwritten.
		TV value = dic[fromKey];
		dic.Remove(fromKey);
		dic[toKey] = value;
	}

	public static void Shuffle<T>(this IList<T> list,System.Random randomInstance = null)
	{
		var n = list.Count;
		// Fisher–Yates: n walks down from Count-1, and each slot swaps with a random k in [0, n];
		// both random sources exclude the upper bound, hence n+1.
		while (n > 1)
		{
			n--;
			var k = randomInstance==null?UnityEngine.Random.Range(0,n+1):randomInstance.Next(0, n + 1);
			(list[k], list[n]) = (list[n], list[k]);
		}
	}

	public static void Shuffle<T>(this IList<T> list, int beginIndex, int endIndex)
	{
		// Shuffles the inclusive range from beginIndex to endIndex. For example, begin 2 and end 5
		// visit n = 5, 4, 3 with k drawn from [2, n].
		var n = endIndex + 1;
		while (n > beginIndex + 1)
		{
			n--;
			var k = UnityEngine.Random.Range(beginIndex,n+1);
			(list[k], list[n]) = (list[n], list[k]);
		}
	}

	public static T RandomItem<T>(this IList<T> list, System.Random randomInstance = null)
	{
		// The index is drawn even for an empty list, but it is only used when Count > 0.
		var randomIndex =randomInstance==null? UnityEngine.Random.Range(0, list.Count):randomInstance.Next(0, list.Count);
		return list.Count >0 ? list[randomIndex] : default(T);
	}

	public static T RandomItem<T>(this ISet<T> set)
	{
		if (set.Count <= 0) return default;
		var randomIndex = UnityEngine.Random.Range(0, set.Count);
		// Copies the set to a list on every call in order to index it.
		return set.ToList()[randomIndex];
	}

	public static T RandomItemExcludeElement<T>(this IList<T> list, T excludeElement)
	{
		if (list.Count <= 0) return default;
		// A single element is returned even if it equals excludeElement. Remove drops only the
		// first equal element, so duplicates of it can still be picked.
		if (list.Count <= 1) return list[0];
		var newList = list.ToList();
		newList.Remove(excludeElement);
		var randomIndex = UnityEngine.Random.Range(0, newList.Count);
		return newList[randomIndex];
	}

	public static T RandomItemExcludeElement<T>(this IList<T> list, Predicate<T> match)
	{
		if (list.Count <= 0) return default;
		var newList = list.ToList();
		// Returns default when every element matches the predicate.
		newList.RemoveAll(match);
		if (newList.Count == 0)
		{
			return default;
		}
		var randomIndex = UnityEngine.Random.Range(0, newList.Count);
		return newList[randomIndex];
	}

	public static List<T> RandomItems<T>(this IList<T> list, int num,bool matchNum = false)
	{
		var result = new List<T>();
		// With matchNum and num ≥ Count, all items are returned shuffled and then padded with
		// random repeats. For example, 3 items with num 5 give 3 shuffled items plus 2 repeated
		// picks.
		if (num >= list.Count & matchNum)
		{
			result = list.ToList();
			result.Shuffle();
			while (result.Count != num)
			{
				result.Add(list.RandomItem());
			}
			return result;
		}
		// Without matchNum, asking for more items than exist returns every item, shuffled, so the
		// result may be shorter than num.
		if (num >= list.Count)
		{
			result = list.ToList();
			result.Shuffle();
			return result;
		}
		else
		{
			var indexes = new List<int>();
			for (var i = 0; i < list.Count; i++)
			{
				indexes.Add(i);
			}
			indexes.Shuffle();
			// Drops the first Count-num shuffled indexes, which leaves num distinct random
			// indexes. For example, Count 5 with num 2 removes 3 indexes and keeps 2.
			indexes.RemoveRange(0,list.Count - num);
			foreach (int index in indexes)
			{
				result.Add(list[index]);
			}
			return result;
		}
	}	
	
	public static List<T> RandomItems<T>(this IList<T> list, int num,System.Random randomInstance)
	{
		var result = new List<T>();
		if (num >= list.Count)
		{
			result = list.ToList();
			result.Shuffle(randomInstance);
			return result;
		}
		else
		{
			var indexes = new List<int>();
			for (var i = 0; i < list.Count; i++)
			{
				indexes.Add(i);
			}
			indexes.Shuffle(randomInstance);
			indexes.RemoveRange(0,list.Count - num);
			foreach (int index in indexes)
			{
				result.Add(list[index]);
			}
			return result;
		}
	}
	
	public static List<T> RandomItemsByWeight<T>(this IList<T> list, int num,IList<float> weights,System.Random randomInstance = null)
	{
		// Extra weights abort the call. With fewer weights than items, only the first
		// weights.Count items can ever be picked, because selection walks weightss.
		if (weights.Count > list.Count)
		{
			Debug.LogError("weights list length error");
			return null;
		}
		
       if (weights.Count < list.Count)
		{
			Debug.LogWarning("weights list length not match origin list");
		}

		var result = new List<T>();
		var sum = weights.Sum();
		var indexes = new List<int>();
        var weightss = new List<float>();
        for (var j = 0; j < weights.Count; j++)
        {
            weightss.Add(weights[j]);
        }
		for (var i = 0; i < list.Count; i++)
		{
			indexes.Add(i);
		}

		for (var i = 0; i < num; i++)
		{
			if (weightss.Count == 0)
				break;
			var tempSum = 0f;
			var index = 0;
			float randomRate = 0;
			if (randomInstance != null)
			{
				randomRate = (float)randomInstance.NextDouble() * sum;			
			}
			else
			{
				randomRate = UnityEngine.Random.Range(0f, sum);								
			}
			// Cumulative scan. With weights [1, 3, 6], sum 10 and a roll of 2.5, tempSum reaches 1
			// and then 4, which covers the roll, so index 1 is picked. The last index is taken
			// without a test when the earlier sums fall short.
			while (index < weightss.Count - 1)
			{
				tempSum += weightss[index];
				if (randomRate <= tempSum)
					break;
				index++;
			}
			// Removing the picked weight and index, and lowering sum, keeps later rolls in range
			// and prevents repeats.
			sum -= weightss[index];
			result.Add(list[indexes[index]]);
			indexes.RemoveAt(index);
			weightss.RemoveAt(index);
		}
		return result;
	}

	public static List<T> RandomItemsExcludeElement<T>(this IList<T> list, Predicate<T> match,int num)
	{
		// An empty source returns an empty copy, not the same list.
		if (list.Count <= 0) return list.ToList();
		var newList = list.ToList();
		newList.RemoveAll(match);
		return RandomItems(newList, num);
	}

	public static T RemoveRandom<T>(this IList<T> list)
	{
		if (list.Count <= 0) return default;
		var randomIndex = UnityEngine.Random.Range(0, list.Count);
		var temp = list[randomIndex];
		list.RemoveAt(randomIndex);
		return temp;
	}

	public static IList<T> RemoveRandoms<T>(this IList<T> list,int num)
	{
		var result = new List<T>();
		// num is clamped, so asking for more than Count empties the list.
		if (num > list.Count)
		{
			num = list.Count;
		}
		
		for (int i = 0; i < num; i++)
		{
			result.Add(list.RemoveRandom());
		}

		return result;
	}
	
	public static IList<T> RemoveItemsAhead<T>(this IList<T> list, int num)
	{
		var result = new List<T>();
		if (num > list.Count)
		{
			num = list.Count;
		}
		
		for (int i = 0; i < num; i++)
		{
			// Each pass takes and removes the current head, so the items come out in their
			// original order.
			result.Add(list[0]);
			list.RemoveAt(0);
		}

		return result;
	}

	public static T RemoveFirst<T>(this IList<T> list)
	{
		if (list.Count <= 0) return default;
		var item = list.First();
		list.RemoveAt(0);
		return item;
	}

	public static T RemoveLast<T>(this IList<T> list)
	{
		if (list.Count <= 0) return default;
		var item = list.Last();
		list.RemoveAt(list.Count-1);
		return item;
	}

	/// <summary>
	/// 交换两个下标的元素
	/// </summary>
	public static IList<T> Swap<T>(this IList<T> list, int indexA, int indexB)
	{
		(list[indexA], list[indexB]) = (list[indexB], list[indexA]);
		return list;
	}

	/// <summary>
	/// 添加某个物品N次
	/// </summary>
	public static IList<T> Add<T>(this IList<T> list, T item, int count)
	{
		for (int i = 0; i < count; i++)
		{
			list.Add(item);
		}
		return list;
	}

	public static IList<T> AddNew<T>(this IList<T> list, T item)
	{
		if(list == null)
			return list;
		if(!list.Contains(item))
			list.Add(item);
		return list;
	}

	public static List<int> AddNums(this List<int> list, int num)
	{
		// Appends the value num, num times; for example, AddNums(3) appends 3, 3, 3.
		for (var i = 0; i < num; i++) { list.Add(num); }
		return list;
	}

	public static IList<T> TryRemove<T>(this IList<T> list, T item)
	{
		// Only the first equal element is removed.
		if (list.Contains(item))
			list.Remove(item);
		return list;
	}
	
	/// <summary>
	/// 判断列表A是否含有列表B的所有元素，顺序可以不一致 
	/// </summary>
	public static bool ContainsAllItems<T>(this List<T> a, List<T> b)
	{
		// Except uses set semantics, so duplicates in b are ignored; [1, 1] counts as contained in
		// [1].
		return !b.Except(a).Any();
	}

	/// <summary>
	/// 判断列表内部是否完全一致，顺序必须一致
	/// </summary>
	public static bool Identical<T>(this List<T> a, List<T> b)
	{
		if (b.Count != a.Count)
		{
			return false;
		}

		for (int i = 0; i < a.Count; i++)
		{
			if (!b[i].Equals(a[i]))
			{
				return false;
			}
		}

		return true;
		
	}

	/// <summary>
	/// 获取列表的全部组合
	/// </summary>
	public static List<List<T>> GetAllCombos<T>(this List<T> list)
	{
		// There are 2^n - 1 non-empty subsets. Bit j of i selects list[j], so [a, b] gives i=1
		// [a], i=2 [b], i=3 [a, b].
		var listSize = (int)Math.Pow(2, list.Count)-1;
		var listCollection = new List<List<T>> ();

		if (list.Count <= 0)
			return listCollection;

		for (var i = 1; i < listSize+1; i++)
		{
			listCollection.Add(new List<T>());
			for (var j = 0; j < list.Count; j++)
			{
				if ((i >> j) % 2 != 0)
				{
					listCollection.Last().Add(list[j]);
				}
			}
		}

		return listCollection;
	}
}
