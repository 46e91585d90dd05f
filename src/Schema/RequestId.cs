/*
 * Names the request actions for this namespace: LoadElectricalSystems and Schematic, with None
 * meaning no action.
 */
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace teltaVik.Schema
{
    public enum RequestId
    {
        None,
        LoadElectricalSystems,
        Schematic
    }
}
