using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

namespace teltaVik.Placement
{
    /// <summary>
    /// Defines the spacing type for element placement
    /// </summary>
    public enum SpacingType
    {
        /// <summary>
        /// 1/2 + element + 1/2 (Kabelkanal standard)
        /// </summary>
        HalfOneHalf,
        
        /// <summary>
        /// 1 + element + 1 (components/lighting standard)
        /// </summary>
        OneOneOne
    }
}
