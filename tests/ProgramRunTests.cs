/*
 * Runs the built set-list program as a separate process on a small CSV and checks what it prints
 * and writes. Run prepares a private temporary folder with the input and the HTML template,
 * launches the program there and returns the folder and console output, which each test then
 * inspects.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SetListGenerator.Tests
{
    public class ProgramRunTests
    {
        /// <summary>
        /// Twenty column names; each song row below carries exactly twenty fields, while the
        /// five-field row in the failure test is rejected.
        /// </summary>
        const string Header = "Title,Sam,Dana,Riley,Drum intro,Keys can wait,No keys at end,Guitar can wait,No guitar at end,Guitar,Bass tuning,No bass at end,Bass can wait,Opener,Closer,First five,Last three,First set,Second set,Last set";
        static readonly string[] Titles = { "Alpha", "Bravo", "Charlie", "Delta" };

        // Starts the built program in a fresh folder holding the given input and the shipped template.
        static (string dir, string output) Run(string csv)
        {
            string dir = Path.Combine(Path.GetTempPath(), "setlist-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, Program.INPUT_FILE), csv);
            File.Copy(Path.Combine(AppContext.BaseDirectory, Program.INPUT_HTML_TEMPLATE), Path.Combine(dir, Program.INPUT_HTML_TEMPLATE));
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
            // The program's own assembly is passed to dotnet, so the child process runs the same
            // build the tests reference.
            start.ArgumentList.Add(typeof(Program).Assembly.Location);
            using Process process = Process.Start(start);
            // Standard output is drained before waiting, so a full pipe buffer cannot block the
            // child process.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Exit code 0 is required even when the input is rejected, as the illegal-line case
            // shows.
            Assert.Equal(0, process.ExitCode);
            return (dir, output);
        }

        [Fact]
        public void WritesEverySongOnceIntoTextAndHtml()
        {
            string csv = Header + "\n"
                + "Alpha,x,,,x,,,,,1,E,,,,,,,,,\n"
                + "Bravo,,x,,,x,,,,2,D,,,,,,,,,\n"
                + "Charlie,,,x,,,x,,,3,E,,,,,,,,,\n"
                + "Delta,x,,,,,,x,,1,D,,,,,,,,,\n"
                + "SET_BREAK,0,2\nEND\n";
            var (dir, _) = Run(csv);

            string text = File.ReadAllText(Path.Combine(dir, Program.OUTPUT_TEXT_FILE));
            Assert.StartsWith("Total score:", text);
            string[] lines = text.Split('\n');
            foreach (string title in Titles)
                Assert.Single(lines, l => l.StartsWith(title + " "));

            string html = File.ReadAllText(Path.Combine(dir, Program.OUTPUT_HTML_FILE));
            Assert.All(Titles, t => Assert.Contains(t, html));
            Assert.DoesNotContain("SETCONTENT1", html);
            Assert.DoesNotContain("SETCONTENT3", html);
        }

        [Fact]
        public void RowWithWrongColumnCountStopsBeforeWriting()
        {
            var (dir, output) = Run(Header + "\nAlpha,x,,,x\n");

            Assert.Contains("Illegal line", output);
            Assert.False(File.Exists(Path.Combine(dir, Program.OUTPUT_TEXT_FILE)));
        }
    }
}
