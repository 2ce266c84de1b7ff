// Stand-in for WMI, a Windows service (Mono's System.Management only throws): the members Program.cs
// calls, on a file per WMI class in the folder WMI_STORE names.
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string scope, string query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            var path = Environment.GetEnvironmentVariable("WMI_STORE") + "/" + Regex.Match(query, @"FROM (\w+)").Groups[1];
            var conditions = Regex.Matches(query, @"(\w+) ?(= ?'([^']*)'|<> NULL)").Cast<Match>();
            // A missing file throws, as WMI does without its service.
            var lines = File.ReadAllLines(path);
            var result = new ManagementObjectCollection();
            // An instance is a line of tab-separated Name=Value; empty or absent is NULL.
            result.AddRange(Enumerable.Range(0, lines.Length).Where(line => conditions.All(c => Regex.IsMatch("\t" + lines[line],
                "\t" + c.Groups[1] + "=" + (c.Groups[3].Success ? Regex.Escape(c.Groups[3].Value) + "(\t|$)" : "[^\t]"))))
                .Select(line => new ManagementObject { Path = path, Line = line }).ToList());
            return result;
        }
    }

    public class ManagementObjectCollection : Collections.ArrayList
    {
    }

    public class ManagementObject
    {
        internal string Path;
        internal int Line;

        // Runs UninstallProductKey, the only method called.
        public object InvokeMethod(string methodName, object[] args)
        {
            var lines = File.ReadAllLines(Path);
            lines[Line] = Regex.Replace(lines[Line], "(^|\t)PartialProductKey=[^\t]*", "$1PartialProductKey=");
            File.WriteAllLines(Path, lines);
            return 0u;
        }
    }
}
