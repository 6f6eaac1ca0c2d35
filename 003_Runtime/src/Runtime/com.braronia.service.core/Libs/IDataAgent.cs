namespace BraroNia.Services.Core.Libs
{
    public interface IDataAgent
    {
        /// <summary>
        /// 检测本地数据里是否存在key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        bool HasKey(string key);

        /// <summary>
        /// 设置本地数据整形key键
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        void SetInt(string key, int value);

        /// <summary>
        /// 获得本地数据的整数key
        /// </summary>
        /// <returns>The int.</returns>
        /// <param name="key">Key.</param>
        /// <param name="default_value">Default value.</param>
        int GetInt(string key, int default_value);

        /// <summary>
        /// 设置本地数据字符串key
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        void SetString(string key, string value);

        /// <summary>
        /// 获得本地数据的字符串key
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="key">Key.</param>
        /// <param name="default_value">Default value.</param>
        string GetString(string key, string default_value);

        /// <summary>
        /// 设置本地数据浮点key
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        void SetFloat(string key, float value);

        /// <summary>
        /// 获得本地数据的浮点key
        /// </summary>
        /// <returns>The float.</returns>
        /// <param name="key">Key.</param>
        /// <param name="default_value">Default value.</param>
        float GetFloat(string key, float default_value);

        /// <summary>
        /// 读取本地数据的json对象
        /// </summary>
        /// <returns>The object.</returns>
        /// <param name="key">Key.</param>
        T GetObject<T>(string key);

        /// <summary>
        /// 储存本地数据的对象
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="t">Object.</param>
        void SetObject<T>(string key, T t);

        /// <summary>
        /// 从本地数据中删除记录
        /// </summary>
        /// <param name="key">Key.</param>
        void DeleteKey(string key);

        /// <summary>
        /// 手调数据的保存
        /// </summary>
        void Save();

        /// <summary>
        /// 删除本地记录
        /// </summary>
        void DeleteData();
    }
}
