using System;

namespace teltaVik.Project
{
    /// <summary>
    /// Defines the data type for parameters
    /// Each type corresponds to a specific SharedParameters group and unit spec
    /// </summary>
    public enum ParameterDataType
    {
        /// <summary>Text parameter (SharedParameters group: Text)</summary>
        Text,
        
        /// <summary>Multiline text parameter (enables word wrapping)</summary>
        MultilineText,
        
        /// <summary>Integer number (SharedParameters group: Data)</summary>
        Integer,
        
        /// <summary>Decimal number (SharedParameters group: Data)</summary>
        Number,
        
        /// <summary>Length/distance in units like mm, cm, m</summary>
        Length,
        
        /// <summary>Area in units like m², cm², ft²</summary>
        Area,
        
        /// <summary>Volume in units like m³, l</summary>
        Volume,
        
        /// <summary>Angle in degrees</summary>
        Angle,
        
        /// <summary>Yes/No boolean checkbox</summary>
        YesNo,
        
        /// <summary>Placeholder for family/type names (Text parameter, typically read-only)</summary>
        FamilyType
    }
}
