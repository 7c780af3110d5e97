using System.IO;
using System.Reflection;

namespace lanbenia.techbase.reflection
{
    /// <summary>
    /// Provides helper methods for reflection-based operations on objects and access to embedded resources.
    /// </summary>
    public static class ReflectionHelper
    {

        /// <summary>
        /// Invokes a method on the specified object using reflection.
        /// </summary>
        /// <param name="obj">The target object.</param>
        /// <param name="methodName">The name of the method to invoke.</param>
        /// <param name="args">Arguments to pass to the method.</param>
        /// <exception cref="NullReferenceException">
        /// exception.
        /// </exception>
        public static void ExecuteMethod(object obj, string methodName, params object[] args)
        {
            var type = obj.GetType();
            // Only non-public instance methods are searched. Public or missing names give null,
            // and Invoke then throws NullReferenceException. An overloaded name throws
            // AmbiguousMatchException.
            var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            // Exceptions thrown by the target arrive wrapped in TargetInvocationException.
            method.Invoke(obj, args);
        }

        /// <summary>
        /// Reads an embedded text resource from the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly containing the resource.</param>
        /// <param name="resource">The relative path to the embedded resource.</param>
        /// <returns>The content of the embedded text file as a string.</returns>
        public static string GetEmbeddedTextFile(Assembly assembly, string resource)
        {
            // The name is the assembly's simple name, a dot, then the resource path. A missing
            // resource gives a null stream, which the StreamReader constructor rejects with an
            // exception.
            return new StreamReader(assembly.GetManifestResourceStream(assembly.GetName().Name + "." + resource)).ReadToEnd();
        }

        /// <summary>
        /// Reads an embedded binary resource from the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly containing the resource.</param>
        /// <param name="resource">The relative path to the embedded binary resource.</param>
        /// <returns>The content of the embedded binary file as a byte array.</returns>
        public static byte[] GetEmbeddedBinaryFile(Assembly assembly, string resource)
        {
            using (Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + "." + resource))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // Reads the whole resource in one call; the length is cast to int.
                return reader.ReadBytes((int)stream.Length);
            }
        }
    }
}
