/*
 * Copies plugin assemblies stored in the database into a web folder and loads them. It loads
 * either all of them at once, or only the one registered for the controller named in a URL. Both
 * methods resolve folders through HttpContext.Current, so they need a live request context. The
 * actual loading is left to LibraryManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Data.Core;
using System.Web;
using SoldeVex.PriveBex.Data.Access;

namespace SoldeVex.PriveBex.Business.Core
{
    public class LibraryFactory
    {
        private static LibraryFactory instance = null;

        public static LibraryFactory Instance
        {
            get { if (instance == null) instance = new LibraryFactory(); return instance; }
        }

        /// <summary>
        /// Each stored binary is written as LibraryName.dll, replacing any existing file, and
        /// entries with no bytes are skipped. A library is still handed to LibraryManager when the
        /// file check fails, only without LibraryFileLocation set.
        /// </summary>
        public void RegisterLibrariesToSystem(string librariesFolder)
        {
            string folderPath = HttpContext.Current.Server.MapPath(string.Format("~/{0}", librariesFolder));

            List<LibraryCatalog> libraries = LibraryData.Instance.GetLibraries();

            List<LibraryCatalog> librariesPhysicalFile = new List<LibraryCatalog>();
            foreach (LibraryCatalog libraryBin in libraries)
            {
                if (libraryBin.LibraryFileBinary != null && libraryBin.LibraryFileBinary.Length > 0)
                {
                    string destinationFile = System.IO.Path.Combine(folderPath, string.Format("{0}.dll", libraryBin.LibraryName));
                    using (System.IO.FileStream destinationStream = new System.IO.FileStream(destinationFile, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                        destinationStream.Write(libraryBin.LibraryFileBinary, 0, libraryBin.LibraryFileBinary.Length);
                    if (System.IO.File.Exists(destinationFile))
                    {
                        libraryBin.LibraryFileLocation = destinationFile;
                    }
                    librariesPhysicalFile.Add(libraryBin);
                }
            }

            // LoadLibraries is called only when at least one binary was written.
            if (librariesPhysicalFile.Count > 0)
            {
                LibraryManager.Instance.LoadLibraries(librariesPhysicalFile);
            }
        }

        public void LoadLibrariesFromControllerName(string Url)
        {
            string[] urls = Url.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            // 0   := host
            // 1   := controller name
            // 2   := action name
            if (urls.Length > 1)
            {
                // For example, "host/Employee/Index" splits into host, Employee and Index, so
                // Employee is looked up in SCTRLREGISTER by Name. A URL with a single segment
                // loads nothing.
                string controllerName = urls[1];

                IDatabase systemDb = DatabaseFactory.Create();
                List<WhereClause> clause = new List<WhereClause>();
                clause.Add(new WhereClause() { FieldName = "Name", Operator = WhereClauseOperator.Equal, TargetValue = controllerName });
                IEnumerable<Dictionary<string, object>> result = systemDb.GetData("SCTRLREGISTER", clause);
                Dictionary<string, object> controllerObject = result.FirstOrDefault();
                if (controllerObject != null)
                {
                    // The row's Plugin column names the assembly, which is expected as Plugin.dll
                    // under ~/bin. A controller with no registered row loads nothing.
                    string libraryName = controllerObject["Plugin"].ToString();
                    string folderPath = HttpContext.Current.Server.MapPath(string.Format("~/{0}", "bin"));
                    string destinationFile = System.IO.Path.Combine(folderPath, string.Format("{0}.dll", libraryName));
                    LibraryManager.Instance.LoadLibrariesFromPath(destinationFile);
                }
            }
        }
    }
}
