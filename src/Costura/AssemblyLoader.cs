/*
 * Resolves assemblies the runtime cannot find by loading them from resources embedded in the
 * executing assembly. Attach hooks ResolveAssembly to the current AppDomain's AssemblyResolve
 * event, so it only takes part in lookups made after Attach has run. For each failed lookup,
 * ResolveAssembly first returns an already loaded assembly with the same lower-cased simple name.
 * Otherwise it reads the "costura.<name>.dll" resource into memory and loads it, passing the
 * matching ".pdb" resource as symbols when one exists.
 */
using System;
using System.IO;
using System.Reflection;

namespace Costura
{
    static class AssemblyLoader
    {
        public static Assembly ReadExistingAssembly(string name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var fullName = assembly.FullName.ToLowerInvariant();
                var commaIndex = fullName.IndexOf(',');
                if (commaIndex > 1)
                {
                    fullName = fullName.Substring(0, commaIndex);
                }
                // The comparison is case-sensitive, so callers must pass a lower-cased name, as
                // ResolveAssembly does.
                if (fullName == name)
                {
                    return assembly;
                }

            }
            return null;
        }

        private static Stream GetAssemblyStream(Assembly currentAssembly, string assemblyName)
        {
            var fileName = assemblyName + ".dll";
            return currentAssembly.GetManifestResourceStream(fileName);
        }

        private static byte[] ReadStream(Stream stream)
        {
            // The buffer is sized to the stream's whole length so that the resource is read into a
            // single array.
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        private static Stream GetDebugStream(Assembly currentAssembly, string assemblyName)
        {
            var fileName = assemblyName + ".pdb";
            return currentAssembly.GetManifestResourceStream(fileName);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            var requestedAssemblyName = new AssemblyName(e.Name);
            var name = requestedAssemblyName.Name.ToLowerInvariant();

            // Returning an assembly that is already in the domain keeps the same assembly from
            // being loaded twice from its bytes.
            var existingAssembly = ReadExistingAssembly(name);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }


            var resourceName = "costura." + name;
            var currentAssembly = Assembly.GetExecutingAssembly();

            byte[] assemblyRawBytes;
            using (var assemblyStream = GetAssemblyStream(currentAssembly, resourceName))
            {
                // No embedded resource means this handler has nothing to offer, and the null
                // result leaves the lookup failing as it would without the handler.
                if (assemblyStream == null)
                    return null;
                assemblyRawBytes = ReadStream(assemblyStream);
            }

            // Symbols are optional: without a ".pdb" resource, the assembly is loaded from its
            // bytes alone.
            using (var symbolsStream = GetDebugStream(currentAssembly, resourceName))
            {
                if (symbolsStream != null)
                {
                    var symbolsRawBytes = ReadStream(symbolsStream);
                    return Assembly.Load(assemblyRawBytes, symbolsRawBytes);
                }
            }
            return Assembly.Load(assemblyRawBytes);
        }

        public static void Attach()
        {
            var currentDomain = AppDomain.CurrentDomain;
            currentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
