namespace Evvilix.eShop.Web.Base.Http
{
    /// <summary>
    /// JSON answer of an action that reports whether it succeeded: {"Result": value}.
    /// </summary>
    public class Success<T>
    {
        public Success(T result)
        {
            Result = result;
        }

        public T Result { get; set; }
    }

    /// <summary>
    /// JSON answer of an action that reports whether it succeeded and hands back a value: {"Result": value, "Data": data}.
    /// </summary>
    public class Success<T1, T2> : Success<T1>
    {
        public Success(T1 result, T2 data) : base(result)
        {
            Data = data;
        }

        public T2 Data { get; set; }
    }
}
