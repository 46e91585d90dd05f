/*
 * Editor window that drives export and import of element parameters through SheetEditorModel.
 * Export writes a file whose path the model remembers, and import reuses that path. Import first
 * runs a dry-run preview, stops on a validation error, asks for confirmation in a second dialog
 * and only then writes to the document. The import button is enabled only while the remembered
 * file still exists on disk.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows;
using System;
using System.Windows.Controls;
using System.IO;

namespace teltaVik.SheetEditor;

/// <summary>
/// Interaction logic for SheetEditorDialog.xaml
/// </summary>
public partial class SheetEditorDialog : Window
{
    private readonly Document _doc;

    public SheetEditorDialog(Document doc)
    {
        InitializeComponent();
        _doc = doc;

        // Button-Status aktualisieren
        UpdateImportButtonState();
    }

    /// <summary>
    /// Evaluated after construction and after each successful export; a null or empty path or a
    /// deleted file disables import.
    /// </summary>
    private void UpdateImportButtonState()
    {
        string lastFile = SheetEditorModel.LastExportedFilePath;

        if (!string.IsNullOrEmpty(lastFile) && File.Exists(lastFile))
        {
            btnImport.IsEnabled = true;
            txtImportStatus.Text = "teltaVik Parameter aus Excel übernehmen";
            txtLastExportFile.Text = lastFile;
        }
        else
        {
            btnImport.IsEnabled = false;
            txtImportStatus.Text = "Zuerst einen Export durchführen";
            txtLastExportFile.Text = "Keine Datei vorhanden";
        }
    }

    private void BtnExport_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var result = SheetEditorModel.ExportElementsToExcel(_doc, out _);

            if (result == Result.Succeeded)
            {
                // Button-Status aktualisieren nach erfolgreichem Export
                UpdateImportButtonState();
            }
        }
        catch (Exception ex)
        {
            // Export exceptions are caught here and shown with message and stack trace; the import
            // button state is left unchanged.
            TaskDialog.Show("Export-Fehler", $"Fehler beim Export:\n\n{ex.Message}\n\n{ex.StackTrace}");
        }
    }

    private void BtnImport_Click(object sender, RoutedEventArgs e)
    {
        string lastFile = SheetEditorModel.LastExportedFilePath;

        // Prüfe ob die Datei noch existiert
        if (!File.Exists(lastFile))
        {
            TaskDialog.Show("Fehler", "Die Export-Datei wurde nicht gefunden.\n\nBitte führen Sie zuerst einen Export durch.");
            UpdateImportButtonState();
            return;
        }

        // Dry-Run: Vorschau der Änderungen erstellen
        var preview = SheetEditorModel.CreateImportPreview(_doc, lastFile);

        // Prüfen ob die Datei geändert wurde
        if (preview.HasValidationError)
        {
            TaskDialog.Show("Import nicht möglich", preview.ValidationError);
            return;
        }

        // Bestätigungsdialog anzeigen
        var dialog = new SheetEditorImportDialog(preview);
        dialog.Owner = this;

        // Import runs only if the dialog returned true and ImportConfirmed is set; closing the
        // window any other way cancels.
        if (dialog.ShowDialog() != true || !dialog.ImportConfirmed)
        {
            return;
        }

        // Tatsächlicher Import
        SheetEditorModel.ImportFromExcel(_doc, lastFile, out _);
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
