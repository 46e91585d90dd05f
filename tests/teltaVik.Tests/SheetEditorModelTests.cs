/*
 * Runs the Excel round trip of export, dry-run preview and import against a fresh TestProject. The
 * constructor points HOME at a unique temp folder, so the Documents/teltaVik output lands there,
 * and Dispose restores HOME and deletes that folder. xUnit builds a new instance for each test, so
 * no test sees another test's project or files. Between export and preview or import, tests change
 * single cells with ClosedXML. They then read results back through parameter values and the text
 * of the last TaskDialog.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.UI;
using ClosedXML.Excel;
using teltaVik.Common;
using teltaVik.SheetEditor;
using Xunit;

namespace teltaVik.Tests
{
    /// <summary>
    /// Tabellen Editor: Export, Vorschau (Dry-Run) und Import über die Excel-Datei.
    /// Der Ausgabeordner liegt unter einem eigenen HOME (Dokumente/teltaVik).
    /// </summary>
    public class SheetEditorModelTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix gives each test instance its own folder, so parallel or repeated runs
        /// never share output.
        /// </summary>
        private readonly string _home = Path.Combine(Path.GetTempPath(), "teltaVik-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved so that Dispose can put it back. If HOME was unset this is null, and setting null
        /// removes the variable again.
        /// </summary>
        private readonly string _originalHome = Environment.GetEnvironmentVariable("HOME");
        private readonly TestProject _project = new TestProject();

        public SheetEditorModelTests()
        {
            // Must happen before any export, because the output folder is derived from HOME, as
            // the assertion on the export path shows.
            Environment.SetEnvironmentVariable("HOME", _home);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", _originalHome);
            // The folder exists only after a successful export. When HOME is a file, as in the
            // failing-folder test, Exists is false and that test deletes the file itself.
            if (Directory.Exists(_home))
                Directory.Delete(_home, true);
        }

        /// <summary>
        /// Asserts success and then reads the static LastExportedFilePath. That static is the only
        /// way the tests learn where the file was written.
        /// </summary>
        private string Export()
        {
            Assert.Equal(Result.Succeeded, SheetEditorModel.ExportElementsToExcel(_project.Doc, out _));
            return SheetEditorModel.LastExportedFilePath;
        }

        /// <summary>
        /// Writes the value as a string and saves over the same file. The using disposes the
        /// workbook, releasing the file before the model reopens it.
        /// </summary>
        private static void EditCell(string path, string sheet, string cell, string value)
        {
            using var workbook = new XLWorkbook(path);
            workbook.Worksheet(sheet).Cell(cell).SetValue(value);
            workbook.Save();
        }

        [Fact]
        public void ExportWritesOneSheetPerCategoryAndHiddenMetadata()
        {
            string path = Export();

            Assert.StartsWith(Path.Combine(_home, "Documents", "teltaVik"), path);
            using var workbook = new XLWorkbook(path);
            // Sheet order is checked exactly: three category sheets, then Elektrische Systeme,
            // with the metadata sheet last.
            Assert.Equal(new[] { "BMA", "Elektroinstallation", "Detailelemente", "Elektrische Systeme", "_teltaVik_Metadata" },
                workbook.Worksheets.Select(w => w.Name));

            var metadata = workbook.Worksheet("_teltaVik_Metadata");
            Assert.Equal(XLWorksheetVisibility.Hidden, metadata.Visibility);
            // B2 holds the project's UniqueId, which the preview and import compare to reject
            // files from another project.
            Assert.Equal(_project.Doc.ProjectInformation.UniqueId, metadata.Cell("B2").GetString());

            // Zeile 2: Schalter ohne Raum, Zeile 3: Steckdose im Raum 1.01
            var installation = workbook.Worksheet("Elektroinstallation");
            Assert.Equal(_project.Switch.Id.ToString(), installation.Cell("A2").GetString());
            // Columns A to H are element id, room number, room name, family, type, E_01, E_02 and
            // E_03. The socket fills all eight because it sits inside space 1.01.
            Assert.Equal(new[] { _project.Socket.Id.ToString(), "1.01", "Büro", "Steckdose", "Doppel", "SV", "-X1", "1" },
                installation.Range("A3:H3").Cells().Select(c => c.GetString()));
            Assert.Equal(_project.Circuit.Id.ToString(), workbook.Worksheet("Elektrische Systeme").Cell("A2").GetString());
        }

        [Fact]
        public void ExportFailsWhenOutputFolderCannotBeCreated()
        {
            // A file at the HOME path makes creating the Documents folder below it fail. The file
            // is removed at the end because Dispose only deletes directories.
            File.WriteAllText(_home, "");   // HOME ist eine Datei: Dokumente/teltaVik lässt sich nicht anlegen

            Assert.Equal(Result.Failed, SheetEditorModel.ExportElementsToExcel(_project.Doc, out _));
            Assert.StartsWith("Ausgabeordner-Fehler", TaskDialog.Shown.Last());
            File.Delete(_home);
        }

        [Fact]
        public void PreviewListsChangedValuesAndMissingElements()
        {
            string path = Export();
            // G3 is the socket's E_02_Kennzeichen cell, changing "-X1" to "-X2".
            EditCell(path, "Elektroinstallation", "G3", "-X2");
            // The smoke detector is deleted after export, so its row on the BMA sheet now points
            // to no element.
            _project.Doc.Delete(_project.SmokeDetector.Id);

            var preview = SheetEditorModel.CreateImportPreview(_project.Doc, path);

            Assert.False(preview.HasValidationError);
            // The missing element goes to NotFoundElements, not to Changes, so the one edited cell
            // is the only change.
            var change = Assert.Single(preview.Changes);
            Assert.Equal(_project.Socket.Id.ToString(), change.ElementId);
            Assert.Equal("E_02_Kennzeichen: \"-X1\" → \"-X2\"", change.KennzeichenChange);
            Assert.Equal(new[] { _project.SmokeDetector.Id.ToString() }, preview.NotFoundElements);
            // A preview is a dry run, so the document still holds the old value.
            Assert.Equal("-X1", TestProject.Value(_project.Socket, ParameterGuids.E_02_Kennzeichen));
        }

        [Fact]
        public void PreviewAndImportRefuseFileOfAnotherProject()
        {
            string path = Export();
            // A second project with a different title, whose id must not match the metadata in the
            // exported file.
            var other = new TestProject("Projekt B");

            var preview = SheetEditorModel.CreateImportPreview(other.Doc, path);
            Assert.Contains("anderen Revit-Projekt", preview.ValidationError);
            Assert.Empty(preview.Changes);

            Assert.Equal(Result.Failed, SheetEditorModel.ImportFromExcel(other.Doc, path, out _));
        }

        [Fact]
        public void ImportWritesEditedValuesOfEverySheetKind()
        {
            string path = Export();
            // One edit on each sheet kind: installation, detail, circuit and BMA.
            EditCell(path, "Elektroinstallation", "G3", "-X2");
            EditCell(path, "Detailelemente", "D2", "AV");
            EditCell(path, "Elektrische Systeme", "K2", "-F2");
            // The smoke detector is edited too, which lets the assertions below check that it is
            // skipped rather than written.
            EditCell(path, "BMA", "F2", "EMA");

            Assert.Equal(Result.Succeeded, SheetEditorModel.ImportFromExcel(_project.Doc, path, out _));

            Assert.Equal("-X2", TestProject.Value(_project.Socket, ParameterGuids.E_02_Kennzeichen));
            Assert.Equal("AV", TestProject.Value(_project.Detail, ParameterGuids.E_01_System));
            Assert.Equal("-F2", TestProject.Value(_project.Circuit, ParameterGuids.E_02_Kennzeichen));
            // Rauchmelder ohne E_02/E_03: gezählt, nicht geschrieben
            Assert.Equal("BMA", TestProject.Value(_project.SmokeDetector, ParameterGuids.E_01_System));
            // The result dialog reports the skipped smoke detector as one element lacking teltaVik
            // parameters.
            Assert.Contains("• 1 Elemente ohne teltaVik Parameter", TaskDialog.Shown.Last());
        }
    }
}
