using SoldeVex.PriveBex.Data.Access;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.PriveBex.Data.Core
{
    /// <summary>
    /// A plug-in library: its name, its file's bytes and, once written out, where the file lies.
    /// </summary>
    public class LibraryCatalog
    {
        public string LibraryName { get; set; }
        public byte[] LibraryFileBinary { get; set; }
        public string LibraryFileLocation { get; set; }
    }

    public class LibraryData
    {
        private static LibraryData instance = null;

        public static LibraryData Instance
        {
            get { if (instance == null) instance = new LibraryData(); return instance; }
        }

        /// <summary>
        /// The libraries stored in the SLIBRARY table.
        /// </summary>
        public List<LibraryCatalog> GetLibraries()
        {
            return DatabaseFactory.Create().GetData("SLIBRARY", new List<WhereClause>())
                .Select(row => new LibraryCatalog() { LibraryName = row["LibraryName"].ToString(), LibraryFileBinary = row["LibraryFileBinary"] as byte[] })
                .ToList();
        }
    }
}
