using System;
using System.Linq;
using System.Reflection;

namespace SoldeVex.PriveBex.Core.Util
{
    public class ReflectionUtil
    {
        private static ReflectionUtil instance = null;

        public static ReflectionUtil Instance
        {
            get { if (instance == null) instance = new ReflectionUtil(); return instance; }
        }

        /// <summary>
        /// The assembly of that name, already loaded (plug-ins included) or loaded now; null when it cannot be loaded.
        /// </summary>
        public Assembly LoadAssemblyByName(string name)
        {
            try
            {
                return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.Load(name);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
