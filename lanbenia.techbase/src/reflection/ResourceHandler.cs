/*
 * Reads a named manifest resource as text, using the assembly that holds ResourceHandler when none
 * is given.
 */
using System.IO;
using System.Reflection;

namespace lanbenia.techbase.reflection
{
    public static class ResourceHandler
    {
        public static string ReadEmbeddedResource(string resourceName, Assembly? assembly = null)
        {
            if(assembly == null) { assembly = typeof(ResourceHandler).Assembly; }

            using (Stream? stream = assembly.GetManifestResourceStream(resourceName))
            {
                // A resource name that is not found yields an empty string rather than an
                // exception.
                if (stream == null)
                    return string.Empty;

                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }
    }
}
