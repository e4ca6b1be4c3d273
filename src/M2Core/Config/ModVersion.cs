namespace M2Core.Config
{
    public static class ModVersion
    {
        // The lowest version that shares the major and minor number: "1.1.3" gives "1.1.0", so
        // patch releases stay compatible with each other.
        public static string SameMinorMinimum(string version)
        {
            string[] parts = version.Split('.');
            return parts.Length < 2 ? version : parts[0] + "." + parts[1] + ".0";
        }
    }
}
