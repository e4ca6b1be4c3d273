using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace M2Core.Assets
{
    public static class EmbeddedResources
    {
        // Loads an asset bundle embedded in the assembly. Resource names carry the namespace and
        // folder as prefix, so the match is made on the ending. Null when none is found or it
        // doesn't load.
        public static AssetBundle LoadBundle(Assembly assembly, string name)
        {
            string resource = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n == name || n.EndsWith("." + name));
            if (resource == null)
                return null;

            // Copied whole: a single Read may return fewer bytes than asked for.
            using (Stream stream = assembly.GetManifestResourceStream(resource))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return AssetBundle.LoadFromMemory(memory.ToArray());
            }
        }
    }
}
