/*
 * Registers the schema page as a Revit dockable pane at startup and shows it on demand. Both
 * methods build the pane id from the same literal, which must stay identical in both.
 */
namespace teltaVik.Schema
{
    using System;
    using Autodesk.Revit.UI;

    public static class SchemaUtils
    {
        public static void RegisterDockablePanel(UIControlledApplication app,
            ExternalEvent exEvent, SchemaRequestHandler handler)
        {
            SchemaPage schemaPage = new SchemaPage(exEvent, handler);

            DockablePaneId dpid = new DockablePaneId(new Guid("FE10F9CF-8508-4C8A-9482-2376BB6F2D88"));

            try
            {
                // Any registration exception is swallowed, so the add-in still loads without the
                // pane.
                app.RegisterDockablePane(dpid, "teltaVik Schema", schemaPage);
            }
            catch (Exception)
            {
                // Fehler stillschweigend ignorieren beim Registrieren
            }
        }

        public static void ShowDockablePanel(UIApplication app)
        {
            DockablePaneId dpid = new DockablePaneId(new Guid("FE10F9CF-8508-4C8A-9482-2376BB6F2D88"));
            DockablePane dp = app.GetDockablePane(dpid);

            // Show is called only when the pane exists and is hidden.
            if (dp != null && !dp.IsShown())
            {
                dp.Show();
            }
        }
    }
}
