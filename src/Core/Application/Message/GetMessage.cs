/*
 * Both lookups share one path: Get passes an empty parameter to GetMessageWithParam, which reads
 * the first matching row and fills its placeholder.
 */
using SoldeVex.PriveBex.Data.Access;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.PriveBex.Core.Application.Message
{
    /// <summary>
    /// Messages by code and language from the SMESSAGE table; "{0}" in a text takes the parameter.
    /// </summary>
    public class GetMessage
    {
        public static SolreraMessage Get(string code, string language)
        {
            return GetMessageWithParam(code, language, string.Empty);
        }

        public static SolreraMessage GetMessageWithParam(string code, string language, string param)
        {
            Dictionary<string, object> row = DatabaseFactory.Create().GetData("SMESSAGE", WhereClause.AllEqual("MessageCode", code, "LangID", language)).FirstOrDefault();

            SolreraMessage message = new SolreraMessage() { type = MessageType.Info };
            // When no row matches, a message still comes back, typed Info with empty text, so
            // callers never receive null.
            if (row != null)
            {
                // Every "{0}" is replaced, so "User {0} locked" with "demo" gives "User demo
                // locked".
                message.text = row["MessageText"].ToString().Replace("{0}", param);
            }
            return message;
        }
    }
}
