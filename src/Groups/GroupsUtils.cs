/*
 * Registers the groups page as a dockable pane and shows it later. Both methods build the pane id
 * from the same fixed GUID, so they must stay identical for ShowDockablePanel to find the
 * registered pane.
 */
using System;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System.Runtime;

namespace teltaVik.Groups
{
    public static class GroupsUtils
    {
        //  Helferklasse
        public static void RegisterDockablePanel(UIControlledApplication app, ExternalEvent exEvent, GroupsRequestHandler handler)
        {
            // The page is given the external event and handler so it can raise requests.
            GroupsPage groupsPage = new GroupsPage(exEvent, handler);
                var id = new DockablePaneId(new Guid("691B9560-5B56-4A7B-946A-E8787414B7E6"));
                
                // Any registration exception is swallowed, so the pane simply stays unregistered.
                try
                {
                    // Dockbares Panel registrieren
                    app.RegisterDockablePane(id, "teltaVik Gruppen", groupsPage);
                }
                catch (Exception)
                {
                }
        }

        public static void ShowDockablePanel(UIApplication app)
        {
            var id = new DockablePaneId(new Guid("691B9560-5B56-4A7B-946A-E8787414B7E6"));
            DockablePane panel = app.GetDockablePane(id);
            // Show is called only when the pane exists and is hidden; a pane that is already
            // visible is left as it is.
            if (panel != null && !panel.IsShown())
            {
                panel.Show();
            }
        }
    }
}
