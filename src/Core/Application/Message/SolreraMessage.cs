/*
 * A message's kind and its text, which starts empty rather than null.
 */
namespace SoldeVex.PriveBex.Core.Application.Message
{
    public class SolreraMessage
    {
        public MessageType type;
        public string text = string.Empty;
    }

    public enum MessageType
    {
        Error,
        Info,
        SessionExpired
    }
}
