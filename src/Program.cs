/*
 * Installs drivers from packages embedded in the executable. It creates a working folder under the
 * machine-level TEMP directory and writes a progress log there. It then picks packages by module
 * type, processor architecture and Windows version, and unpacks each one by running it against
 * that folder. Finally it starts the dpinst tool from the same folder. The static fields carry the
 * working folder and the open log writer from Main into uncompressItem, so Main must set both
 * before any package is unpacked.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using PrisaTo.Properties;
using System.Windows.Forms;

namespace PrisaTo
{
    class Program
    {

       /// <summary>
       /// Read once in Main from the machine-level environment; only "AMD64" and "x86" lead to a
       /// package.
       /// </summary>
       static string architecture;
       /// <summary>
       /// Working folder for the log, every unpacked package and the dpinst executable.
       /// </summary>
       static string newPath;
       /// <summary>
       /// Log writer shared with uncompressItem; Main opens it first and closes it on each return
       /// path it takes.
       /// </summary>
       static StreamWriter writerMyFile; 

       /// <summary>
       /// Copies the resource stream to path\fileName, runs that file with the output folder set to
       /// path, and blocks until it exits. A resource name that is not found makes
       /// GetManifestResourceStream return null, the BinaryReader constructor then throws, and the
       /// exception ends up in Main's catch block.
       /// </summary>
       static void uncompressItem( string path, string fileName, Stream stream)
        {
            writerMyFile.WriteLine("\r\n creation Driver packet " + fileName);
            // FileMode.Create replaces any file of the same name, so unpacking the same package
            // twice overwrites the first copy.
            FileStream fileStreamDst = new FileStream(path + @"\" + fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Write);
            BinaryReader brInputFileStreamSrc = new BinaryReader(stream);
            BinaryWriter bwOutFileDst = new BinaryWriter(fileStreamDst);
            byte[] bBytes = new byte[500];
            int bytesRead;
            // Read returns 0 only at end of stream, and a short read is written at its true
            // length, so a 1200-byte resource is copied as 500, 500 and 200 bytes with no stale
            // tail.
            while ((bytesRead = brInputFileStreamSrc.Read(bBytes, 0, bBytes.Length)) != 0)
            {
                bwOutFileDst.Write(bBytes, 0, bytesRead);
            }
            // The copy must be flushed and its handle released before the same file is started as
            // a process below.
            bwOutFileDst.Close();
            // Closing the reader closes the resource stream as well.
            brInputFileStreamSrc.Close();

            Process extractIt = new Process();
            extractIt.EnableRaisingEvents = false;
            extractIt.StartInfo.FileName =  path + @"\" + fileName;
            // The package unpacks into the folder it was written to, which is where dpinst later
            // looks.
            extractIt.StartInfo.Arguments = "-y -ao -o " + path;
            extractIt.Start();
            // Waiting here makes unpacking strictly sequential, so each later package and dpinst
            // see completed files.
            extractIt.WaitForExit();
            writerMyFile.WriteLine("\r\n " + extractIt.StartInfo.FileName + " -y -ao -o has been performed!");
            extractIt.Close();


        }//uncompressItem

        /// <summary>
        /// Runs the install sequence: it logs the environment, unpacks the common package, then the
        /// architecture package, then the OS package plus the extra package, and finally launches
        /// dpinst. Each unsupported case shows a message, logs the reason and closes the log before
        /// returning.
        /// </summary>
        static void Main(string[] args)
        {
           
            bool googleInOwnFolder = false;

            // The machine-scope value comes from the system settings rather than this process, so
            // a 32-bit process on 64-bit Windows still reads "AMD64" instead of the WOW64 value
            // "x86".
            architecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine);
            string pathTemp = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine);

            newPath = Path.Combine(pathTemp, @"LE920_Drv");
            // CreateDirectory does nothing if the folder already exists, so earlier contents stay
            // and are overwritten by name.
            Directory.CreateDirectory(newPath);


            Assembly filesToUncompress = Assembly.GetExecutingAssembly();

            string debugInfoPath = newPath + @"\DebugInfo.txt";

            // Removing the old log means each run's DebugInfo.txt holds only that run.
            if (File.Exists(debugInfoPath))
            {
                File.Delete(debugInfoPath);
            }
            writerMyFile = new StreamWriter(debugInfoPath);


            // informamos de la arquitectura de instalación
            writerMyFile.WriteLine("\r\n Installer: " + Properties.Resources.Version.ToString());
            // The module type resource string decides below whether any package is installed at
            // all.
            writerMyFile.WriteLine("\r\n Module Type: " + Properties.Resources.PrisaTo.ToString());
            writerMyFile.WriteLine("\r\n PROCESSOR_ARCHITECTURE Environment Variable == " + architecture);
            writerMyFile.WriteLine("\r\n TEMP Environment Variable == " + pathTemp);
    


            // informamos de cómo se está secuenciando la instalación
            writerMyFile.WriteLine("\r\n Architecture selection...");
            // Any exception from unpacking, process start or file access is logged, shown to the
            // user and ends Main, leaving the rest of the sequence undone.
            try
            {
                string googleFolder;
                Process execDpinst;

                //chequeamos si es Qualcomm

                if (Properties.Resources.PrisaTo.ToString().Equals("Qualcomm") )
                {
                    // descomprimimos el archivo CommonFile.exe
                    uncompressItem(newPath, "CommonFile.exe", filesToUncompress.GetManifestResourceStream("PrisaTo.CommonFile.exe"));

                    //chequeamos si es AMD64
                    if (architecture.Equals("AMD64"))
                    {
                        writerMyFile.WriteLine("\r\n   AMD64 Architecture has been selected");
                        // descomprimimos el archivo AMD64.exe
                        uncompressItem(newPath, "AMD64.exe", filesToUncompress.GetManifestResourceStream("PrisaTo.AMD64.exe"));
                    }//Architecture = AMD64
                    else
                    //chequeamos si es x86
                        if (architecture.Equals("x86"))
                        {
                            writerMyFile.WriteLine("\r\n   x86 Architecture has been selected");
                             // descomprimimos el archivo x86.exe
                            uncompressItem(newPath, "x86.exe", filesToUncompress.GetManifestResourceStream("PrisaTo.x86.exe"));
                        }//Architecture = x86
                        else
                        {
                            MessageBox.Show("Error: Unknown architecture");
                            writerMyFile.WriteLine("\r\n Error: Unknown architecture");
                            writerMyFile.WriteLine("\r\n Installer exit");
                            writerMyFile.Close();
                            return;
                        }

                    // Version mapping: 5.1 and 6.0 take the XP/Vista package, 6.1 and 6.2 both
                    // take the Win7 package, and every other version or non-NT platform stops the
                    // install.
                    OperatingSystem osInfo = Environment.OSVersion;
                      writerMyFile.WriteLine("\r\n  osInfo.Platform == " + osInfo.Platform);
                      writerMyFile.WriteLine("\n  osInfo.Version.Major == " + osInfo.Version.Major + "\n osInfo.Version.Minor == " + osInfo.Version.Minor);

                    // XP (5.1) and Vista (6.0) select the XP/Vista package.
                    if ((osInfo.Platform == PlatformID.Win32NT) && (((osInfo.Version.Major == 5) && (osInfo.Version.Minor == 1)) || ((osInfo.Version.Major == 6) && (osInfo.Version.Minor == 0))))
                    {
                        writerMyFile.WriteLine("\r\n   Windows XP/Vista OS has been selected");

                        // descomprimimos el archivo WinXP-Vista.exe
                        uncompressItem(newPath, "WinXP-Vista.exe", filesToUncompress.GetManifestResourceStream("PrisaTo.WinXP-Vista.exe"));
                        // descomprimimos el archivo google.exe
                        uncompressItem(newPath, "google.exe", filesToUncompress.GetManifestResourceStream("PrisaTo.google.exe"));
                        
                        googleInOwnFolder = false;

                    }//OS Windows XP 
                    else
                        if ((osInfo.Platform == PlatformID.Win32NT) && (osInfo.Version.Major == 6) && (osInfo.Version.Minor == 1))
                        {
                            writerMyFile.WriteLine("\r\n   Windows 7 OS has been selected");

                            // descomprimimos el archivo Win7.exe
                            uncompressItem(newPath, "Win7.exe", filesToUncompress.GetManifestResourceStream("PrisaTo.Win7.exe"));
                            // descomprimimos el archivo google.exe
                            uncompressItem(newPath, "google.exe", filesToUncompress.GetManifestResourceStream("PrisaTo.google.exe"));
                            googleInOwnFolder = false;
                        }//OS Windows 7
                        else
                            if ((osInfo.Platform == PlatformID.Win32NT) && (osInfo.Version.Major == 6) && (osInfo.Version.Minor == 2))
                            {
                                writerMyFile.WriteLine("\r\n   Windows 8 OS has been selected");

                                // descomprimimos el archivo Win7.exe. mismo driver que Win7
                                uncompressItem(newPath, "Win7.exe", filesToUncompress.GetManifestResourceStream("PrisaTo.Win7.exe"));
                                // descomprimimos el archivo google.exe
                                uncompressItem(newPath, "google.exe", filesToUncompress.GetManifestResourceStream("PrisaTo.google.exe"));
                                googleInOwnFolder = false;
                            }//OS Windows 8
                            else
                            {
                                // Reached after the common and architecture packages have already
                                // been unpacked, so they stay in the working folder.
                                MessageBox.Show("Error: Unknown OS");
                                writerMyFile.WriteLine("\r\n Error: Unknown OS");
                                writerMyFile.WriteLine("\r\n Installer exit");
                                writerMyFile.Close();
                                return;

                            }//Unknown operating system

                }//Module type is Qualcomm

                else
                {
                    // Reached before anything is unpacked, since the module type is checked first.
                    MessageBox.Show("Error: Unknown Family module");
                    writerMyFile.WriteLine("\r\n Error: Unknown Family module");
                    writerMyFile.WriteLine("\r\n Installer exit");
                    writerMyFile.Close();
                    return;
                }// Unknown Family Module


                //creación del directorio para descomprimir google_com_generic.inf
                if (googleInOwnFolder)
                {
                    googleFolder = Path.Combine(newPath, @"google");
                    Directory.CreateDirectory(googleFolder);

                    // descomprimimos el archivo google.exe
                    uncompressItem(googleFolder, "google.exe", filesToUncompress.GetManifestResourceStream("PrisaTo.google.exe"));
                }

                // ejecución de la comanda dpinst /EL
                execDpinst = new Process();
                execDpinst.EnableRaisingEvents = false;
                // dpinst is expected to be among the files unpacked into the working folder; if it
                // is absent, Start throws and the catch block reports it.
                execDpinst.StartInfo.FileName =  newPath + @"\dpinst";
                execDpinst.StartInfo.Arguments = "/EL";

                // Unlike the unpacking steps, this process is not waited for, so Main can log
                // completion and close the log while dpinst is still running.
                execDpinst.Start();
             
                // This records only that the process was started, not its outcome.
                writerMyFile.WriteLine("\r\n " + execDpinst.StartInfo.FileName + " /EL has been performed!");
            }//Try 
            catch (Exception Ex)
            {
                // Ex.Message is logged before the message box so the log holds the reason even if
                // the user closes the dialog.
                writerMyFile.WriteLine("\r\n Error!!!  Exception message == " + Ex.Message);
                MessageBox.Show(Ex.Message);
                writerMyFile.Close();
                return;
            }//catch


            // Written only when the try block finishes without an early return or exception.
            writerMyFile.WriteLine("\r\n The program has been completed without any particular errors!");
            writerMyFile.Close();
            

        }//Main

    }
}
