namespace SoldeVex.PriveBex.Service.Core.Contract.Entity
{
    /// <summary>
    /// The signed-in user as the services hand it out.
    /// </summary>
    public class UserContract
    {
        public string ClientID { get; set; }
        public string FullName { get; set; }
        public string EmployeeID { get; set; }
        public string LdapID { get; set; }
        public string Nick { get; set; }
        public string Token { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string LangId { get; set; }
    }
}
