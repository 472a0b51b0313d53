namespace HomeCareLibrary.Core.JsonObjects
{
    // JSON wrappers of the service's answers: JavaScriptSerializer writes their public properties.
    public class DataWrapper<T>
    {
        public DataWrapper(T data) { Data = data; }
        public T Data { get; private set; }
    }

    public class ResultWrapper<T>
    {
        /// <summary>
        /// A feedback answer serialises as {"Result":"success"}, and that exact text is what the
        /// service log stores.
        /// </summary>
        public ResultWrapper(T result) { Result = result; }
        public T Result { get; private set; }
    }

    /// <summary>
    /// Property names become the JSON keys, e.g. {"EndOfResults":"yes","Data":[...]}. The ideas and
    /// tips answers put "yes" or "no" in EndOfResults.
    /// </summary>
    public class EndOfResultsWrapper<T1, T2>
    {
        public EndOfResultsWrapper(T1 endOfResults, T2 data) { EndOfResults = endOfResults; Data = data; }
        public T1 EndOfResults { get; private set; }
        public T2 Data { get; private set; }
    }
}
