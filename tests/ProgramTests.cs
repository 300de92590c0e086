/*
 * Runs the built PdfToHtml.dll as a child dotnet process and checks the files, output and exit
 * codes it produces. MakePdf writes PDFs with one Helvetica text line per page into a temp
 * directory, and Run starts the program with the given arguments and returns its exit code and
 * captured standard output. The tests cover per-page HTML with escaped text, deletion of stale
 * page files, the -v flag, and exit codes 1 to 4 for bad input.
 */
using System;
using System.Diagnostics;
using System.IO;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace PdfToHtml.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own fresh directory.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        private static (int ExitCode, string Output) Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PdfToHtml.dll"));
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using var process = Process.Start(start);
            // Reading all output before WaitForExit keeps a full output pipe from blocking the
            // child.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        private string MakePdf(string name, params string[] pageTexts)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (var text in pageTexts)
            {
                // At (50, 700) points on A4, the 12pt text sits near the top of the page.
                builder.AddPage(PageSize.A4).AddText(text, 12, new PdfPoint(50, 700), font);
            }
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

        [Fact]
        public void ConvertsEachPageAndDeletesOnlyEarlierOutputs()
        {
            string pdf = MakePdf("doc.pdf", "First<page>", "Second&page");
            // Only doc.pdf-9.html matches the "<pdf>-<n>.html" pattern; the different prefix and
            // the .bak suffix must keep the other two alive.
            foreach (var old in new[] { "doc.pdf-9.html", "olddoc.pdf-3.html", "doc.pdf-3.html.bak" })
            {
                File.WriteAllText(Path.Combine(dir, old), "old");
            }

            Assert.Equal(0, Run(pdf).ExitCode);

            string page1 = File.ReadAllText(pdf + "-1.html");
            string page2 = File.ReadAllText(pdf + "-2.html");
            Assert.Contains("First&lt;page&gt;", page1);
            Assert.DoesNotContain("Second", page1);
            Assert.Contains("Second&amp;page", page2);
            Assert.DoesNotContain("<!--", page1 + page2);
            Assert.False(File.Exists(pdf + "-9.html"));
            Assert.True(File.Exists(Path.Combine(dir, "olddoc.pdf-3.html")));
            Assert.True(File.Exists(pdf + "-3.html.bak"));
        }

        [Fact]
        public void VersionFlagPrintsOnlyTheVersion()
        {
            var (exitCode, output) = Run("-v");
            Assert.Equal(0, exitCode);
            Assert.Matches(@"^\d+(\.\d+){3}\s*$", output);
        }

        [Fact]
        public void BadInputEndsWithItsOwnExitCode()
        {
            Assert.Equal(1, Run().ExitCode);
            Assert.Equal(2, Run(Path.Combine(dir, "missing.pdf")).ExitCode);
            // No page texts means a PDF with zero pages.
            Assert.Equal(3, Run(MakePdf("empty.pdf")).ExitCode);

            string notPdf = Path.Combine(dir, "text.pdf");
            File.WriteAllText(notPdf, "not a pdf");
            var (exitCode, output) = Run(notPdf);
            Assert.Equal(4, exitCode);
            Assert.Contains("Exception: ", output);
        }
    }
}
