/*
 * Builds one ElectricalSystemsProject row for the schema list from a family instance. It reads
 * built-in and shared parameters of the instance and of its type, and it finds the MEP space in a
 * space list that the caller loads beforehand.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace teltaVik.Schema
{
    public static partial class SchemaModel
    {
        /// <summary>
        /// Erstellt die Zeile eines Elements für die Schema-Liste (null, wenn es kein Familienexemplar ist).
        /// </summary>
        private static ElectricalSystemsProject CreateElectricalSystemsProjectFromElement(Element element, Document doc, List<Space> allSpaces)
        {
            // Any other element gives null, so callers must skip null rows.
            if (element is not FamilyInstance instance)
                return null;

            // If the type is not found, the ?. operators leave FamilyAndType as ":" instead of
            // throwing.
            var elementType = doc.GetElement(instance.GetTypeId()) as ElementType;
            // The circuit number is read once and used twice, as the shown text and, through
            // SchemaPage.ParseCircuitNumber, as SlotIndex.
            string circuitNumber = GetParameterValue(instance, BuiltInParameter.RBS_ELEC_CIRCUIT_NUMBER);
            var space = GetSpaceForInstance(instance, allSpaces);

            // With no space, E_12_MEP_Raum is empty; otherwise Trim drops the trailing blank when
            // the room name is empty, so space 101 gives "101", not "101 ".
            return new ElectricalSystemsProject
            {
                Category = GetCategoryName(instance),
                FamilyAndType = $"{elementType?.FamilyName}:{elementType?.Name}",
                Family2D = GetGuidParameterValueType(elementType, guidE_53_SchemaElement2D),
                E_01_System = GetGuidParameterValueInstance(instance, guidE_01_System),
                E_02_Kennzeichen = GetGuidParameterValueInstance(instance, guidE_02_Kennzeichen),
                E_03_Index = GetGuidParameterValueInstance(instance, guidE_03_Index),
                E_10_Verteiler = GetParameterValue(instance, BuiltInParameter.RBS_ELEC_CIRCUIT_PANEL_PARAM),
                E_11_Stromkreis = circuitNumber,
                SlotIndex = SchemaPage.ParseCircuitNumber(circuitNumber),
                E_12_MEP_Raum = space == null ? "" : $"{space.Number} {GetParameterValue(space, BuiltInParameter.ROOM_NAME)}".Trim(),
                E_13_Ebene = GetParameterValue(instance, BuiltInParameter.FAMILY_LEVEL_PARAM),
                E_14_Kabel = GetGuidParameterValueInstance(instance, guidE_14_Kabel)
            };
        }
    }
}
