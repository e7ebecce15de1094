using System.Collections.Generic;
using System.IO;

namespace CW
{
    /// <summary>
    /// Reads an ini file such as a parameter file. Sections may repeat, so each section name maps
    /// to every instance of that section in file order, and each instance holds its key/value pairs
    /// in file order. A line "key=value" is split at the first '=', so a value such as
    /// "ns=2;s=Demo.Int32" is kept whole; key and value are trimmed. A line without '=' gives a key
    /// with an empty value. Blank lines and lines before the first section are skipped.
    /// </summary>
    public class IniReader
    {
        /// <summary>
        /// Section name → instances of that section in file order → key/value pairs in file order.
        /// </summary>
        public Dictionary<string, List<List<KeyValuePair<string, string>>>> ini = new Dictionary<string, List<List<KeyValuePair<string, string>>>>();

        public IniReader(string path)
        {
            List<KeyValuePair<string, string>> section = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.Length == 0)
                    continue;

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    section = new List<KeyValuePair<string, string>>();
                    if (!ini.ContainsKey(name))
                        ini[name] = new List<List<KeyValuePair<string, string>>>();
                    ini[name].Add(section);
                    continue;
                }

                if (section == null)
                    continue;

                int eq = line.IndexOf('=');
                if (eq < 0)
                    section.Add(new KeyValuePair<string, string>(line, ""));
                else
                    section.Add(new KeyValuePair<string, string>(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
            }
        }
    }
}
