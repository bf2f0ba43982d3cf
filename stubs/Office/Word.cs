// Stand-in for Microsoft Word's interop API, which cannot run on this platform: a document is read
// as its paragraphs' text and exported as a PDF of that text.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public enum WdAlertLevel { wdAlertsNone }
    public enum WdExportFormat { wdExportFormatPDF }
    public enum WdExportOptimizeFor { wdExportOptimizeForPrint }
    public enum WdExportRange { wdExportAllDocument }
    public enum WdExportItem { wdExportDocumentContent }
    public enum WdExportCreateBookmarks { wdExportCreateNoBookmarks }
    public enum WdSaveOptions { wdDoNotSaveChanges }

    public class Application
    {
        public WdAlertLevel DisplayAlerts { get; set; }

        public Documents Documents { get; } = new();

        public void Quit(WdSaveOptions SaveChanges) { }
    }

    public class Documents
    {
        /// <summary>
        /// Reads word/document.xml of a package (content.xml for ODF), else the file as plain
        /// text. The stand-in opens no encrypted files, so the password is not used.
        /// </summary>
        public Document Open(string FileName, bool ReadOnly, bool AddToRecentFiles, bool Visible, bool OpenAndRepair, string PasswordDocument = null)
        {
            var package = OfficeFile.ReadPackage(FileName);
            if (package == null)
            {
                return new Document(File.ReadAllLines(FileName).ToList());
            }
            var body = package.GetValueOrDefault("word/document.xml") ?? package.GetValueOrDefault("content.xml")
                ?? throw new InvalidDataException($"{FileName} holds no document.");
            return new Document(OfficeFile.Paragraphs(body));
        }
    }

    public class Document
    {
        private readonly List<string> paragraphs;

        internal Document(List<string> paragraphs) => this.paragraphs = paragraphs;

        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport, WdExportOptimizeFor OptimizeFor, WdExportRange Range, int From, int To, WdExportItem Item, bool IncludeDocProps, bool KeepIRM, WdExportCreateBookmarks CreateBookmarks, bool DocStructureTags, bool BitmapMissingFonts, bool UseISO19005_1) =>
            OfficeFile.WritePdf(OutputFileName, [paragraphs]);

        public void Close(WdSaveOptions SaveChanges) { }
    }
}
