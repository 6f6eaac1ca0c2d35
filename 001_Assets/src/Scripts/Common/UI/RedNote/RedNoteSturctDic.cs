/*
 * Maps a notify name plus a parameter list to a stable key string. RedNoteStructDic keeps a list
 * of RedNoteKeyStruct entries for one notify name and searches it linearly. On a miss it creates
 * an entry, registers it with RedNoteMgr and returns its key, so equal inputs get the same string.
 */
using System.Collections.Generic;

public class RedNoteStructDic
{
    //红点翻译器
    public string TryGetKey(string notify, List<ulong> paramList)
    {
        string target = string.Empty;
        var keyList = _keyStructList;
        for (int i = keyList.Count, j = 0; j < i; ++j)
        {
            var keyStruct = keyList[j];

            if (keyStruct.IsSame(notify,paramList))
            {
                target = keyStruct.key;
                break;
            }
        }
        //当目标key不存在的时候创建
        if (string.IsNullOrEmpty(target)) 
        {
            var keyStruct = new RedNoteKeyStruct(notify,paramList);
            target = keyStruct.key;
            RedNoteMgr.instance.SetKeyConvertDic(target, keyStruct);
            keyList.Add(keyStruct);
        }
        return target;
    }
    private readonly List<RedNoteKeyStruct> _keyStructList = new List<RedNoteKeyStruct>();
}

public class RedNoteKeyStruct
{
    public string notify;
    public List<ulong> paramList;

    public RedNoteKeyStruct(string notify, List<ulong> paramList)
    {
        this.notify = notify;
        if (paramList != null)
        {
            this.paramList = new List<ulong>(paramList);
        }
        else
        {
            this.paramList = new List<ulong>();
        }
    }

    private string _key;

    /// <summary>
    /// Computed on first read through RedNoteMgr.GetKeyString and then cached.
    /// </summary>
    public string key
    {
        get
        {
            if (string.IsNullOrEmpty(_key))
            {
                _key = RedNoteMgr.GetKeyString(notify, paramList);
            }
            return _key;
        }
    }

    /// <summary>
    /// Null and empty lists compare equal. Otherwise the elements must match in order, so [1,2]
    /// differs from [2,1].
    /// </summary>
    public bool IsSame(string notify, List<ulong> paramList)
    {
        //类型都不一样
        if (notify != this.notify)
        {
            return false;
        }

        var paramA = paramList;
        var paramB = this.paramList;
        int countA = paramA?.Count ?? 0;
        int countB = paramB?.Count ?? 0;
        
        //参数n不一样
        if (countA != countB)
        {
            return false;
        }
        
        //参数n都为0
        if (countA == 0)
        {
            return true;
        }
        
        //tag id 参数对比
        for (int j = 0; j < countA; ++j)
        {
            if (paramA[j] != paramB[j])
            {
                return false;
            }
        }
        return true;
    }
}
