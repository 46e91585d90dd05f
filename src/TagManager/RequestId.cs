/*
 * Names the request actions here; None means idle, SetParameter the single action.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using teltaVik.Project;

namespace teltaVik.TagManager
{
    public enum RequestId
    {
        None,
        SetParameter
    }
}
