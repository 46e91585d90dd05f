/*
 * Confirmation window for an import. It renders an ImportPreview as a summary of counts plus
 * capped lists of changes and of unmatched element IDs. It reports the user's choice through
 * ImportConfirmed and DialogResult. When the preview holds no changes, the import button is
 * disabled, so only cancelling remains.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace teltaVik.SheetEditor;

/// <summary>
/// Interaction logic for SheetEditorImportDialog.xaml
/// </summary>
public partial class SheetEditorImportDialog : Window
{
    /// <summary>
    /// False until the import button is pressed; it stays false if the window is closed by any
    /// other means.
    /// </summary>
    public bool ImportConfirmed { get; private set; }

    public SheetEditorImportDialog(ImportPreview preview)
    {
        InitializeComponent();
        DisplayPreview(preview);
    }

    private void DisplayPreview(ImportPreview preview)
    {
        // Zusammenfassung anzeigen
        var summaryBuilder = new System.Text.StringBuilder();
        summaryBuilder.AppendLine($"Datei: {Path.GetFileName(preview.FilePath)}");
        summaryBuilder.AppendLine();
        summaryBuilder.AppendLine($"• {preview.TotalElementsInFile} Elemente in der Excel-Datei");
        summaryBuilder.AppendLine($"• {preview.ElementsFound} Elemente im Modell gefunden");
        summaryBuilder.AppendLine($"• {preview.ElementsNotFound} Elemente nicht gefunden (werden übersprungen)");
        summaryBuilder.AppendLine($"• {preview.ChangesCount} Änderungen werden vorgenommen");

        txtSummary.Text = summaryBuilder.ToString();

        // Details bauen
        var detailsBuilder = new System.Text.StringBuilder();

        if (preview.Changes.Count > 0)
        {
            detailsBuilder.AppendLine("Folgende Änderungen werden durchgeführt:");
            detailsBuilder.AppendLine();

            // At most 50 changes are listed; with 73 changes, the first 50 appear and a final line
            // reports 23 more.
            int maxDisplay = 50;
            int count = 0;

            foreach (var change in preview.Changes)
            {
                if (count >= maxDisplay)
                {
                    detailsBuilder.AppendLine($"... und {preview.Changes.Count - maxDisplay} weitere Änderungen");
                    break;
                }

                detailsBuilder.AppendLine($"Element {change.ElementId}:");
                if (!string.IsNullOrEmpty(change.KennzeichenChange))
                {
                    // A change text can span several lines; each line is indented by two spaces
                    // under its element heading.
                    foreach (var line in change.KennzeichenChange.Split('\n'))
                    {
                        detailsBuilder.AppendLine($"  {line}");
                    }
                }
                detailsBuilder.AppendLine();
                count++;
            }
        }
        else
        {
            detailsBuilder.AppendLine("Keine Änderungen gefunden.");
            // There is nothing to apply, so the user cannot confirm an empty import.
            btnImport.IsEnabled = false;
        }

        if (preview.NotFoundElements.Count > 0)
        {
            detailsBuilder.AppendLine();
            detailsBuilder.AppendLine("Nicht gefundene Element IDs (werden übersprungen):");
            // Unmatched IDs are capped at 20 the same way; for example, 25 IDs give 20 entries and
            // a line reporting 5 more.
            int maxNotFound = 20;
            int count = 0;
            foreach (var id in preview.NotFoundElements)
            {
                if (count >= maxNotFound)
                {
                    detailsBuilder.AppendLine($"... und {preview.NotFoundElements.Count - maxNotFound} weitere");
                    break;
                }
                detailsBuilder.AppendLine($"  • {id}");
                count++;
            }
        }

        txtDetails.Text = detailsBuilder.ToString();
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        ImportConfirmed = false;
        DialogResult = false;
        Close();
    }

    /// <summary>
    /// Sets both values so the caller's check on ShowDialog() and ImportConfirmed passes.
    /// </summary>
    private void BtnImport_Click(object sender, RoutedEventArgs e)
    {
        ImportConfirmed = true;
        DialogResult = true;
        Close();
    }
}
