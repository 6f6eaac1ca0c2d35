namespace BraroNia.Services.Core.Libs
{
    public interface IJson
    {
        /// <summary>
        /// 对象编码为json字符串
        /// </summary>
        /// <param name="data"></param>
        /// <param name="isPretty"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        string ToJson<T>(object data, bool isPretty = false);

        /// <summary>
        /// 解析json字符串
        /// </summary>
        /// <param name="json"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T ParseJson<T>(string json);

        /// <summary>
        /// 保存JSON到一个文件
        /// </summary>
        /// <param name="filePath"></param>
        void SaveJson(object obj, string filePath, bool isPretty = false);

        /// <summary>
        /// 从一个文件加载json
        /// </summary>
        /// <param name="filePath"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T LoadJson<T>(string filePath);
    }
}
