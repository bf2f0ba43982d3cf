// Stand-in for Microsoft Excel's interop API, which cannot run on this platform: a workbook is read
// as its worksheets' rows and each worksheet is exported as a PDF of its rows.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFixedFormatType { xlTypePDF }

    public class Application
    {
        public bool DisplayAlerts { get; set; }

        public Workbooks Workbooks { get; } = new();

        public void Quit() { }
    }

    public class Workbooks
    {
        /// <summary>
        /// Reads the sheet names of xl/workbook.xml in order and the Nth sheet's rows from
        /// xl/worksheets/sheetN.xml, else the file as plain text on one sheet named Sheet1. The
        /// stand-in opens no encrypted files, so the password is not used.
        /// </summary>
        public Workbook Open(string Filename, string Password = null)
        {
            var package = OfficeFile.ReadPackage(Filename);
            if (package == null)
            {
                return new Workbook([new Worksheet("Sheet1", File.ReadAllLines(Filename).ToList())]);
            }
            var sharedStrings = package.GetValueOrDefault("xl/sharedStrings.xml")?.Elements().Select(OfficeFile.Text).ToList();
            var names = package["xl/workbook.xml"].Descendants().Where(e => e.Name.LocalName == "sheet").Select(e => (string)e.Attribute("name"));
            return new Workbook(names.Select((name, i) => new Worksheet(name, Rows(package.GetValueOrDefault($"xl/worksheets/sheet{i + 1}.xml"), sharedStrings))).ToList());
        }

        /// <summary>
        /// A line per row, its cells' values joined by spaces. A cell of type s holds an index into
        /// the shared strings, one of type inlineStr its own text.
        /// </summary>
        private static List<string> Rows(XElement sheet, List<string> sharedStrings) =>
            sheet?.Descendants().Where(e => e.Name.LocalName == "row")
                .Select(row => string.Join(" ", row.Elements().Select(cell => (string)cell.Attribute("t") switch
                {
                    "s" => sharedStrings[int.Parse(cell.Elements().First(e => e.Name.LocalName == "v").Value)],
                    "inlineStr" => OfficeFile.Text(cell),
                    _ => cell.Elements().FirstOrDefault(e => e.Name.LocalName == "v")?.Value,
                })))
                .ToList() ?? [];
    }

    public class Workbook
    {
        internal Workbook(List<Worksheet> worksheets) => Worksheets = worksheets;

        public List<Worksheet> Worksheets { get; }

        public void Close(object SaveChanges) { }
    }

    public class Worksheet
    {
        private readonly List<string> rows;

        internal Worksheet(string name, List<string> rows) => (Name, this.rows) = (name, rows);

        public string Name { get; }

        public void ExportAsFixedFormat(XlFixedFormatType Type, string Filename) =>
            OfficeFile.WritePdf(Filename, [rows]);
    }
}
