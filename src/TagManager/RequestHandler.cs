/*
 * External event for the tag manager: the panel calls Request.Make and raises the event, then
 * Revit calls Execute, which takes the pending RequestId and runs TagManagerModel.SetParameter.
 * Request holds one pending id, so a second Make before Execute replaces the first.
 */
using System.Threading;
using Autodesk.Revit.UI;

namespace teltaVik.TagManager
{
    public class RequestHandler : IExternalEventHandler
    {
        public Request Request { get; } = new Request();

        public string GetName()
        {
            return "teltaVik Kennzeichen";
        }

        public void Execute(UIApplication app)
        {
            // Take resets the slot to None, so each request runs at most once.
            switch (Request.Take())
            {
                case RequestId.None:
                    return;
                case RequestId.SetParameter:
                    TagManagerModel.SetParameter(app.ActiveUIDocument, app.ActiveUIDocument.Document);
                    break;
                default:
                    TaskDialog.Show("Warnung", "Kein ausführbarer Befehl gefunden");
                    break;
            }
        }
    }

    /// <summary>
    ///   Anfrage an den RequestHandler (Make im Panel, Take im Handler)
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Kept as int because Interlocked.Exchange works on int, not on the enum.
        /// </summary>
        private int m_request = (int)RequestId.None;

        public RequestId Take()
        {
            return (RequestId)Interlocked.Exchange(ref m_request, (int)RequestId.None);
        }

        public void Make(RequestId request)
        {
            Interlocked.Exchange(ref m_request, (int)request);
        }
    }
}
