namespace KTCommon.v1
{
    public enum OperationResult
    {
        Unknown,
        Error,
        NotFound,
        Terminate,
        Complete
    }

    /// <summary>
    /// What the server said of a request, besides its data.
    /// </summary>
    public class ResultInfo
    {
        public OperationResult OperationResult { get; set; }

        public string Message { get; set; }
    }
}
