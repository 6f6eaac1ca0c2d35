/*
 * Keeps a per-tag freeze duration that doubles, or grows by any configured multiplier, each time a
 * caller asks it to grow, along with tunable settings per tag. It also offers two list helpers:
 * one takes the last N items, and one splits timestamps into bursts whose neighbours lie within a
 * set gap.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraroNia.Services.Accounts.Utils
{
    public static class FrequentCheckUtil
    {
        /// <summary>
        /// One set of limits per tag. In this file, only FreezeTime and Factorial are read, by
        /// GetFreezeTime.
        /// </summary>
        public struct FrequentCheckConfig
        {
            public float FreezeTime;
            public float Factorial;
            public int ThrottleMillSeconds;
            public int CheckLockCount;
            public int CacheCount;
        }

        private static Dictionary<string, FrequentCheckConfig> FrequentCheckConfigDic =
            new Dictionary<string, FrequentCheckConfig>
            {
                { "send", new FrequentCheckConfig
                    { Factorial = 2, FreezeTime = 30, ThrottleMillSeconds = 30000, CacheCount = 4, CheckLockCount = 3 }
                },
                { "confirm", new FrequentCheckConfig
                    { Factorial = 2, FreezeTime = 30, ThrottleMillSeconds = 30000, CacheCount = 4, CheckLockCount = 2 }
                },
                { "login", new FrequentCheckConfig
                    { Factorial = 2, FreezeTime = 30, ThrottleMillSeconds = 30000, CacheCount = 4, CheckLockCount = 2 }
                }
            };
        /// <summary>
        /// Holds the current freeze value per tag. A value of 0 means no escalation has happened
        /// yet.
        /// </summary>
        private static Dictionary<string, float> FreezeTimeDic = new Dictionary<string, float>
        {
            { "send", 0 },
            { "confirm", 0 },
            { "login", 0 }
        };

        /// <summary>
        /// Returns 0 for an unknown tag. With addFactorial set, a value of 0 jumps to the
        /// configured FreezeTime, and any other value is multiplied by Factorial. Example with the
        /// defaults: 0 goes to 30, then 60, then 120.
        /// </summary>
        public static float GetFreezeTime(string tag, bool addFactorial = false)
        {
            if (FreezeTimeDic.ContainsKey(tag))
            {
                if (addFactorial)
                {
                    float freezeTimeFactorial = FreezeTimeDic[tag] == 0
                        ? FrequentCheckConfigDic[tag].FreezeTime
                        : FrequentCheckConfigDic[tag].Factorial * FreezeTimeDic[tag];
                    // If the product is negative, for instance because of a negative Factorial,
                    // the value resets to the configured FreezeTime.
                    FreezeTimeDic[tag] =
                        freezeTimeFactorial < 0 ? FrequentCheckConfigDic[tag].FreezeTime : freezeTimeFactorial;
                }
                return FreezeTimeDic[tag];
            }

            return 0;
        }

        /// <summary>
        /// Overwrites both the current freeze value and the configuration for the tag. A tag not
        /// seen before is added, and GetFreezeTime then recognises it.
        /// </summary>
        public static void FreshFreezeTime(string tag, float freezeTime, float factorial,
            int millSeconds, int checkLockCount, int cache)
        {
            FreezeTimeDic[tag] = freezeTime;
            FrequentCheckConfigDic[tag] = new FrequentCheckConfig
            {
                FreezeTime = freezeTime,
                Factorial = factorial,
                ThrottleMillSeconds = millSeconds,
                CheckLockCount = checkLockCount,
                CacheCount = cache
            };
        }

        public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source, int N)
        {
            // The source is enumerated twice, once to count and once to skip. When N is at least
            // the count, nothing is skipped. Example: 5 items with N = 3 skips 2.
            return source.Skip(Math.Max(0, source.Count() - N));
        }

        /// <summary>
        /// Splits timestamps in list order into chunks. Each value is compared with the last value
        /// of the current chunk, so the chunks can chain: [0, 20000, 40000] with a gap of 30000
        /// forms one chunk, while [0, 100, 40000] gives [[0,100],[40000]]. A null list gives an
        /// empty result.
        /// </summary>
        public static List<List<long>> Throttle(this List<long> unixLongData, int millisecond)
        {
            List<List<long>> unixChunker = new List<List<long>>();
            if (unixLongData != null)
            {
                for (int i = 0; i < unixLongData.Count; i++)
                {
                    if (i == 0)
                    {
                        unixChunker.Add(new List<long> { unixLongData[i] });
                    }
                    else if (unixLongData[i] - unixChunker.Last().Last() <= millisecond)
                    {
                        unixChunker.Last().Add(unixLongData[i]);
                    }
                    else if (unixLongData[i] - unixChunker.Last().Last() > millisecond)
                    {
                        unixChunker.Add(new List<long> { unixLongData[i] });
                    }
                }
            }

            return unixChunker;
        }
    }
}
