/*
 * Collects log entries in an in-memory list; every Log, LogWarning and LogError overload funnels
 * into AddLog with its LogType and an optional string or int tag. Entries can be read back as
 * formatted lines, searched by message text or by either tag, or cleared. The list is never
 * trimmed, so it grows until ClearLog runs, and ShowLog does nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace BraroNia.Services.Core.Libs
{
    public class ConcreteLog : ILog
    {
        private List<LogData> logDatas = new List<LogData>();

        public void ShowLog(string data, LogType logType) { }

        public void Log(object data)
        {
            AddLog(data, LogType.Log);
        }

        public void Log(object data, string tag)
        {
            AddLog(data, LogType.Log, tag);
        }

        /// <summary>
        /// The int-tag overloads pass null as the string tag, unlike the others whose default is an
        /// empty string, so FindTagLog with "" does not find these entries.
        /// </summary>
        public void Log(object data, int tag)
        {
            AddLog(data, LogType.Log, null, tag);
        }

        public void LogWarning(object message)
        {
            AddLog(message, LogType.Warning);
        }

        public void LogWarning(object message, string tag)
        {
            AddLog(message, LogType.Warning, tag);
        }

        public void LogWarning(object message, int tag)
        {
            AddLog(message, LogType.Warning, null, tag);
        }

        public void LogError(object message)
        {
            AddLog(message, LogType.Error);
        }

        public void LogError(object message, string tag)
        {
            AddLog(message, LogType.Error, tag, -1);
        }

        public void LogError(object message, int tag)
        {
            AddLog(message, LogType.Error, null, tag);
        }

        /// <summary>
        /// Lines come out in insertion order, and each already ends with a newline from
        /// LogData.ToString.
        /// </summary>
        public string[] GetAllLog()
        {
            var strs = new string[logDatas.Count];
            var index = 0;
            foreach (var logData in logDatas)
            {
                strs[index] = logData.ToString();
                index++;
            }
            return strs;
        }

        public void ClearLog()
        {
            logDatas.Clear();
        }

        /// <summary>
        /// Convert.ToString turns null data into an empty string, so a stored message is never
        /// null.
        /// </summary>
        public void AddLog(object data, LogType logType, string tag1 = "", int tag2 = -1)
        {
            var message = Convert.ToString(data);
            var log = new LogData(message, logType, tag1, tag2);
            logDatas.Add(log);
        }

        public void ReadLog(string data)
        {
            var text = new StringBuilder();
            foreach (var logData in logDatas)
            {
                var line = logData.ToString();
                if (line.Contains(data))
                {
                    text.Append(line);
                }
            }
        }

        /// <summary>
        /// Matches ordinal, case-sensitive substrings of the raw message only, not the type, tags
        /// or time that ToString adds; result is an empty array when nothing matches.
        /// </summary>
        public bool FindLog(string keyword, out string[] result)
        {
            var tempList = new List<string>();

            foreach (var item in logDatas)
            {
                if (item.data.Contains(keyword))
                {
                    tempList.Add(item.ToString());
                }
            }
            result = tempList.ToArray();

            return result.Length > 0;
        }

        /// <summary>
        /// Uses ==, so a null tag finds the entries logged through the int-tag overloads.
        /// </summary>
        public bool FindTagLog(string tag, out string[] result)
        {
            var tempList = new List<string>();

            foreach (var item in logDatas)
            {
                if (item.Tag1 == tag)
                {
                    tempList.Add(item.ToString());
                }
            }
            result = tempList.ToArray();

            return result.Length > 0;
        }

        /// <summary>
        /// A tag of -1 matches every entry logged without an int tag.
        /// </summary>
        public bool FindTagLog(int tag, out string[] result)
        {
            var tempList = new List<string>();

            foreach (var item in logDatas)
            {
                if (item.Tag2 == tag)
                {
                    tempList.Add(item.ToString());
                }
            }
            result = tempList.ToArray();

            return result.Length > 0;
        }
    }
}
