/*
 * Each catalogued library is loaded from the file location it records, so LibraryFileLocation must
 * already be set; the bytes held in the catalogue are not read here.
 */
using SoldeVex.PriveBex.Data.Core;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SoldeVex.PriveBex.Core.Util
{
    /// <summary>
    /// Loads plug-in libraries into the application domain.
    /// </summary>
    public class LibraryManager
    {
        private static LibraryManager instance = null;

        public static LibraryManager Instance
        {
            get { if (instance == null) instance = new LibraryManager(); return instance; }
        }

        public void LoadLibraries(List<LibraryCatalog> libraries)
        {
            foreach (LibraryCatalog library in libraries)
            {
                LoadLibrariesFromPath(library.LibraryFileLocation);
            }
        }

        public void LoadLibrariesFromPath(string path)
        {
            // A missing file or a null location is skipped without an error.
            if (File.Exists(path))
            {
                Assembly.LoadFrom(path);
            }
        }
    }
}
