/*
 * Replaces the launcher executable with a pending update and restarts it. Main looks for
 * "Launcher.exe_u" in the startup folder; if found, it kills running launcher processes, deletes
 * the old executables and the cncnetstatus file, renames the update to DTA_Launcher.exe, starts it
 * and exits. Without an update it reports so and waits for Enter. Any exception that reaches the
 * outer handler is printed, and the window stays open until Enter.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;

namespace DTALauncherUpdater
{
    class Program
    {
        static void Main(string[] args)
        {
            try {
                bool iAmADeveloper = false;

                for (int i = 0; i < args.GetLength(0); i++)
                {
                    // A fixed culture makes the result independent of the machine's current
                    // culture, e.g. "-iamadeveloper" becomes "-IAMADEVELOPER". Arguments are
                    // overwritten in place.
                    args[i] = args[i].ToUpper(CultureInfo.GetCultureInfo("fi-FI"));
                    if (args[i] == "-IAMADEVELOPER") iAmADeveloper = true;
                }

                Console.WriteLine("The Dawn of the Tiberium Age Launcher Updater");
                Console.WriteLine("Written by Dorrelin" + Environment.NewLine);
                // StartupPath has no trailing separator, so one is added for the concatenations
                // below.
                string startupPath = System.Windows.Forms.Application.StartupPath + @"\";

                Console.WriteLine("Current directory: " + startupPath);

                Console.WriteLine("Checking if an updated version of the launcher exists..");
                if (File.Exists(startupPath + "Launcher.exe_u"))
                {
                    Console.WriteLine("Waiting for the Launcher to exit..");
                
                    // Which old executable exists decides the process name to kill. If
                    // Launcher.exe exists, processes named "Launcher" are filtered by product
                    // name; otherwise every "DTA_Launcher" process is killed unchecked.
                    if (File.Exists(startupPath + "Launcher.exe"))
                    {
                        //Terminate old launcher (if it's running), 
                        //so that the executable will not be busy while. 
                        //new one is being place3d
                        try
                        {

                            // Process names are matched without the ".exe" extension.
                            Process[] processByName = Process.GetProcessesByName("Launcher");

                            if(processByName.GetLength(0) > 0)
                            {
                                for(int i=0; i<processByName.GetLength(0); i++) { 
                                    // Only processes whose product name matches are killed, so an
                                    // unrelated program also named "Launcher" is left running.
                                    // MainModule can throw for processes this one cannot inspect,
                                    // and ProductName can be null; such a process is reported and skipped.
                                    try
                                    {
                                        if (processByName[i].MainModule.FileVersionInfo.ProductName.Contains("The Dawn of the Tiberium Age"))
                                        {
                                            processByName[i].Kill();
                                            // Waiting for exit releases the executable so the
                                            // deletes below don't hit a file still in use.
                                            processByName[i].WaitForExit();
                                            Console.WriteLine("Launcher terminated, proceeding..");
                                        }
                                    }
                                    catch
                                    {
                                        Console.WriteLine("Failed to terminate launcher! Proceeding update..");
                                    }
                                }
                            }
                        }
                        catch
                        {
                            Console.WriteLine("Failed to terminate launcher! Proceeding update..");
                        }

                    } else
                    {
                        try
                        {
                            // Unlike the branch above, there is no product-name check here.
                            Process[] processByName = Process.GetProcessesByName("DTA_Launcher");

                            if (processByName.GetLength(0) > 0)
                            {
                                for (int i = 0; i < processByName.GetLength(0); i++)
                                {
                                    try
                                    {
                                        processByName[i].Kill();
                                        processByName[i].WaitForExit();
                                        Console.WriteLine("Launcher terminated, proceeding..");
                                    }
                                    catch
                                    {
                                        Console.WriteLine("Failed to terminate launcher! Proceeding update..");
                                    }
                                }
                            }
                        }
                        catch
                        {
                            Console.WriteLine("Failed to terminate launcher! Proceeding update..");
                        }
                    }

                    // A failed termination only logs and continues, so a launcher still running
                    // can make the delete below throw, ending in the outer handler.
                    Console.WriteLine("Updating launcher..");

                    //Delete old launcher executable
                    File.Delete(startupPath + "Launcher.exe");
                    // Both names are deleted whichever one exists, since File.Delete does nothing
                    // for a missing file.
                    File.Delete(startupPath + "DTA_Launcher.exe");

                    //Delete cncnetstatus file (if it exists)
                    File.Delete(startupPath + "cncnetstatus");

                    // File.Move throws if the target exists, which is why DTA_Launcher.exe was
                    // deleted first.
                    File.Move(startupPath + "Launcher.exe_u", startupPath + "DTA_Launcher.exe");

                    Console.WriteLine("Launcher succesfully updated. Starting launcher..");

                    Process process = new Process();
                    process.StartInfo.FileName = startupPath + "DTA_Launcher.exe";
                    // Starts the executable directly rather than through the shell.
                    process.StartInfo.UseShellExecute = false;
                    // The flag is passed on in lowercase.
                    if (iAmADeveloper) process.StartInfo.Arguments = "-iamadeveloper";
                    process.Start();

                    // Exits with code 0 without waiting for the new launcher.
                    Environment.Exit(0);
                }
                else
                {

                    Console.WriteLine("No updated launcher found.");
                    // Keeps the console open until Enter is pressed.
                    Console.ReadLine();
                }
            }
            catch(Exception ex)
            {
                // Reached when a delete, the move or the start fails; the launcher is then not
                // restarted.
                Console.WriteLine("An error occured during the Launcher Updater's operation.");
                Console.WriteLine("Returned error was: " + ex.Message);
                Console.WriteLine("");
                Console.WriteLine("If you were updating DTA, please try again. If the problem continues, contact us at our homepage on http://homepage.example");
                Console.WriteLine("Press any key to exit..");
                Console.ReadLine();
            }
        }
    }
}
