/*
 * Names the actions a request here can carry, with None meaning none pending.
 */
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace teltaVik.Efamily
{
    public enum RequestId
    {
        None,
        LoadAndPlaceFamily
    }
}
