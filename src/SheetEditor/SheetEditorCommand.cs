/*
 * Revit command that opens the sheet editor window after a login check, reusing a still-loaded
 * window through a static field that the window's Closed handler resets.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using teltaVik.Login;

namespace teltaVik.SheetEditor;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
[Journaling(JournalingMode.UsingCommandData)]
public class SheetEditorCommand : IExternalCommand
{
    /// <summary>
    /// Shared across command runs; set back to null when the window closes, so the next run creates
    /// a fresh dialog.
    /// </summary>
    private static SheetEditorDialog? _instance;

    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        // Login-Prüfung
        if (!LoginManager.IsLoggedIn)
        {
            TaskDialog loginDialog = new TaskDialog("teltaVik - Zugriff verweigert");
            loginDialog.TitleAutoPrefix = false;
            loginDialog.MainContent = "Sie müssen sich anmelden, um teltaVik verwenden zu können.\n\nBitte melden Sie sich an und versuchen Sie es erneut.";
            loginDialog.Show();
            return Result.Failed;
        }

        // An editor that is still loaded is brought to the front instead of opening a second one,
        // and the run still counts as succeeded.
        if (_instance != null && _instance.IsLoaded)
        {
            _instance.Activate();
            _instance.Focus();
            return Result.Succeeded;
        }

        var doc = commandData.Application.ActiveUIDocument.Document;

        _instance = new SheetEditorDialog(doc);

        _instance.Closed += (s, e) =>
        {
            _instance = null;
        };

        _instance.ShowDialog();
        return Result.Succeeded;
    }
}
