/*
 * Converts a Word, PowerPoint or Excel file to PDF from the command line by driving the installed
 * Office application through COM interop, choosing the application from the source file's
 * extension. Main sends the file to one converter per application. Each converter starts its
 * application with alerts off, arms a one-shot timer, opens the file and exports it, then releases
 * its COM objects in a finally block through the matching cleanup method. If the timer fires
 * first, its handler runs the same cleanup on a timer thread and also kills every process of that
 * application by name. The exit code is 1 for success, -1 for a failed conversion and 0 for bad
 * arguments, unsupported types or unexpected exceptions.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Timer = System.Timers.Timer;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace DataConvertCSharp
{
    class Program
    {
        /// <summary>
        /// Timer interval in milliseconds, shared by all three converters, so 5000 gives each
        /// guarded stretch five seconds before the timeout handler fires.
        /// </summary>
        private static int TIMEOUT = 5000;
        /// <summary>
        /// These values become the process exit code: Error covers usage and unsupported-type
        /// problems, while Failure means a converter ran and returned false.
        /// </summary>
        private enum Result { Error = 0, Success = 1, Failure = -1 };
        static int Main(string[] args)
        {
            // With fewer than two arguments the program prints usage and exits with 0; a third
            // argument, when present, is taken as the password.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: DataConvertCSharp <sourcePath> <destinationPath> [password]");
                return (int)Result.Error;
            }

            string sourcePath = args[0];
            string destinationPath = args[1];
            // Null when no password is given; only the Word and Excel paths pass it on, and the
            // PowerPoint path ignores it.
            string password = args.Length > 2 ? args[2] : null;

            // Lowercased so the switch ignores case: "Report.DOCX" yields ".docx" and goes to
            // Word, while a path with no extension yields an empty string and falls to the default
            // case.
            string extension = System.IO.Path.GetExtension(sourcePath).ToLower();

            try
            {
                bool result;
                switch (extension)
                {
                    case ".doc":
                    case ".dot":
                    case ".odt":
                    case ".txt":
                    case ".rtf":
                    case ".xps":
                    case ".docm":
                    case ".docx":
                        result = ConvertWordToPdf(sourcePath, destinationPath, password);
                        break;
                    case ".ppt":
                    case ".pptx":
                        result = ConvertPowerPointToPdf(sourcePath, destinationPath);
                        break;
                    case ".xls":
                    case ".xlsx":
                        result = ConvertExcelToPdf(sourcePath, destinationPath, password);
                        break;
                    default:
                        // Thrown so that the catch below handles it, printing the message and
                        // returning Error (0) rather than Failure.
                        throw new NotSupportedException($"Unsupported file type: {extension}");
                }

                return result ? (int)Result.Success : (int)Result.Failure;
            }
            catch (NotSupportedException ex)
            {
                Console.WriteLine(ex.Message);
                return (int)Result.Error;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Unhandled exception: {ex.Message}");
                return (int)Result.Error;
            }
        }

        /// <summary>
        /// Opens the document read-only, letting Word attempt a repair, then writes the whole
        /// document to destinationPath as one PDF. Returns false if opening or export throws, or if
        /// Open yields null.
        /// </summary>
        private static bool ConvertWordToPdf(string sourcePath, string destinationPath, string password)
        {
            Word.Application wordApp = null;
            Word.Document wordDoc = null;
            Timer timer;

            try
            {
                wordApp = new Word.Application
                {
                    DisplayAlerts = Word.WdAlertLevel.wdAlertsNone
                };

                // One-shot timer: with AutoReset false, Elapsed fires once, TIMEOUT ms after
                // Start, unless the timer is stopped earlier.
                timer = new(TIMEOUT)
                {
                    AutoReset = false
                };

                // Runs on a thread-pool thread while Open may still be blocking the main thread.
                // The lambda captures the variables wordApp and wordDoc themselves, so it sees
                // whatever they hold when it fires. Because the timer is stopped right after Open,
                // wordDoc is normally still null at that point, so the handler only quits the
                // application and kills the processes.
                timer.Elapsed += (sender, e) =>
                {
                    Console.WriteLine("Operation timed out.");
                    timer.Stop();
                    CleanupWord(wordApp, wordDoc);
                };

                timer.Start();

                // ReadOnly and AddToRecentFiles set to false leave the source file and Word's
                // recent-files list unchanged, and Visible false keeps the window hidden.
                wordDoc = wordApp.Documents.Open(
                    sourcePath,
                    ReadOnly: true,
                    AddToRecentFiles: false,
                    Visible: false,
                    OpenAndRepair: true,
                    PasswordDocument: password);

                // The timer is stopped here, so the TIMEOUT limit covers only opening the
                // document, not the PDF export below.
                timer.Stop();

                if (wordDoc == null)
                {
                    Console.WriteLine("The document could not be opened.");
                    return false;
                }

                // Exports the whole document content optimized for print, with no bookmarks,
                // structure tags on, fonts that cannot be embedded drawn as bitmaps, and no
                // PDF/A-1 compliance.
                wordDoc.ExportAsFixedFormat(
                    OutputFileName: destinationPath,
                    ExportFormat: Word.WdExportFormat.wdExportFormatPDF,
                    OpenAfterExport: false,
                    OptimizeFor: Word.WdExportOptimizeFor.wdExportOptimizeForPrint,
                    Range: Word.WdExportRange.wdExportAllDocument,
                    From: 1,
                    To: 1,
                    Item: Word.WdExportItem.wdExportDocumentContent,
                    IncludeDocProps: false,
                    KeepIRM: true,
                    CreateBookmarks: Word.WdExportCreateBookmarks.wdExportCreateNoBookmarks,
                    DocStructureTags: true,
                    BitmapMissingFonts: true,
                    UseISO19005_1: false);

                Console.WriteLine("Word document converted successfully to PDF!");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error during Word to PDF conversion: {ex.Message}");
                return false;
            }
            finally
            {
                // With killProcesses false, the normal path only releases the COM objects and
                // quits this Word instance; no other WINWORD processes are touched.
                CleanupWord(wordApp, wordDoc, killProcesses: false);
            }
        }

        /// <summary>
        /// Called from both the timeout handler and the finally block, so it can run twice for one
        /// conversion. Every step swallows its own errors so that a second call on already-closed
        /// objects cannot throw. Only the timeout handler kills the WINWORD processes.
        /// </summary>
        private static void CleanupWord(Word.Application wordApp, Word.Document wordDoc, bool killProcesses = true)
        {
            // With a null document the null-conditional skips Close, but ReleaseComObject still
            // receives null and throws, and this catch absorbs the exception.
            try
            {
                wordDoc?.Close(Word.WdSaveOptions.wdDoNotSaveChanges);
                Marshal.ReleaseComObject(wordDoc);
            }
            catch
            {
                // Ignore cleanup errors
            }

            try
            {
                // This block runs even if the document step failed, because the two try blocks are
                // independent of each other.
                wordApp?.Quit(Word.WdSaveOptions.wdDoNotSaveChanges);
                Marshal.ReleaseComObject(wordApp);
            }
            catch
            {
                // Ignore cleanup errors
            }

            // Forcing a collection and waiting for finalizers lets COM wrappers that were never
            // released explicitly, such as the Documents collection used in Open, drop their
            // references too.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (killProcesses)
            {
                KillWordProcesses();
            }
        }

        private static void KillWordProcesses()
        {
            // Matches by process name only, so every WINWORD process visible to this program is
            // targeted, not just the one started here. A process that has already exited or cannot
            // be killed throws, and the loop skips it.
            foreach (var process in Process.GetProcessesByName("WINWORD"))
            {
                try
                {
                    process.Kill();
                }
                catch
                {
                    // Ignore errors
                }
            }
        }

        /// <summary>
        /// Opens the presentation and saves it as PDF to destinationPath, returning false if either
        /// step throws. Unlike the Word path, no password is used, and the timer covers both
        /// opening and saving.
        /// </summary>
        private static bool ConvertPowerPointToPdf(string sourcePath, string destinationPath)
        {
            PowerPoint.Application powerPointApp = null;
            PowerPoint.Presentation ppt = null;
            Timer timer;

            try
            {
                powerPointApp = new PowerPoint.Application
                {
                    DisplayAlerts = PowerPoint.PpAlertLevel.ppAlertsNone
                };

                timer = new(TIMEOUT)
                {
                    AutoReset = false
                };

                timer.Elapsed += (sender, e) =>
                {
                    Console.WriteLine("PowerPoint to PDF conversion timed out.");
                    timer.Stop();
                    CleanupPowerPoint(powerPointApp, ppt);
                };

                timer.Start();
                // The three msoFalse arguments are ReadOnly, Untitled and WithWindow, so the file
                // opens editable, keeps its own name and shows no window.
                ppt = powerPointApp.Presentations.Open(sourcePath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
                ppt.SaveAs(destinationPath, PowerPoint.PpSaveAsFileType.ppSaveAsPDF, Microsoft.Office.Core.MsoTriState.msoTriStateMixed);

                Console.WriteLine("PowerPoint document converted successfully to PDF.");
                // The timer is stopped only after SaveAs returns, so a slow export can also
                // trigger the timeout handler.
                timer.Stop();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error during PowerPoint to PDF conversion: {ex.Message}");
                return false;
            }
            finally
            {
                // The normal path quits this PowerPoint instance without killing other POWERPNT
                // processes.
                CleanupPowerPoint(powerPointApp, ppt, killProcesses: false);
            }
        }

        /// <summary>
        /// Same two-stage release as CleanupWord, followed, from the timeout handler only, by
        /// killing every POWERPNT process for this user.
        /// </summary>
        private static void CleanupPowerPoint(PowerPoint.Application powerPointApp, PowerPoint.Presentation powerPointDoc, bool killProcesses = true)
        {
            try
            {
                // With a null presentation, Close is skipped and the release call throws into the
                // catch below.
                powerPointDoc?.Close();
                Marshal.ReleaseComObject(powerPointDoc);
            }
            catch
            {
                // Ignore cleanup errors
            }

            try
            {
                if (powerPointApp != null)
                {
                    powerPointApp.Quit();
                    Marshal.ReleaseComObject(powerPointApp);
                }
            }
            catch
            {
                // Ignore cleanup errors
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (killProcesses)
            {
                KillPowerPointProcesses();
            }
        }

        private static void KillPowerPointProcesses()
        {
            foreach (var process in Process.GetProcessesByName("POWERPNT"))
            {
                try
                {
                    process.Kill();
                }
                catch
                {
                    // Ignore errors
                }
            }
        }

        /// <summary>
        /// Exports each worksheet to its own PDF next to destinationPath instead of writing
        /// destinationPath itself. Returns true only if every sheet exports.
        /// </summary>
        private static bool ConvertExcelToPdf(string sourcePath, string destinationPath, string password)
        {
            Excel.Application excelApp = null;
            Excel.Workbook? workbook = null;
            Timer timer;

            try
            {
                excelApp = new Excel.Application
                {
                    DisplayAlerts = false
                };

                timer = new(TIMEOUT)
                {
                    AutoReset = false
                };

                timer.Elapsed += (sender, e) =>
                {
                    Console.WriteLine("Excel to PDF conversion timed out.");
                    timer.Stop();
                    CleanupExcel(excelApp, workbook);
                };

                timer.Start();
                // Password is null when none was given; the timer stays armed through the whole
                // sheet loop below.
                workbook = excelApp.Workbooks.Open(sourcePath, Password: password);

                // Worksheets holds only worksheets, so chart sheets get no PDF. An exception on
                // any sheet ends the loop and returns false, leaving the PDFs already written on
                // disk.
                foreach (Excel.Worksheet sheet in workbook.Worksheets)
                {
                    string sheetName = sheet.Name;

                    // Example: destinationPath "out\report.pdf" and sheet "Summary" give
                    // "out\report_Summary.pdf". The sheet name is inserted as it stands.
                    string sheetPdfPath = System.IO.Path.Combine(
                        System.IO.Path.GetDirectoryName(destinationPath),
                        System.IO.Path.GetFileNameWithoutExtension(destinationPath) + $"_{sheetName}.pdf");

                    Console.WriteLine($"Processing sheet: {sheetName}");

                    sheet.ExportAsFixedFormat(
                        Excel.XlFixedFormatType.xlTypePDF,
                        sheetPdfPath
                    );

                    Console.WriteLine($"Sheet {sheetName} exported successfully.");
                }

                timer.Stop();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error during Excel to PDF conversion: {ex.Message}");
                return false;
            }
            finally
            {
                // The finally block runs on both success and error, but it does not kill EXCEL
                // processes.
                CleanupExcel(excelApp, workbook, killProcesses: false);
            }
        }

        /// <summary>
        /// Same two-stage release as CleanupWord, followed, from the timeout handler only, by
        /// killing every EXCEL process for this user.
        /// </summary>
        private static void CleanupExcel(Excel.Application excelApp, Excel.Workbook excelDoc, bool killProcesses = true)
        {
            try
            {
                if (excelDoc != null)
                {
                    excelDoc.Close(SaveChanges: false);
                }
                // The null check guards only Close, so with a null workbook this release call
                // throws into the catch.
                Marshal.ReleaseComObject(excelDoc);
            }
            catch
            {
                // Ignore cleanup errors
            }

            try
            {
                if (excelApp != null)
                {
                    excelApp.Quit();
                    Marshal.ReleaseComObject(excelApp);
                }
            }
            catch
            {
                // Ignore cleanup errors
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (killProcesses)
            {
                KillExcelProcesses();
            }
        }

        private static void KillExcelProcesses()
        {
            // The same name-based kill as for Word, applied to EXCEL processes.
            foreach (var process in Process.GetProcessesByName("EXCEL"))
            {
                try
                {
                    process.Kill();
                }
                catch
                {
                    // Ignore errors
                }
            }
        }
    }
}
