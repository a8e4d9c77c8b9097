/*
 * Reads Shortcuts.txt from the current directory and creates Windows .lnk shortcut files for its
 * lines through the Windows Script Host COM shell. A line with one field sets the default output
 * folder. A line with more comma-separated fields describes one shortcut: target, name, then
 * optional description, working directory and output folder. Messages go both to the console and
 * to a timestamped log file held in a static writer, which Main closes in its finally block before
 * waiting for Enter.
 */
using System;
using System.IO;
using System.Globalization;
using IWshRuntimeLibrary;

namespace ShellLinkCreator {
    class Program {
        static void Main(string[] args) {
            Console.Title = "ShellLinkCreator - Created by Sam. Contact sam.rivers@mail.example";
            // AutoFlush keeps the log file current line by line, so a crash or a closed window
            // still leaves everything written so far.
            myLogWriter.AutoFlush = true;
            // One COM shell instance is reused to create every shortcut in the loop.
            WshShell shell = new WshShellClass();
            Console.WriteLine();
            myLogWriter.WriteLine();
            myLogWriter.WriteLine("Created by Sam. Contact sam.rivers@mail.example");
            Console.WriteLine("Created by Sam. Contact sam.rivers@mail.example");
            Console.WriteLine();
            Console.WriteLine();
            myLogWriter.WriteLine();
            myLogWriter.WriteLine();
            Log("Starting ShellLinkCreator...");
            try {
                Log("Reading the shortcuts file.");
                string[] shortCuts = File.ReadAllLines(@".\Shortcuts.txt");
                Log("Read the shortcuts file. Creating the shortcuts.");
                // An empty file is reported through the catch block below rather than ending
                // silently.
                if (shortCuts.Length == 0) {
                    throw new Exception("Shortcuts file is empty.");
                }
                // Stays null until the first single-field line; shortcut lines before that need
                // their own fifth field or are skipped.
                string shortCutCreationPath = null;
                for (int i = 0; i < shortCuts.Length; i++) {
                    if (string.IsNullOrEmpty(shortCuts[i])) {
                        continue;
                    }
                    string shortCutLine = shortCuts[i].Trim(new char[] { ' ', '\t' });
                    // Lines starting with '#' are comments.
                    if (shortCutLine.Length == 0 || shortCutLine.StartsWith("#", true, CultureInfo.InvariantCulture)) {
                        continue;
                    }
                    Log("Expanding environment variables if any...");
                    // Splitting is plain: a comma inside quotes still splits, because quotes are
                    // only trimmed from each field's ends. For example, "%WINDIR%\notepad.exe,
                    // Notepad, Editor" gives three fields with %WINDIR% expanded.
                    string[] shortCutItems = shortCutLine.Split(new char[] { ',' });
                    for (int j = 0; j < shortCutItems.Length; j++) {
                        shortCutItems[j] = Environment.ExpandEnvironmentVariables(shortCutItems[j].Trim(new char[] { ' ', '\t', '\"' }));
                    }
                    if (shortCutItems.Length == 1) {
                        // Only the first single-field line sets the default folder; later ones are
                        // ignored.
                        if (shortCutCreationPath == null) {
                            shortCutCreationPath = shortCutItems[0];
                            if (!Directory.Exists(shortCutCreationPath)) {
                                Log("The shortcuts path doesnot exist. Creating :: " + Path.GetFullPath(shortCutCreationPath));
                                Directory.CreateDirectory(shortCutCreationPath);
                            } else {
                                Log("The shortcuts path ALREADY exists :: " + Path.GetFullPath(shortCutCreationPath));
                            }
                        } else {
                            continue;
                        }
                    } else {
                        Log("Creating shortcut for :: " + shortCutLine);
                        if (shortCutItems.Length < 2) {
                            Log("Line not in desired format in shortcuts.txt :: " + shortCutLine + " :: Proceeding with next one...");
                            continue;
                        }
                        // The target may be either an existing file or an existing directory;
                        // relative paths are checked against the current directory.
                        if (!File.Exists(shortCutItems[0])) {
                            if (!Directory.Exists(shortCutItems[0])) {
                                Log("The file/directory for which a shortcut has to be created does not exist :: " + shortCutLine + " :: Proceeding with next...");
                                continue;
                            }
                        }
                        string outPath = shortCutCreationPath;
                        // The per-line output folder is read only when there are exactly five
                        // fields; with six or more, the fifth field is ignored.
                        if (shortCutItems.Length == 5) {
                            if (!string.IsNullOrEmpty(shortCutItems[4])) {
                                outPath = shortCutItems[4];
                            }
                        }
                        if (string.IsNullOrEmpty(outPath)) {
                            Log("Output path to create the shortcut is NULL or empty :: " + shortCutLine + " :: Proceeding with next...");
                            continue;
                        }
                        if (!Directory.Exists(outPath)) {
                            Log("The shortcuts path doesnot exist. Creating :: " + Path.GetFullPath(outPath));
                            Directory.CreateDirectory(outPath);
                        }
                        // For output folder "Links" and name "Notepad", this gives
                        // Links\Notepad.lnk.
                        string scFile = outPath + Path.DirectorySeparatorChar + shortCutItems[1] + ".lnk";
                        // Existing shortcuts are never overwritten.
                        if (File.Exists(scFile)) {
                            Log("ShortCut already exists for :: " + Path.GetFullPath(scFile) + ". Proceeding with next..");
                            continue;
                        }
                        IWshShortcut shortCut = (IWshShortcut)shell.CreateShortcut(scFile);
                        // The full path is stored so the shortcut still works when opened from
                        // another directory.
                        shortCut.TargetPath = Path.GetFullPath(shortCutItems[0]);
                        if (shortCutItems.Length >= 3 && !string.IsNullOrEmpty(shortCutItems[2])) {
                            shortCut.Description = shortCutItems[2];
                        }
                        else {
                            Log("No description given for :: " + shortCutItems[0]);
                        }
                        if (shortCutItems.Length >= 4 && !string.IsNullOrEmpty(shortCutItems[3])) {
                            // A working directory that does not exist is logged but does not stop
                            // the shortcut from being saved.
                            if (Directory.Exists(shortCutItems[3])) {
                                shortCut.WorkingDirectory = Path.GetFullPath(shortCutItems[3]);
                            } else {
                                Log("Working directory :: " + shortCutItems[3] + " :: specified for :: " + shortCutItems[0] + " :: do not exist.");
                            }
                        } else {
                            Log("No working directory given for :: " + shortCutItems[0]);
                        }
                        shortCut.Save();
                        shortCut = null;
                        Log("Successfully Created shortcut for :: " + shortCutLine);
                        Log(null);
                    }
                }
            } catch (Exception e) {
                Log(null);
                Log(null);
                Log("Exception occured :: " + "\n" + "Message : " + e.Message + "\n" + "\n" + "StackTrace ::" + "\n" + "\t" + e.ToString());
            }
            finally {
                shell = null;
                Log(null);
                Log("Press Enter to exit...");
                // The writer is closed only after the last Log call, since Log writes to it
                // unconditionally.
                if (myLogWriter != null) {
                    myLogWriter.Close();
                    myLogWriter.Dispose();
                    myLogWriter = null;
                }
                Console.ReadLine();
            }
        }

        /// <summary>
        /// A null or empty message writes a blank line to both outputs; otherwise the message gets
        /// a timestamp prefix.
        /// </summary>
        private static void Log(string theMessage) {
            if (string.IsNullOrEmpty(theMessage)) {
                myLogWriter.WriteLine();
                Console.WriteLine();
            } else {
                theMessage = (DateTime.Now.ToString("ddMMyyyy_hhmmss.ffffff") + " :: " + theMessage);
                Console.WriteLine(theMessage);
                myLogWriter.WriteLine(theMessage);
            }
        }

        /// <summary>
        /// Initialized before Main runs. It creates a new log file in the current directory, named
        /// with the start time, and overwrites any existing file with that name.
        /// </summary>
        static StreamWriter myLogWriter =
            new StreamWriter(@".\ShellLinkCreator_" +
                DateTime.Now.ToString("ddMMyyyy_HHmmss") + ".txt", false);
    }
}
