/*
 * Builds and caches one flat array of tag names, taken from the enum member names of every type
 * marked with ChannelTagAttribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreKit.InternalScheduler.Editor;

namespace CoreKit.Config
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class ChannelTagsGUIAttribute : Attribute
    {
        private static List<string> _tagsList;
        private static string[] _tags;

        public static string[] Tags
        {
            get
            {
                // A non-null _tagsList means the array is already built, so later reads skip the
                // type scan.
                if (_tagsList != null) return _tags;
                _tagsList = new List<string>();
                var types = ReflectionTools.GetAttributedClass<ChannelTagAttribute>();
                foreach (var item in types)
                {
                    _tagsList.AddRange(Enum.GetNames(item.Type));
                }
                _tags = _tagsList.ToArray();
                return _tags;
            }
        }

        public static int GetTagIndex(string tagString)
        {
            // Array.IndexOf gives -1 for an unknown name and the first position when two enums
            // share a name.
            return Array.IndexOf(Tags, tagString);
        }
    }
}
