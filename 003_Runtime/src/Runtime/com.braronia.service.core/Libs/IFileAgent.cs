namespace BraroNia.Services.Core.Libs
{
    public interface IFileAgent
    {
        /// <value>
        /// Property <c>InternalPersistentPath</c> represent the persitent path for both android and ios.
        /// </value>
        string InternalPersistentPath { get; }

        /// <summary>
        /// 写一个文本文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="contents"></param>
        void WriteFile(string path, string contents);

        /// <summary>
        /// 读取一个文本文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        string ReadFile(string path);

        /// <summary>
        /// 写一个二进制文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="contents"></param>
        void WriteByte(string path, byte[] contents);

        /// <summary>
        /// 读取一个二进制文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        byte[] ReadByte(string path);

        /// <summary>
        /// 写一个对象文件
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="path"></param>
        /// <typeparam name="T"></typeparam>
        void WriteObject<T>(object obj, string path);

        /// <summary>
        /// 读取一个对象文件
        /// </summary>
        /// <param name="path"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T ReadObject<T>(string path);

        /// <summary>
        /// 文件存在
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        bool Exists(string path);

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="path"></param>
        void DeleteFile(string path);
    }
}
