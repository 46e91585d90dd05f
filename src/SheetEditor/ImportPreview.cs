/*
 * Carries the result of an import dry run from the model to the confirmation dialog: the counts,
 * the IDs of elements missing from the model, the changes per element and an optional validation
 * error.
 */
using System.Collections.Generic;

namespace teltaVik.SheetEditor;

/// <summary>
/// Vorschau eines Imports (Dry-Run)
/// </summary>
public class ImportPreview
{
    public string FilePath { get; set; } = "";
    public int TotalElementsInFile { get; set; }
    public int ElementsFound { get; set; }
    public int ElementsNotFound { get; set; }
    public int ChangesCount { get; set; }
    public List<string> NotFoundElements { get; set; } = new List<string>();
    public List<ImportChange> Changes { get; set; } = new List<ImportChange>();
    public string ValidationError { get; set; } = "";
    /// <summary>
    /// Any non-empty ValidationError makes the preview unusable, and the editor dialog then stops
    /// before asking for confirmation.
    /// </summary>
    public bool HasValidationError => !string.IsNullOrEmpty(ValidationError);
}

/// <summary>
/// Einzelne Änderung die beim Import vorgenommen wird
/// </summary>
public class ImportChange
{
    public string ElementId { get; set; } = "";
    public string KennzeichenChange { get; set; } = "";
}
