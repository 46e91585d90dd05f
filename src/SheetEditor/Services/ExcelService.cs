/*
 * Moves element row data between the editor and an .xlsx workbook, using Syncfusion XlsIO and WPF
 * file dialogs. Export writes one worksheet with a fixed header row. Columns A–E carry context and
 * F–H the three parameter values; the sheet is styled, turned into a table, saved and opened
 * through the shell. Import reads the first worksheet, finds its columns by header text, matches
 * rows to the given list by Element ID, and writes differing parameter values straight onto those
 * row objects. It returns how many rows changed. Both methods show a TaskDialog and give up if the
 * target file is locked.
 */
namespace teltaVik.SheetEditor.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using teltaVik.SheetEditor.Models;
    using Microsoft.Win32;
    using Syncfusion.XlsIO;

    /// <summary>
    /// Service für Excel-Import und -Export.
    /// </summary>
    public class ExcelService
    {
        /// <summary>
        /// Exportiert Element-Daten nach Excel.
        /// </summary>
        public string ExportToExcel(List<ElementRowData> elements, string category, Document doc)
        {
            // Null tells the caller nothing was written. That happens for empty input, a cancelled
            // dialog or a locked file.
            if (elements == null || elements.Count == 0)
                return null;

            // An unsaved document has an empty PathName, so the fallback name "Projekt" is used.
            string projectName = Path.GetFileNameWithoutExtension(doc.PathName);
            if (string.IsNullOrEmpty(projectName))
                projectName = "Projekt";

            // The suggested name combines project, category and a timestamp down to seconds, so
            // repeated exports do not collide by default.
            string fileName = $"{projectName}_{category}_{DateTime.Now:yyyyMMdd_HHmmss}.xlsx";

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Title = "Excel-Datei speichern",
                Filter = "Excel-Dateien (*.xlsx)|*.xlsx",
                FileName = fileName,
                DefaultExt = ".xlsx"
            };

            // ShowDialog returns bool?, so both false and null count as cancel.
            if (saveFileDialog.ShowDialog() != true)
                return null;

            string filePath = saveFileDialog.FileName;

            using (ExcelEngine excelEngine = new ExcelEngine())
            {
                IApplication app = excelEngine.Excel;
                app.DefaultVersion = ExcelVersion.Xlsx;

                IWorkbook workbook = app.Workbooks.Create(1);
                IWorksheet worksheet = workbook.Worksheets[0];

                // The category becomes the sheet name after removing characters Excel forbids and
                // trimming to 31 characters.
                worksheet.Name = SanitizeSheetName(category);

                // Farben definieren
                System.Drawing.Color lockedColor = System.Drawing.Color.FromArgb(245, 245, 245); // Hellgrau für gesperrte Felder
                System.Drawing.Color editableColor = System.Drawing.Color.FromArgb(230, 255, 230); // Hellgrün für editierbare Felder

                // Header setzen
                worksheet.Range["A1"].Text = "Element ID";
                // ImportFromExcel finds its columns by these exact header texts. Renaming "Element
                // ID" or the three E_ headers stops that column from being imported.
                worksheet.Range["B1"].Text = "MEP Raum-Nr.";
                worksheet.Range["C1"].Text = "MEP Raumname";
                worksheet.Range["D1"].Text = "Familie";
                worksheet.Range["E1"].Text = "Typ";
                worksheet.Range["F1"].Text = "E_01_System";
                worksheet.Range["G1"].Text = "E_02_Kennzeichen";
                worksheet.Range["H1"].Text = "E_03_Index";

                // Data starts in row 2, one row per element in list order.
                int row = 2;

                foreach (ElementRowData element in elements)
                {
                    // Explizite Text-Konvertierung für ElementId
                    worksheet.Range["A" + row].Text = element.ElementId.ToString();  // Long als Text
                    worksheet.Range["B" + row].Text = element.MEPRaumNummer;
                    worksheet.Range["C" + row].Text = element.MEPRaumName;
                    worksheet.Range["D" + row].Text = element.Familie;
                    worksheet.Range["E" + row].Text = element.Typ;
                    worksheet.Range["F" + row].Text = element.E_01_System;
                    worksheet.Range["G" + row].Text = element.E_02_Kennzeichen;
                    worksheet.Range["H" + row].Text = element.E_03_Index;

                    row++;
                }

                // With n elements the last data row is n+1. For example, 3 elements fill rows 2–4
                // and lastRow is 4. Non-empty input guarantees lastRow is at least 2.
                int lastRow = row - 1;

                // Formatierung: Gesperrte Felder (A-E) grau, editierbare (F-H) grün
                if (lastRow >= 2)
                {
                    // Gesperrte Felder (Spalten A-E) - grau
                    worksheet.Range["A2:E" + lastRow].CellStyle.Color = lockedColor;

                    // Editierbare Felder (Spalten F-H) - grün
                    worksheet.Range["F2:H" + lastRow].CellStyle.Color = editableColor;

                    // Formatiere Spalten F-H als TEXT (verhindert automatische Zahl-Konvertierung)
                    worksheet.Range["F2:H" + lastRow].NumberFormat = "@";  // "@" = Text-Format
                }

                // Header-Formatierung - dunkler Hintergrund mit weißer Schrift
                IRange headerRange = worksheet.Range["A1:H1"];
                // The header gets a dark fill, white bold text.
                headerRange.CellStyle.Color = System.Drawing.Color.FromArgb(42, 59, 102); // #2A3B66
                headerRange.CellStyle.Font.Color = ExcelKnownColors.White;
                headerRange.CellStyle.Font.Bold = true;

                // Rahmen für bessere Lesbarkeit
                IRange dataRange = worksheet.Range["A1:H" + lastRow];
                // Borders cover the header and every data row.
                dataRange.CellStyle.Borders[ExcelBordersIndex.EdgeLeft].LineStyle = ExcelLineStyle.Thin;
                dataRange.CellStyle.Borders[ExcelBordersIndex.EdgeLeft].Color = ExcelKnownColors.Grey_25_percent;
                dataRange.CellStyle.Borders[ExcelBordersIndex.EdgeRight].LineStyle = ExcelLineStyle.Thin;
                dataRange.CellStyle.Borders[ExcelBordersIndex.EdgeRight].Color = ExcelKnownColors.Grey_25_percent;
                dataRange.CellStyle.Borders[ExcelBordersIndex.InsideVertical].LineStyle = ExcelLineStyle.Thin;
                dataRange.CellStyle.Borders[ExcelBordersIndex.InsideVertical].Color = ExcelKnownColors.Grey_25_percent;

                // Excel-Tabelle erstellen
                IListObject table = worksheet.ListObjects.Create("Daten",
                    worksheet.Range["A1:H" + lastRow]);
                // Styles the table named "Daten", which spans the header and all data rows so row
                // 1 becomes its column headers.
                table.BuiltInTableStyle = TableBuiltInStyles.TableStyleMedium5;

                // Spaltenbreiten automatisch anpassen
                worksheet.UsedRange.AutofitColumns();

                // Prüfe ob Datei bereits existiert und gesperrt ist
                if (File.Exists(filePath) && IsFileLocked(filePath))
                {
                    // The lock check runs after the workbook is built, because the chosen file may
                    // already be open elsewhere and FileMode.Create would then fail.
                    TaskDialog.Show("Excel-Datei gesperrt",
                        $"Die Datei ist bereits geöffnet:\n\n{Path.GetFileName(filePath)}\n\n" +
                        "Bitte schließen Sie die Excel-Datei und versuchen Sie es erneut.");
                    // Returning here disposes the engine, so the built workbook is discarded.
                    return null;
                }

                // Dateistream verwenden für maximale Kompatibilität
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    // FileMode.Create replaces any existing file at the chosen path.
                    workbook.SaveAs(fileStream);
                }
            }

            // Excel-Datei öffnen
            try
            {
                // Opens the file with its associated application through the shell. Any failure is
                // ignored and the path is still returned.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filePath)
                {
                    UseShellExecute = true
                });
            }
            catch
            {
                // Wenn Datei nicht geöffnet werden kann, einfach ignorieren
            }

            return filePath;
        }

        /// <summary>
        /// Importiert Element-Daten aus Excel.
        /// </summary>
        public int ImportFromExcel(List<ElementRowData> elements)
        {
            // -1 means nothing was imported: empty list, cancelled dialog, locked file or missing
            // ID column. 0 means the file was read but no row differed.
            if (elements == null || elements.Count == 0)
                return -1;

            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "Excel-Datei importieren",
                Filter = "Excel-Dateien (*.xlsx)|*.xlsx",
                DefaultExt = ".xlsx"
            };

            if (openFileDialog.ShowDialog() != true)
                return -1;

            string filePath = openFileDialog.FileName;

            // Prüfe ob Datei gesperrt ist (in Excel geöffnet)
            if (IsFileLocked(filePath))
            {
                TaskDialog.Show("Excel-Datei gesperrt",
                    $"Die Datei ist noch in Excel geöffnet:\n\n{Path.GetFileName(filePath)}\n\n" +
                    "Bitte schließen Sie die Excel-Datei und versuchen Sie es erneut.");
                return -1;
            }

            int updated = 0;

            // ToDictionary throws if the list holds two rows with the same ElementId.
            Dictionary<long, ElementRowData> elementDict = elements.ToDictionary(e => e.ElementId, e => e);

            using (ExcelEngine excelEngine = new ExcelEngine())
            {
                IApplication app = excelEngine.Excel;

                // The file is opened read-only; the workbook is never saved back.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    IWorkbook workbook = app.Workbooks.Open(fileStream);
                    IWorksheet worksheet = workbook.Worksheets[0];

                    // Finde letzte Zeile
                    int lastRow = worksheet.UsedRange.LastRow;

                    // Finde Spalten-Indizes dynamisch
                    int idColumn = -1;
                    // Column indexes are 1-based, and -1 marks a missing header. A missing
                    // parameter column leaves that field untouched on every row.
                    int e01Column = -1;
                    int e02Column = -1;
                    int e03Column = -1;

                    // Suche nach Spalteninhalten (Zeile 1)
                    for (int col = 1; col <= worksheet.UsedRange.LastColumn; col++)
                    {
                        // Headers are trimmed and matched exactly and case-sensitively, so columns
                        // may appear in any order. If a header repeats, the last one wins.
                        string headerText = worksheet.Range[1, col].Text?.Trim() ?? "";

                        if (headerText == "Element ID")
                            idColumn = col;
                        else if (headerText == "E_01_System")
                            e01Column = col;
                        else if (headerText == "E_02_Kennzeichen")
                            e02Column = col;
                        else if (headerText == "E_03_Index")
                            e03Column = col;
                    }

                    // Ohne Spalte 'Element ID' ist kein Import möglich
                    if (idColumn == -1)
                    {
                        TaskDialog.Show("Import-Fehler",
                            "Spalte 'Element ID' wurde nicht gefunden.");
                        // Returning here disposes the stream and engine before reporting -1.
                        return -1;
                    }

                    // Daten importieren
                    for (int row = 2; row <= lastRow; row++)
                    {
                        // Rows whose ID is blank or not a number are skipped silently, as are IDs
                        // not in the given list.
                        string idValue = GetCellValue(worksheet, row, idColumn);

                        if (!string.IsNullOrEmpty(idValue) && long.TryParse(idValue, out long elementId))
                        {
                            if (elementDict.TryGetValue(elementId, out ElementRowData element))
                            {
                                // A blank cell reads as "" and still counts as a change. For
                                // example, an empty F cell replaces an existing E_01_System value
                                // "A" with "".
                                bool changed = false;

                                if (e01Column > 0)
                                {
                                    string value = GetCellValue(worksheet, row, e01Column);
                                    if (element.E_01_System != value)
                                    {
                                        element.E_01_System = value;
                                        changed = true;
                                    }
                                }

                                if (e02Column > 0)
                                {
                                    string value = GetCellValue(worksheet, row, e02Column);
                                    if (element.E_02_Kennzeichen != value)
                                    {
                                        element.E_02_Kennzeichen = value;
                                        changed = true;
                                    }
                                }

                                if (e03Column > 0)
                                {
                                    string value = GetCellValue(worksheet, row, e03Column);
                                    if (element.E_03_Index != value)
                                    {
                                        element.E_03_Index = value;
                                        changed = true;
                                    }
                                }

                                // Counts rows, not fields: a row with three changed values adds 1.
                                if (changed)
                                    updated++;
                            }
                        }
                    }
                }
            }

            return updated;
        }

        /// <summary>
        /// Liest einen Zellenwert als String.
        /// </summary>
        private string GetCellValue(IWorksheet sheet, int row, int col)
        {
            // Indexes are 1-based, matching the column numbers found from the header row.
            IRange cell = sheet.Range[row, col];

            // Text direkt lesen
            string text = cell.DisplayText;
            // Tries DisplayText first, then Text, Value and Value2, taking the first non-empty
            // result. Every result is trimmed, so whitespace-only text becomes "".
            if (!string.IsNullOrEmpty(text))
                return text.Trim();

            text = cell.Text;
            if (!string.IsNullOrEmpty(text))
                return text.Trim();

            if (cell.Value != null)
            {
                text = cell.Value.ToString();
                if (!string.IsNullOrEmpty(text))
                    return text.Trim();
            }

            if (cell.Value2 != null)
            {
                text = cell.Value2.ToString();
                if (!string.IsNullOrEmpty(text))
                    return text.Trim();
            }

            // An empty cell yields "", never null.
            return "";
        }

        /// <summary>
        /// Prüft ob eine Datei gesperrt ist (z.B. geöffnet in anderer Anwendung).
        /// </summary>
        private bool IsFileLocked(string filePath)
        {
            // A missing file counts as unlocked, so export can go on and create it.
            if (!File.Exists(filePath))
                return false;

            try
            {
                // Opening with FileShare.None raises IOException while another process holds the
                // file. Only that exception is caught; others propagate.
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// Sanitize Worksheet-Name (max 31 Zeichen, keine verbotenen Zeichen).
        /// </summary>
        private string SanitizeSheetName(string name)
        {
            // Null or empty input gets the default name "Daten".
            if (string.IsNullOrEmpty(name))
                return "Daten";

            // Verbotene Zeichen: \ / * [ ] : ?
            char[] invalidChars = { '\\', '/', '*', '[', ']', ':', '?' };
            // Removes each forbidden character everywhere. For example, "A/B:C" becomes "ABC".
            foreach (char c in invalidChars)
            {
                name = name.Replace(c.ToString(), "");
            }

            // Maximale Länge: 31 Zeichen
            if (name.Length > 31)
                name = name.Substring(0, 31);

            // If every character was stripped, falls back to "Daten".
            return string.IsNullOrEmpty(name) ? "Daten" : name;
        }
    }
}
