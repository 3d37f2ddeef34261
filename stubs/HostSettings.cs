// Stand-in plumbing, not part of any library: the settings the host program passes on its command line
// (--name value), read by the stand-ins in stubs/ that answer for a device or a server.
using System.Collections.Generic;

namespace Stubs
{
    public static class HostSettings
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static void Set(string name, string value) { values[name] = value; }

        public static string Get(string name, string fallback)
        {
            string v;
            return values.TryGetValue(name, out v) ? v : fallback;
        }

        public static bool Has(string name) { return values.ContainsKey(name); }

        public static void Clear() { values.Clear(); }
    }
}
