/*
 * Defines the cable manager's request codes and the handler Revit calls when the page raises its
 * external event. The page writes a code into Request and raises the event; Execute then takes
 * that code, resetting it to None, and dispatches to the matching CableManagerModel routine with
 * the active document. Request stores just the latest code and swaps it atomically.
 */
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace teltaVik.CableManager
{
    public enum RequestId
    {
        None,
        LoadRevitData,
        LoadSystemsAndMacros,
        NewSystemStar,
        NewSystemLine
    }

    public class CableManagerRequestHandler : IExternalEventHandler
    {
        public Request Request { get; } = new Request();

        public string GetName()
        {
            return "teltaVik Betriebsmittel";
        }

        #region ExternalEventHandler

        public void Execute(UIApplication app)
        {
            // Take clears the slot, so one pending code runs at most once; an Execute with nothing
            // pending sees None and does nothing.
            switch (Request.Take())
            {
                case RequestId.None:
                    break;
                case RequestId.LoadRevitData:
                    // Wire types load before panels within the same call.
                    CableManagerModel.LoadWireTypes(app.ActiveUIDocument, app.ActiveUIDocument.Document);
                    CableManagerModel.LoadPanels(app.ActiveUIDocument, app.ActiveUIDocument.Document);
                    break;
                case RequestId.LoadSystemsAndMacros:
                    CableManagerModel.LoadSystems(app.ActiveUIDocument, app.ActiveUIDocument.Document);
                    break;
                case RequestId.NewSystemStar:
                    CableManagerModel.NewSystemStar(app.ActiveUIDocument, app.ActiveUIDocument.Document);
                    break;
                case RequestId.NewSystemLine:
                    CableManagerModel.NewSystemLine(app.ActiveUIDocument, app.ActiveUIDocument.Document);
                    break;
                default:
                    TaskDialog.Show("Warnung", "Kein ausführbarer Befehl gefunden");
                    break;
            }
        }

        private delegate void Method(UIDocument uiDoc, Document doc);

        #endregion
    }

    public class Request
    {
        private int m_request = (int)RequestId.None;

        public RequestId Take()
        {
            // Swaps in None and returns the previous value in one atomic step, so a Make racing
            // with Take is either returned now or kept for the next Take.
            return (RequestId)System.Threading.Interlocked.Exchange(ref m_request, (int)RequestId.None);
        }

        public void Make(RequestId request)
        {
            // Overwrites any code not yet taken; the last request wins.
            System.Threading.Interlocked.Exchange(ref m_request, (int)request);
        }
    }
}
