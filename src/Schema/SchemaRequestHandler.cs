/*
 * Revit calls Execute in an API context after the page raises its external event. Execute takes
 * the pending request id and runs the matching SchemaModel operation on the active document.
 */
namespace teltaVik.Schema
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    public class SchemaRequestHandler : IExternalEventHandler
    {
        public Request Request { get; } = new Request();

        public string GetName()
        {
            // Name Revit shows for this external event handler.
            return "teltaVik Betriebsmittel";
        }

        public void Execute(UIApplication app)
        {
            // None means nothing to do, and unlisted ids show a warning.
            switch (Request.Take())
            {
                case RequestId.None:
                    {
                        return;
                    }
                case RequestId.LoadElectricalSystems:
                    {
                        SchemaModel.LoadElectricalSystems(app.ActiveUIDocument, app.ActiveUIDocument.Document);
                        break;
                    }

                case RequestId.Schematic:
                    {
                        SchemaModel.Schematic(app.ActiveUIDocument, app.ActiveUIDocument.Document);
                        break;
                    }

                default:
                    {
                        TaskDialog.Show("Warnung", "Kein ausführbarer Befehl gefunden");
                        break;
                    }
            }
        }

        private delegate void Method(UIDocument uiDoc, Document doc);
    }
}
