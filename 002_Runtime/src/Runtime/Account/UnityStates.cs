/*
 * Persists privacy-consent flags and a string dictionary of SDK states in a JSON save file.
 * GetStates loads that file. When the file is missing, GetStates rebuilds the flags from older
 * encrypted key-value entries and writes the file at once. ClearStates wipes PlayerPrefs and the
 * file, then calls GetStates so a fresh file is written.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HSJ;
using UnityEngine;

namespace CoreKit.Config
{
    /// <summary>
    /// 持久化存储，保存用户是否已经同意隐私政策
    /// 以及各种SDK进行的持久化存储
    /// 一经设置，不要轻易改变自身字段名
    /// </summary>
    [Serializable]
    public class UnityStates
    {
        /// <summary>
        /// 先同意，再登录
        /// </summary>
        public bool NeedAgreePrivatePolicy;

        /// <summary>
        /// 统一格式，忽略大小写
        /// 首字最好为大些，首字小写后期合并存在风险
        /// </summary>
        public bool HasAgreePrivatePolicy;

        public Dictionary<string, string> States;

        private static readonly string SavePath = "DataCache/States.sav";

        public void SaveStates()
        {
            var stateCode = JsonUtility.ToJson(this);
            stateCode.SaveFile(UnityStates.SavePath, true);
        }

        public void ClearStates()
        {
            // Finds PlayerPrefs.DeleteAll by reflection across public and non-public static
            // methods; if the lookup returns null, the null-conditional call does nothing.
            var method = typeof(PlayerPrefs).GetMethod("DeleteAll",
                BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public);
            method?.Invoke(null, null);
            
            "DataCache/States.sav".DeleteFile();

            // The returned object is discarded; the call is made for its side effect of writing a
            // new save file now that the old one is gone. This instance's fields are not reset.
            UnityStates.GetStates();
        }

        /// <summary>
        /// The app identifier is the key used to decrypt the older stored values.
        /// </summary>
        private static string SecretKey
        {
            get
            {
                return $"{Application.identifier}";
            }
        }

        public static UnityStates GetStates()
        {
            var states = new UnityStates();
            try
            {
                if (UnityStates.SavePath.FileExists())
                {
                    //新加密方式
                    var json = UnityStates.SavePath.ReadFile();
                    states = JsonUtility.FromJson<UnityStates>(json) ?? new UnityStates();
                }
                else
                {
                    //保护旧存档策略
                    if (CE.GetKeyValue("NeedAgreePrivatePolicy") != null)
                    {
                        var decryption = new AesDecryption(UnityStates.SecretKey);
                        var decode = decryption.Decode(CE.GetKeyValue("NeedAgreePrivatePolicy"));
                        // The decrypted text must be an integer: 1 sets the flag and any other
                        // number clears it. Non-numeric text throws and lands in the catch.
                        var retain = Convert.ToInt32(decode);
                        states.NeedAgreePrivatePolicy = (retain == 1);
                    }

                    if (CE.GetKeyValue("HasAgreePrivatePolicy") != null)
                    {
                        var decryption = new AesDecryption(UnityStates.SecretKey);
                        var decodeStr = decryption.Decode(CE.GetKeyValue("HasAgreePrivatePolicy"));
                        var retain = Convert.ToInt32(decodeStr);
                        states.HasAgreePrivatePolicy = (retain == 1);
                    }
                }

                // Reached on first run or when the loaded data had no States; the empty dictionary
                // is saved at once, so the next call takes the file branch.
                if (states.States == null)
                {
                    states.States = new Dictionary<string, string>();
                    //保存新存档方式
                    states.SaveStates();
                }
            }
            catch (Exception e)
            {
                // Even after a failure the method returns states, which can still be the default
                // instance with States null.
                C.LogError($"读取本地档失败 => filePath: {SavePath}; msg: {e.Message}; {e.StackTrace}");
            }

            return states;
        }
    }
}
