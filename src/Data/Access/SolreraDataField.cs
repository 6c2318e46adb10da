namespace SoldeVex.PriveBex.Data.Access
{
    /// <summary>
    /// One column value to insert or update.
    /// </summary>
    public class SolreraDataField
    {
        public string FieldName { get; set; }
        public DataType FieldDataType { get; set; }
        public object DataValue { get; set; }
    }

    public enum DataType
    {
        Varchar,
        String,
        Number
    }
}
