// Stand-in for Microsoft PowerPoint's interop API, which cannot run on this platform: a
// presentation is read as its slides' text and saved as a PDF with a page per slide.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpAlertLevel { ppAlertsNone }
    public enum PpSaveAsFileType { ppSaveAsPDF }

    public class Application
    {
        public PpAlertLevel DisplayAlerts { get; set; }

        public Presentations Presentations { get; } = new();

        public void Quit() { }
    }

    public class Presentations
    {
        /// <summary>
        /// Reads ppt/slides/slideN.xml of a package in N order, else the file as plain text on one
        /// slide.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            var package = OfficeFile.ReadPackage(FileName);
            if (package == null)
            {
                return new Presentation([File.ReadAllLines(FileName).ToList()]);
            }
            var slides = package.Keys.Select(name => Regex.Match(name, @"^ppt/slides/slide(\d+)\.xml$"))
                .Where(m => m.Success)
                .OrderBy(m => int.Parse(m.Groups[1].Value))
                .Select(m => OfficeFile.Paragraphs(package[m.Value]));
            return new Presentation(slides.ToList());
        }
    }

    public class Presentation
    {
        private readonly List<List<string>> slides;

        internal Presentation(List<List<string>> slides) => this.slides = slides;

        public void SaveAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts) =>
            OfficeFile.WritePdf(FileName, slides);

        public void Close() { }
    }
}
