/*
 * One stored log entry: level, string tag, int tag, message and a tick timestamp taken from
 * UnixTime.CurrentTime when constructed. ToString prints these on one newline-terminated line,
 * reading the ticks back through a DateTime.
 */
using System;
using UnityEngine;

namespace BraroNia.Services.Core.Libs
{
    [Serializable]
    public class LogData
    {
        public LogType logType;

        public string Tag1;

        public int Tag2;

        public string data;

        public long UnixTick;

        public LogData(string data, LogType logType = LogType.Log, string Tag1 = "", int Tag2 = -1)
        {
            this.logType = logType;
            this.Tag1 = Tag1;
            this.Tag2 = Tag2;
            this.data = data;
            UnixTick = UnixTime.CurrentTime.Ticks;
        }

        public override string ToString()
        {
            var date = new DateTime(UnixTick);
            return $"[{logType}] (Tag: {Tag1}) - (Tag: {Tag2}) : ({date}) {data}\n";
        }
    }
}
