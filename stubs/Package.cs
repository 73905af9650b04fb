// Stand-in for the vendor's self-extracting driver packages (CommonFile, AMD64, x86, WinXP-Vista,
// Win7 and google), which can't be had. Run as "<package> -y -ao -o <folder>", it writes every file
// it carries, its own manifest resources under their names, into <folder>, overwriting what is there.
using System;
using System.IO;
using System.Reflection;

class Package
{
    static void Main(string[] args)
    {
        string folder = args[Array.IndexOf(args, "-o") + 1];
        Assembly package = Assembly.GetExecutingAssembly();
        foreach (string name in package.GetManifestResourceNames())
        {
            using (Stream source = package.GetManifestResourceStream(name))
            using (FileStream target = File.Create(Path.Combine(folder, name)))
            {
                source.CopyTo(target);
            }
        }
    }
}
