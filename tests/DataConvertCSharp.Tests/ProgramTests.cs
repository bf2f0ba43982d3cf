using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using UglyToad.PdfPig;
using Xunit;

namespace DataConvertCSharp.Tests
{
    /// <summary>
    /// Runs the program's own Main with command-line arguments on small packages written here,
    /// and reads the PDFs back.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private const string W = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"";
        private const string A = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"";
        private const string S = "xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"";

        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own directory, which Dispose
        /// removes with everything in it.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private (int Code, string Output) Run(params string[] args)
        {
            var output = new StringWriter();
            // Console output is swapped for the writer before invoking, so everything Main prints
            // during this call lands in output.
            Console.SetOut(output);
            // The entry point takes the argument array as its single parameter, so args is wrapped
            // in an object array; its return value is the exit code.
            var code = (int)Assembly.Load("DataConvertCSharp").EntryPoint.Invoke(null, [args]);
            return (code, output.ToString());
        }

        private string Package(string name, params (string Entry, string Xml)[] entries)
        {
            var path = Path.Combine(dir, name);
            // Each entry's writer is disposed before the next entry is created, and the zip is
            // finished when this method returns, before any caller reads the path.
            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            foreach (var (entry, xml) in entries)
            {
                using var writer = new StreamWriter(zip.CreateEntry(entry).Open());
                writer.Write(xml);
            }
            return path;
        }

        private static string[] Pages(string pdf)
        {
            using var document = PdfDocument.Open(pdf);
            return document.GetPages().Select(page => page.Text).ToArray();
        }

        [Fact]
        public void WordDocumentWithUpperCaseExtensionBecomesOnePdf()
        {
            var source = Package("report.DOCX", ("word/document.xml",
                $"<w:document {W}><w:body><w:p><w:r><w:t>Quarterly </w:t></w:r><w:r><w:t>report</w:t></w:r></w:p><w:p><w:r><w:t>All is well</w:t></w:r></w:p></w:body></w:document>"));
            var pdf = Path.Combine(dir, "report.pdf");
            // Stands for the user's own Word, which a conversion must leave running.
            File.Copy("/bin/sleep", Path.Combine(dir, "WINWORD"));
            // A copy of sleep named WINWORD runs for 60 seconds.
            using var word = Process.Start(Path.Combine(dir, "WINWORD"), "60");

            var (code, output) = Run(source, pdf);

            // Still running after 500 ms means the conversion left it alone; Kill then ends it.
            Assert.False(word.WaitForExit(500));
            word.Kill();
            Assert.Equal(1, code);
            Assert.Contains("Word document converted successfully to PDF!", output);
            var text = Assert.Single(Pages(pdf));
            Assert.Contains("Quarterly report", text);
            Assert.Contains("All is well", text);
        }

        [Fact]
        public void PresentationBecomesAPagePerSlideInSlideOrder()
        {
            static string Slide(string text) => $"<p:sld xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\" {A}><a:p><a:r><a:t>{text}</a:t></a:r></a:p></p:sld>";
            // Written out of order, so only the N in slideN.xml gives the order.
            var source = Package("deck.pptx", ("ppt/slides/slide2.xml", Slide("Second slide")), ("ppt/slides/slide1.xml", Slide("First slide")));
            var pdf = Path.Combine(dir, "deck.pdf");

            var (code, output) = Run(source, pdf);

            Assert.Equal(1, code);
            Assert.Contains("PowerPoint document converted successfully to PDF.", output);
            // Each slide starts a new page, so pages come out as first then second despite the
            // entry order.
            Assert.Equal(["First slide", "Second slide"], Pages(pdf));
        }

        [Fact]
        public void WorkbookBecomesAPdfPerSheetNamedBySheet()
        {
            var source = Package("book.xlsx",
                ("xl/workbook.xml", $"<workbook {S}><sheets><sheet name=\"Sales\"/><sheet name=\"Costs\"/></sheets></workbook>"),
                ("xl/sharedStrings.xml", $"<sst {S}><si><t>North</t></si><si><t>Rent</t></si></sst>"),
                ("xl/worksheets/sheet1.xml", $"<worksheet {S}><sheetData><row><c t=\"s\"><v>0</v></c><c><v>1234.5</v></c></row></sheetData></worksheet>"),
                ("xl/worksheets/sheet2.xml", $"<worksheet {S}><sheetData><row><c t=\"s\"><v>1</v></c><c><v>800</v></c></row></sheetData></worksheet>"));

            var (code, output) = Run(source, Path.Combine(dir, "out.pdf"));

            Assert.Equal(1, code);
            Assert.Contains("Processing sheet: Sales", output);
            Assert.Contains("Sheet Costs exported successfully.", output);
            // Sheet1's row is shared string 0, North, then the plain value 1234.5, joined by a
            // space; the test expects each sheet's PDF named after the destination with _ and the
            // sheet name added.
            Assert.Equal("North 1234.5", Assert.Single(Pages(Path.Combine(dir, "out_Sales.pdf"))));
            Assert.Equal("Rent 800", Assert.Single(Pages(Path.Combine(dir, "out_Costs.pdf"))));
        }

        [Fact]
        public void BadArgumentsAndUnsupportedTypesExitWithZero()
        {
            var (code, output) = Run("only-one.docx");
            Assert.Equal(0, code);
            Assert.Contains("Usage: DataConvertCSharp <sourcePath> <destinationPath> [password]", output);

            (code, output) = Run(Path.Combine(dir, "data.csv"), Path.Combine(dir, "data.pdf"));
            // data.csv is never created, so the type check must come before any attempt to read
            // the source.
            Assert.Equal(0, code);
            Assert.Contains("Unsupported file type: .csv", output);
        }

        [Theory]
        [InlineData("missing.docx", "Error during Word to PDF conversion: ")]
        [InlineData("missing.pptx", "Error during PowerPoint to PDF conversion: ")]
        [InlineData("missing.xlsx", "Error during Excel to PDF conversion: ")]
        public void MissingSourceFailsWithMinusOne(string name, string error)
        {
            var (code, output) = Run(Path.Combine(dir, name), Path.Combine(dir, "out.pdf"));

            Assert.Equal(-1, code);
            Assert.Contains(error, output);
        }
    }
}
