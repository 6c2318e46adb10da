using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SoldeVex.PriveBex.Core.Util.Server
{
    public class ServerInfo
    {
        // The fields of /proc/cpuinfo that name a processor model: x86 first, then Arm.
        private static readonly string[] cpuFields = { "vendor_id", "cpu family", "model", "stepping", "CPU implementer", "CPU architecture", "CPU variant", "CPU part", "CPU revision" };

        /// <summary>
        /// The identity of the first processor, from its block of /proc/cpuinfo: the values of its model fields
        /// joined with "-" (for example "GenuineIntel-6-167-1").
        /// </summary>
        public string GetFirstCPUID()
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string line in File.ReadLines("/proc/cpuinfo").SkipWhile(l => l.Trim() == "").TakeWhile(l => l.Trim() != ""))
            {
                string[] parts = line.Split(new char[] { ':' }, 2);
                if (parts.Length == 2)
                    fields[parts[0].Trim()] = parts[1].Trim();
            }
            return string.Join("-", cpuFields.Where(f => fields.ContainsKey(f)).Select(f => fields[f]));
        }
    }
}
