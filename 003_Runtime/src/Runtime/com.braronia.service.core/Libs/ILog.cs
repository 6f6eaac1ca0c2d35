using UnityEngine;

namespace BraroNia.Services.Core.Libs
{
    /// <summary>
    /// SDK统一的输出日志的接口
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// 显示日志
        /// </summary>
        void ShowLog(string data, LogType logType);

        /// <summary>
        /// 打印输出一个通常的日志消息
        /// </summary>
        void Log(object data);

        /// <summary>
        /// 打印输出一个通常的日志消息
        /// </summary>
        /// <param name="data"></param>
        /// <param name="tag"></param>
        void Log(object data, string tag);

        /// <summary>
        /// 打印输出一个通常的日志消息
        /// </summary>
        /// <param name="data"></param>
        /// <param name="tag"></param>
        void Log(object data, int tag);

        /// <summary>
        /// 打印输出一个warning级别的警告日志消息
        /// </summary>
        void LogWarning(object message);

        /// <summary>
        /// 打印输出一个warning级别的警告日志消息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="tag"></param>
        void LogWarning(object message, string tag);

        /// <summary>
        /// 打印输出一个warning级别的警告日志消息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="tag"></param>
        void LogWarning(object message, int tag);

        /// <summary>
        /// 打印输出一个错误日志消息
        /// </summary>
        void LogError(object message);

        /// <summary>
        /// 打印输出一个错误日志消息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="tag"></param>
        void LogError(object message, string tag);

        /// <summary>
        /// 打印输出一个错误日志消息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="tag"></param>
        void LogError(object message, int tag);

        /// <summary>
        /// 获取整个日志
        /// </summary>
        /// <returns></returns>
        string[] GetAllLog();

        /// <summary>
        /// 清空日志
        /// </summary>
        void ClearLog();

        // 日志记录：LogType详细分类，Tag中文描述，Tag数字，Date时间
        /// <summary>
        /// 加入日志
        /// </summary>
        void AddLog(object data, LogType logType, string tag1 = "", int tag2 = -1);

        /// <summary>
        /// 查询日志
        /// </summary>
        void ReadLog(string data);

        /// <summary>
        /// 根据关键字搜索相应日志
        /// </summary>
        /// <returns></returns>
        bool FindLog(string keyword, out string[] result);

        /// <summary>
        /// 根据Tag1标签搜索相应日志
        /// </summary>
        /// <returns></returns>
        bool FindTagLog(string tag, out string[] result);

        /// <summary>
        /// 根据Tag2标签搜索相应日志
        /// </summary>
        /// <returns></returns>
        bool FindTagLog(int tag, out string[] result);
    }
}
