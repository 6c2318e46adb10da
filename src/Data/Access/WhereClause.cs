using System.Collections.Generic;

namespace SoldeVex.PriveBex.Data.Access
{
    /// <summary>
    /// One condition of a where-list. The range operators compare the target value with the field:
    /// GreaterThanEqual means TargetValue >= field and LessThanEqual means TargetValue <= field.
    /// </summary>
    public class WhereClause
    {
        public string FieldName { get; set; }
        public WhereClauseOperator Operator { get; set; }
        public object TargetValue { get; set; }

        /// <summary>
        /// A where-list of Equal conditions from field names and values, given in pairs.
        /// </summary>
        internal static List<WhereClause> AllEqual(params string[] fieldsAndValues)
        {
            List<WhereClause> where = new List<WhereClause>();
            for (int i = 0; i < fieldsAndValues.Length; i += 2)
            {
                where.Add(new WhereClause() { FieldName = fieldsAndValues[i], Operator = WhereClauseOperator.Equal, TargetValue = fieldsAndValues[i + 1] });
            }
            return where;
        }
    }

    public enum WhereClauseOperator
    {
        Equal,
        NotEqual,
        GreaterThanEqual,
        LessThanEqual
    }
}
