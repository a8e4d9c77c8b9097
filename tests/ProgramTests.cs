/*
 * Runs ShellLinkCreator.exe end to end: each test writes a Shortcuts.txt into a fresh temporary
 * folder, runs the program there, then checks the .lnk files and the timestamped log it leaves.
 * xUnit builds a new instance for each test, so every test gets its own folder from the field
 * initializer, and Dispose deletes it. Shortcut contents are checked by finding byte runs in hex
 * dumps, to match how Save writes the target as Encoding.Default bytes ending in NUL and the other
 * strings as UTF-16.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace ShellLinkCreator.Tests {
    // Runs the built ShellLinkCreator.exe under Mono as its users do, in a fresh folder each time,
    // with standard input closed to answer the Enter prompt.
    public class ProgramTests : IDisposable {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose() {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Passing null writes no Shortcuts.txt, so the program takes its missing-file path.
        /// </summary>
        private string Run(string shortCuts) {
            if (shortCuts != null) {
                File.WriteAllText(Path.Combine(dir, "Shortcuts.txt"), shortCuts);
            }
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ShellLinkCreator.exe") + "\"") {
                WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["SLC_TEST_WORD"] = "Expanded";
            using (Process process = Process.Start(start)) {
                // Closing stdin answers the final Enter prompt with end of input. Reading all
                // output before WaitForExit stops a full pipe from blocking both processes.
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private string LogFile() {
            return File.ReadAllText(Assert.Single(Directory.GetFiles(dir, "ShellLinkCreator_*.txt")));
        }

        /// <summary>
        /// Bytes come out as dash-separated pairs such as "41-42", so Contains can only match whole
        /// bytes.
        /// </summary>
        private static string Hex(byte[] bytes) {
            return BitConverter.ToString(bytes);
        }

        private string Target() {
            File.WriteAllText(Path.Combine(dir, "app.exe"), "app");
            return Path.Combine(dir, "app.exe");
        }

        [Fact]
        public void CreatesShortcutsWhereTheLinesPutThem() {
            string target = Hex(Encoding.Default.GetBytes(Target() + "\0"));
            Directory.CreateDirectory(Path.Combine(dir, "work"));
            // The comment, empty and whitespace-only lines are skipped, so "Links" becomes the
            // folder. The fourth field is the working directory, and the fifth names another
            // folder.
            Run("# a comment\n\n \t \n  Links\n\"app.exe\", App, My app\napp.exe, Other, %SLC_TEST_WORD% tool, work, More\n");

            string app = Hex(File.ReadAllBytes(Path.Combine(dir, "Links", "App.lnk")));
            Assert.Contains(target, app);
            Assert.Contains(Hex(Encoding.Unicode.GetBytes("My app")), app);
            string other = Hex(File.ReadAllBytes(Path.Combine(dir, "More", "Other.lnk")));
            Assert.Contains(target, other);
            Assert.Contains(Hex(Encoding.Unicode.GetBytes("Expanded tool")), other);
            Assert.Contains(Hex(Encoding.Unicode.GetBytes(Path.Combine(dir, "work"))), other);
        }

        [Fact]
        public void SkipsMissingTargetsLinesBeforeTheFolderAndExistingShortcuts() {
            Target();
            Directory.CreateDirectory(Path.Combine(dir, "Links"));
            File.WriteAllText(Path.Combine(dir, "Links", "Kept.lnk"), "old");
            // "Early" comes before any folder line, so no Early.lnk may appear anywhere.
            Run("app.exe, Early\nLinks\nmissing.exe, Missing\napp.exe, Kept, New description\n");

            Assert.Empty(Directory.GetFiles(dir, "Early.lnk", SearchOption.AllDirectories));
            Assert.False(File.Exists(Path.Combine(dir, "Links", "Missing.lnk")));
            // An existing shortcut is left alone rather than overwritten.
            Assert.Equal("old", File.ReadAllText(Path.Combine(dir, "Links", "Kept.lnk")));
        }

        [Fact]
        public void LogFileHoldsWhatTheConsolePrinted() {
            Target();
            string output = Run("Links\napp.exe, App\n");

            Assert.Equal(output, LogFile());
            // Each log line starts with a yyyyMMdd_HHmmss.ffffff-style stamp, then " :: ".
            Assert.Matches(@"\n\d{8}_\d{6}\.\d{6} :: Successfully Created shortcut for :: app.exe, App\r?\n", output);
        }

        [Theory]
        [InlineData("", "Shortcuts file is empty.")]
        [InlineData(null, "Shortcuts.txt")]
        public void ReportsAnEmptyOrMissingListAndStillWaitsForEnter(string shortCuts, string message) {
            string output = Run(shortCuts);

            Assert.Contains("Exception occured :: ", output);
            Assert.Contains(message, output);
            // Even after an error, the prompt is the last thing printed.
            Assert.EndsWith(":: Press Enter to exit...", output.TrimEnd());
            Assert.Equal(output, LogFile());
        }
    }
}
