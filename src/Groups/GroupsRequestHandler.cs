/*
 * Runs the pending groups request inside Revit's API context when the external event fires. The
 * request is taken and cleared in a single step, so each request set through Make runs at most
 * once; if two requests are set before execution, only the latest one runs.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace teltaVik.Groups
{
    public class GroupsRequestHandler : IExternalEventHandler
    {
        public Request Request { get; } = new Request();

        public string GetName()
        {
            return "teltaVik Gruppen";
        }

        public void Execute(UIApplication app)
        {
            // Take returns the stored id and resets it to None, so a later trigger with no new
            // request returns immediately.
            switch (Request.Take())
            {
                case RequestId.None:
                    return;
                case RequestId.LoadGroups:
                    //  Hier kommt die Methode zum Aufrufen der Model Gruppen
                    GroupsModel.LoadModelGroups(app.ActiveUIDocument.Document);
                    break;
                case RequestId.PlaceGroups:
                    //  Hier kommt die Methode zum Platzieren der Modell- oder Detailgruppen
                    GroupsModel.PlaceGroups(app.ActiveUIDocument, app.ActiveUIDocument.Document);
                    break;
                default:
                    TaskDialog.Show("Warnung", "Kein ausführbarer Befehl gefunden");
                    break;
            }
        }
    }
}
