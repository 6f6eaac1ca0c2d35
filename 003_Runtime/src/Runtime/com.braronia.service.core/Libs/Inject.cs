namespace BraroNia.Services.Core.Libs
{
    public interface Init
    {
        /// <summary>
        /// 标志着我们是不是设置了需要的参数
        /// </summary>
        /// <value><c>true</c> if this instance is init; otherwise, <c>false</c>.</value>
        bool IsInit { get; set; }

        /// <summary>
        /// 初始化，设置需要的参数
        /// </summary>
        /// <param name="data">Data.</param>
        void Init(params object[] data);
    }

    /// <summary>
    /// 为执行了一个具体类型的初始化的对象
    /// </summary>
    public interface InitEx<T>
    {
        /// <summary>
        /// 是不是初始化了
        /// </summary>
        /// <value><c>true</c> if this instance is init; otherwise, <c>false</c>.</value>
        bool IsInit { get; set; }

        /// <summary>
        /// 初始化的参数
        /// </summary>
        /// <param name="t">T.</param>
        /// <param name="force">If set to <c>true</c> force.</param>
        void Init(T t, bool force);
    }
    /// <summary>
    /// 为执行了两个具体类型的初始化的对象
    /// </summary>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    /// <typeparam name="U">The 2nd type parameter.</typeparam>
    public interface InitEx<T, U>
    {
        /// <summary>
        /// 是不是初始化了
        /// </summary>
        /// <value><c>true</c> if this instance is init; otherwise, <c>false</c>.</value>
        bool IsInit { get; set; }

        /// <summary>
        /// 初始化的参数
        /// </summary>
        /// <param name="t">T.</param>
        /// <param name="u">U.</param>
        /// <param name="force">If set to <c>true</c> force.</param>
        void Init(T t, U u, bool force = false);
    }

    /// <summary>
    /// 一旦被执行后，注入一个具体类型
    /// </summary>
    public interface Inject<T>
    {
        void Inject(T t);
    }

    /// <summary>
    /// 一旦执行后，注入2个类型的对象
    /// </summary>
    public interface Inject<T, U>
    {
        void Inject(T t, U u);
    }

    /// <summary>
    /// 一旦执行后，注入3个类型的对象
    /// </summary>
    public interface Inject<T, U, J>
    {
        void Inject(T t, U u, J j);
    }
}
