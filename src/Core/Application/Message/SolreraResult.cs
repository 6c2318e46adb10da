namespace SoldeVex.PriveBex.Core.Application.Message
{
    /// <summary>
    /// The answer of a business call. A new result already holds an empty message.
    /// </summary>
    public class SolreraResult
    {
        public bool success;
        public SolreraMessage message = new SolreraMessage();
        public object data;
    }

    public class SolreraResult<T>
    {
        public bool success;
        public SolreraMessage message = new SolreraMessage();
        public T data;
    }
}
