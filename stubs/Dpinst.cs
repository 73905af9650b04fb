// Stand-in for Microsoft's Driver Package Installer (dpinst), which can't be had. Run as
// "dpinst /EL", it writes DPINST.LOG into its own folder, one line for each .inf driver it finds
// there: the drivers it would install. It installs nothing.
using System.IO;

class Dpinst
{
    static void Main()
    {
        string folder = Path.GetDirectoryName(typeof(Dpinst).Assembly.Location);
        using (StreamWriter log = new StreamWriter(Path.Combine(folder, "DPINST.LOG")))
        {
            foreach (string driver in Directory.GetFiles(folder, "*.inf"))
            {
                log.WriteLine(Path.GetFileName(driver));
            }
        }
    }
}
