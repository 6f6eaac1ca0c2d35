/*
 * Holds a channel string fixed at construction; Equals compares only that string, so the settable
 * Name plays no part in equality.
 */
using System;

namespace CoreKit.Config
{
    public class SdkChannel : IEquatable<SdkChannel>
    {
        private string channel;

        public SdkChannel(string channel)
        {
            this.channel = channel;
        }

        public string Name { get; set; }

        public bool Equals(SdkChannel other)
        {
            return other != null && this.channel == other.channel;
        }
    }
}
