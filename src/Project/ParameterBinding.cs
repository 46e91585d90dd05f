using System;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;

namespace teltaVik.Project
{
    /// <summary>
    /// Defines whether a parameter should be added to instances or types
    /// </summary>
    public enum ParameterBinding
    {
        /// <summary>Add as instance parameter (each element can have different values)</summary>
        Instance,
        
        /// <summary>Add as type parameter (all elements of same type share the value)</summary>
        Type
    }
}
