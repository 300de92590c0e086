/*
 * Converts the PDF named on the command line into one HTML file per page, written next to the
 * input as its full file name plus "-N.html". Main checks the arguments, deletes earlier outputs
 * that match that naming pattern, runs the EvoPdf converter, strips HTML comments from each page
 * and saves it. Exit codes tell failures apart: 1 for no argument, 2 for a missing file, 3 for
 * zero pages and 4 for any exception.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using EvoPdf.PdfToHtml;

namespace PdfToHtml
{
    class Program
    {
        /// <summary>
        /// Walks the InnerException chain from the outermost exception inward, putting each message
        /// on its own line; e must not be null because the do loop reads it before any check.
        /// </summary>
        private static string ExpandInnerException(Exception e)
        {
            string msg = String.Empty;
            do
            {
                msg += e.Message + Environment.NewLine;
            }
            while ((e = e.InnerException) != null);
            return msg;
        }

        /// <summary>
        /// Retries once a second with no limit, so the program blocks here until the delete
        /// succeeds.
        /// </summary>
        private static void TryDelete(string filename)
        {
            for (; ; )
            {
                try
                {
                    File.Delete(filename);
                    Console.WriteLine("Deleted: " + filename);
                    break;
                }
                catch
                {
                    Console.WriteLine("Failed to delete \"" + filename + "\", retrying");
                    Thread.Sleep(1000);
                }
            }
        }

        static void Main(string[] args)
        {
            var version = Assembly.GetEntryAssembly().GetName().Version.ToString();

            // "-v" is checked before the banner, so the output is only the version string.
            if (args.Length >= 1 && "-v".Equals(args[0]))
            {
                Console.WriteLine(version);
                return;
            }

            Console.WriteLine("PdfToHtml - Version: " + version);

            if (args.Length < 1)
            {
                Console.WriteLine("Syntax: PdfToHtml.exe path_to_file.pdf\n\nGenerated HTML files will be placed in the same directory as the input PDF file.");
                Environment.Exit(1);
            }

            string pdfFilename = args[0];

            if ("-v".Equals(pdfFilename))
            {
                Console.WriteLine(version);
                return;
            }

            Console.WriteLine("Input file: " + pdfFilename);

            if (!File.Exists(pdfFilename))
            {
                Console.WriteLine("Error: File does not exist - " + pdfFilename);
                Environment.Exit(2);
            }

            try
            {
                Console.WriteLine("Deleting previous HTML files");
                foreach (var file in Directory.EnumerateFiles(Path.GetDirectoryName(Path.GetFullPath(pdfFilename))))
                {
                    // Matches names made of a path separator, the input's file name, a dash,
                    // digits and ".html"; for report.pdf it deletes report.pdf-1.html and
                    // report.pdf-12.html but not report.pdf-a.html.
                    if (Regex.IsMatch(file, "(^|[\\\\/])" + Regex.Escape(Path.GetFileName(pdfFilename)) + "-\\d+\\.html$"))
                    {
                        TryDelete(file);
                    }
                }

                Console.WriteLine("Starting PDF to HTML conversion");
                PdfPageHtml[] htmlPages = new PdfToHtmlConverter().ConvertPdfPagesToHtml(pdfFilename);

                Console.WriteLine("Converted {0} pages from PDF to HTML", htmlPages.Length);
                // An empty page array is reported as an invalid PDF.
                if (htmlPages.Length == 0)
                {
                    Console.WriteLine("Error: Invalid PDF file - " + pdfFilename);
                    Environment.Exit(3);
                }

                Console.WriteLine("From: " + pdfFilename + "-1.html");
                Console.WriteLine("To: {0}-{1}.html)", pdfFilename, htmlPages.Length);
                // The lazy "[\s\S]*?" spans line breaks but stops at the first "-->", so each
                // comment is removed along with the whitespace after it.
                for (int i = 0; i < htmlPages.Length; i++)
                {
                    // Remove HTML comments
                    string htmlData = Regex.Replace(htmlPages[i].Html, "<!--[\\s\\S]*?-->\\s*", String.Empty);

                    // Page numbers start at 1, so i = 2 writes report.pdf-3.html, which matches
                    // the pattern deleted above.
                    string filename = pdfFilename + "-" + (i + 1) + ".html";
                    File.WriteAllText(filename, htmlData);
                    Console.WriteLine("Saved: " + filename);
                }

                Console.WriteLine("Done");
            }
            catch (Exception ex)
            {
                // Any failure in deleting, converting or writing ends the program here with exit
                // code 4.
                Console.WriteLine("Error: Failed to convert PDF to HTML - " + pdfFilename);
                Console.WriteLine("Exception: " + ExpandInnerException(ex));
                Environment.Exit(4);
            }
        }
    }
}
