/*
 * Runs the private static uncompressItem of PrisaTo.Program by reflection against a fresh temp
 * folder, after pointing its log field at a DebugInfo.txt writer there. One test expects the
 * embedded AMD64 package to replace a larger file byte for byte, leaving AMD64.inf, dpinst.exe and
 * a log line; the other expects a null stream to fail.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace PrisaTo.Tests
{
    // Main stops at its first lines under Mono, so the tests call its extraction step by reflection,
    // as Main calls it.
    public class UncompressItemTests
    {
        static readonly Assembly installer = Assembly.Load("PrisaTo");
        static readonly Type program = installer.GetType("PrisaTo.Program");

        static void UncompressItem(string folder, string fileName, Stream stream)
        {
            program.GetMethod("uncompressItem", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { folder, fileName, stream });
        }

        static StreamWriter OpenLog(string folder)
        {
            StreamWriter log = new StreamWriter(Path.Combine(folder, "DebugInfo.txt"));
            // The writer goes into the static field before uncompressItem runs; the caller's using
            // block disposes it, which flushes the log before it is read.
            program.GetField("writerMyFile", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, log);
            return log;
        }

        static string NewFolder()
        {
            // A random name under the temp path gives each test its own empty folder.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void WritesThePackageOverAnOlderOneAndExtractsIt()
        {
            string folder = NewFolder();
            byte[] package;
            using (Stream resource = installer.GetManifestResourceStream("PrisaTo.AMD64.exe"))
            using (MemoryStream copy = new MemoryStream())
            {
                resource.CopyTo(copy);
                package = copy.ToArray();
            }
            // The all-zero file is 1000 bytes longer than the package, so the byte comparison only
            // passes if the old file is fully replaced, tail included.
            File.WriteAllBytes(Path.Combine(folder, "AMD64.exe"), new byte[package.Length + 1000]);

            using (OpenLog(folder))
            {
                UncompressItem(folder, "AMD64.exe", installer.GetManifestResourceStream("PrisaTo.AMD64.exe"));
            }

            Assert.Equal(package, File.ReadAllBytes(Path.Combine(folder, "AMD64.exe")));
            Assert.True(File.Exists(Path.Combine(folder, "AMD64.inf")));
            Assert.True(File.Exists(Path.Combine(folder, "dpinst.exe")));
            Assert.Contains("creation Driver packet AMD64.exe", File.ReadAllText(Path.Combine(folder, "DebugInfo.txt")));
        }

        [Fact]
        public void AResourceNameThatDoesNotMatchThrows()
        {
            string folder = NewFolder();
            using (OpenLog(folder))
            {
                // MethodInfo.Invoke wraps whatever the method throws in a
                // TargetInvocationException.
                TargetInvocationException thrown = Assert.Throws<TargetInvocationException>(() =>
                    UncompressItem(folder, "AMD64.exe", installer.GetManifestResourceStream("PrisaTo.Missing.exe")));
                Assert.IsType<ArgumentNullException>(thrown.InnerException);
            }
        }
    }
}
