/*
 * Loads each save type's singleton on first access. It starts from defaults built in code, reads
 * the ES3 save stored under the type's name, and uses the class's [Version] to choose whether to
 * keep the save or merge it. The current version is then stamped on the result and Resume runs.
 * Save writes the object back under the same key.
 */
using System;
using System.Reflection;

namespace Managers.Base
{
    /// <summary>存档数据结构的版本号, 存档版本较旧时用 AnalysisOldVersion 归并</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class VersionAttribute : Attribute
    {
        public readonly int version;

        public VersionAttribute(int version)
        {
            this.version = version;
        }
    }

    /// <summary>
    /// 存档单例: 第一次访问 instance 时由代码生成默认数据 (LoadFromCode), 再读 ES3 存档 (SaveEx, 键为类型名);
    /// 存档版本低于 [Version] 时交给 AnalysisOldVersion 归并, 最后调用 Resume. Save 写回存档.
    /// </summary>
    [Serializable]
    public abstract class ES3SingletonClass<T> where T : ES3SingletonClass<T>, new()
    {
        private static T _instance;

        /// <summary>存档时的数据版本</summary>
        public int version;

        private static string saveKey => typeof(T).Name;

        /// <summary>
        /// A class without [Version] counts as version 0.
        /// </summary>
        private static int currentVersion => typeof(T).GetCustomAttribute<VersionAttribute>()?.version ?? 0;

        /// <summary>设为 null 后下次访问重新读档</summary>
        public static T instance
        {
            get => _instance ??= Load();
            set => _instance = value;
        }

        private static T Load()
        {
            var fromCode = new T().LoadFromCode();
            // The read is skipped when the key does not exist, so a first run uses the code
            // defaults.
            var saved = SaveEx.KeyExists(saveKey) ? SaveEx.Load<T>(saveKey, null) : null;
            T result;
            // With [Version(3)], a save stamped 2 is merged through AnalysisOldVersion, while a
            // save stamped 3 or 4 is kept as it is.
            if (saved == null) result = fromCode;
            else if (saved.version < currentVersion) result = fromCode.AnalysisOldVersion(saved);
            else result = saved;
            result.version = currentVersion;
            // The instance is set before Resume, so code in Resume that reads instance gets this
            // object instead of starting another Load.
            _instance = result;
            result.Resume();
            return result;
        }

        /// <summary>代码里的默认数据</summary>
        protected internal virtual T LoadFromCode()
        {
            // By default the freshly constructed instance itself serves as the code defaults.
            return (T)this;
        }

        /// <summary>把旧版本存档归并到新数据上</summary>
        protected internal abstract T AnalysisOldVersion(T old = null);

        /// <summary>读档后触发</summary>
        public virtual void Resume()
        {
        }

        public void Save()
        {
            // The version stamped during Load is a public field of this object, so it is part of
            // what gets saved.
            SaveEx.Save(saveKey, (T)this);
        }
    }
}
