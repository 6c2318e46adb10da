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
    }

    public enum WhereClauseOperator
    {
        Equal,
        NotEqual,
        GreaterThanEqual,
        LessThanEqual
    }
}
