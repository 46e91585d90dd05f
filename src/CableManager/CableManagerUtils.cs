/*
 * Registers the cable manager page as a Revit dockable pane and later shows it, both keyed by the
 * same fixed pane GUID, which has to stay identical in the two methods for the lookup to find the
 * registered pane.
 */
using Autodesk.Revit.UI;
using System;

namespace teltaVik.CableManager
{
    public static class CableManagerUtils
    {
        public static void RegisterDockablePanel(UIControlledApplication app, ExternalEvent exEvent, CableManagerRequestHandler handler)
        {
            CableManagerPage dockablePanel = new CableManagerPage(exEvent, handler);
            DockablePaneId panelId = new DockablePaneId(new Guid("EF53D39E-532A-40F1-BB98-A7780CD1D720"));
            // Any exception from registration is swallowed, so a failed registration produces no
            // message.
            try
            {
                app.RegisterDockablePane(
                    panelId,
                    "teltaVik Kabelmanager",
                    dockablePanel
                );
            }
            catch (Exception)
            {
            }
        }

        public static void ShowDockablePanel(UIApplication app)
        {
            DockablePaneId panelId = new DockablePaneId(new Guid("EF53D39E-532A-40F1-BB98-A7780CD1D720"));
            DockablePane pane = app.GetDockablePane(panelId);

            // Show is skipped when the pane is already visible.
            if (pane != null && !pane.IsShown())
            {
                pane.Show();
            }
        }
    }
}
