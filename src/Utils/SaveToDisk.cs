/*
 * Copies data to disk and into the machine's trusted root certificate store. Resource writes an
 * embedded assembly resource to a file, Uncompress expands a GZip file into another file, and
 * InstallCertificate adds a certificate file to the store. The methods share no state and need no
 * call order.
 */
using System.Windows;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System;
using System.ServiceProcess;
using System.Windows.Forms;
using WindowsFirewallControl.Utils; //SaveToDisk
using System.IO.Compression;

namespace WindowsFirewallControl.Utils
{
    public static class SaveToDisk
    {
        public static void Resource(string resourceName, string fileToExtractTo)
        {
            var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);

            using (resourceStream)
            using (var fileStream = new FileStream(fileToExtractTo, FileMode.Create))
            {
                // The target file is already created at this point, so a missing resource leaves
                // an empty file.
                if (resourceStream == null) return;
                // The buffer has one spare byte, and the write below subtracts it again, so only
                // Length bytes reach the file.
                var bytesInStream = new byte[resourceStream.Length + 1];
                resourceStream.Read(bytesInStream, 0, Convert.ToInt32(resourceStream.Length));
                fileStream.Write(bytesInStream, 0, bytesInStream.Length - 1);
            }
        }

        public static void Uncompress(string sourceFile, string destinationFile)
        {
            using (Stream fileToDecompressAsStream = File.Create(destinationFile))
            {
                using (Stream compressedFile = File.OpenRead(sourceFile))
                {
                    using (Stream descompressionStream = new System.IO.Compression.GZipStream(compressedFile, CompressionMode.Decompress))
                    {
                        var bufferCompresed = new byte[1024];
                        int nRead;

                        // Read returns 0 only at the end of the decompressed data, and each pass
                        // writes just the nRead bytes it filled.
                        while ((nRead = descompressionStream.Read(bufferCompresed, 0, bufferCompresed.Length)) > 0)
                        {
                            fileToDecompressAsStream.Write(bufferCompresed, 0, nRead);
                        }
                    }
                }
            }
        }

        public static void InstallCertificate(string cerFileName)
        {
            var certificate = new X509Certificate2(cerFileName);

            // Writing to the LocalMachine Root store normally needs administrator rights, and
            // without them Open throws.
            var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
        }
    }
}
