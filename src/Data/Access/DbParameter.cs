namespace SoldeVex.PriveBex.Data.Access
{
    /// <summary>
    /// A value handed to a command, under the name the SQL gives it (@name).
    /// </summary>
    public class DbParameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
