/*
 * Reads and writes three shared parameters, identified by GUID, on Revit element instances from a
 * fixed set of categories, each shown under a German display name. GetAvailableCategories reports
 * which display names have elements in the document. LoadElements turns one display name back into
 * its built-in categories, builds a row per element with family, type, containing MEP space and
 * the three parameter values, and sorts the rows. SaveChanges writes back only the fields whose
 * Changed flags are set, all inside one transaction. The async wrappers do their work
 * synchronously on the calling thread, so callers must already be in a valid Revit API context.
 */
namespace teltaVik.SheetEditor.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Mechanical;
    using teltaVik.SheetEditor.Models;

    /// <summary>
    /// Service für Element-Operationen in Revit.
    /// </summary>
    public class ElementService
    {
        /// <summary>
        /// Shared Parameter GUIDs für teltaVik Parameter
        /// </summary>
        private static readonly Guid GUID_E_01_System = new Guid("128019c5-8680-40d0-9744-1ba92777fe43");
        /// <summary>
        /// Lookups compare param.GUID against these values, so a parameter with the same name but a
        /// different GUID is treated as absent.
        /// </summary>
        private static readonly Guid GUID_E_02_Kennzeichen = new Guid("06932bfc-690c-4479-b808-b3e00499cde2");
        private static readonly Guid GUID_E_03_Index = new Guid("b0d694c7-b5c8-46ec-aba8-e42796ab01e6");

        /// <summary>
        /// Mapping von BuiltInCategory zu deutschen Kategorienamen
        /// </summary>
        private static readonly Dictionary<BuiltInCategory, string> CategoryMapping =
            new Dictionary<BuiltInCategory, string>
            {
                { BuiltInCategory.OST_FireAlarmDevices, "BMA" },
                { BuiltInCategory.OST_DataDevices, "EDV" },
                { BuiltInCategory.OST_SecurityDevices, "Sicherheit" },
                { BuiltInCategory.OST_MechanicalControlDevices, "GLT" },
                { BuiltInCategory.OST_CommunicationDevices, "Kommunikation" },
                { BuiltInCategory.OST_ElectricalFixtures, "Elektroinstallation" },
                { BuiltInCategory.OST_LightingFixtures, "Beleuchtung" },
                { BuiltInCategory.OST_ElectricalEquipment, "Elektrische Ausstattung" },
                { BuiltInCategory.OST_LightingDevices , "Elektroinstallation" },
                { BuiltInCategory.OST_DetailComponents , "Detailelemente" }
            };

        /// <summary>
        /// Document that every collector, element lookup and the save transaction run against. It
        /// is set once in the constructor and never replaced.
        /// </summary>
        private readonly Document _doc;

        /// <summary>
        /// There is no null check here, so a null document only fails at the first collector or
        /// transaction.
        /// </summary>
        public ElementService(Document doc)
        {
            _doc = doc;
        }

        /// <summary>
        /// Holt alle verfügbaren Kategorienamen aus teltaVik.
        /// </summary>
        public List<string> GetAvailableCategories()
        {
            // The set removes duplicates, because many elements share a category and two
            // categories map to "Elektroinstallation". The order of the returned list is not
            // defined.
            HashSet<string> categories = new HashSet<string>();

            // The filter is built from every mapping key, so the collector returns only instances
            // of mapped categories and skips types.
            ElementMulticategoryFilter multicategoryFilter = new ElementMulticategoryFilter(
                CategoryMapping.Keys.Select(cat => new ElementId(cat)).ToList());

            FilteredElementCollector collector = new FilteredElementCollector(_doc)
                .WherePasses(multicategoryFilter)
                .WhereElementIsNotElementType();

            foreach (Element element in collector)
            {
                if (element.Category != null)
                {
                    // For built-in categories the category id value equals the enum value, which
                    // makes this cast valid. The ContainsKey check below keeps the dictionary
                    // lookup from throwing.
                    BuiltInCategory builtInCategory = (BuiltInCategory)element.Category.Id.Value;
                    if (CategoryMapping.ContainsKey(builtInCategory))
                    {
                        categories.Add(CategoryMapping[builtInCategory]);
                    }
                }
            }

            // Returns an empty list when the document has no elements in any mapped category.
            return categories.ToList();
        }

        /// <summary>
        /// Lädt Elemente für eine Kategorie (im Revit-API-Kontext des Aufrufers, als abgeschlossene Task).
        /// </summary>
        public Task<List<ElementRowData>> LoadElementsAsync(string category, IProgress<int> progress)
        {
            // LoadElements runs to completion before Task.FromResult wraps it. The returned task
            // is already finished, and all progress reports happen during this call.
            return Task.FromResult(LoadElements(category, progress));
        }

        /// <summary>
        /// Speichert Änderungen in Revit (im Revit-API-Kontext des Aufrufers, als abgeschlossene Task).
        /// </summary>
        public Task<(int Success, int Failed)> SaveChangesAsync(List<ElementRowData> changedElements, IProgress<int> progress)
        {
            // Runs SaveChanges synchronously, transaction included, on the caller's thread before
            // returning a completed task.
            return Task.FromResult(SaveChanges(changedElements, progress));
        }

        /// <summary>
        /// Takes a display name and maps it back to every built-in category that carries it. For
        /// example, "Elektroinstallation" selects both OST_ElectricalFixtures and
        /// OST_LightingDevices.
        /// </summary>
        private List<ElementRowData> LoadElements(string category, IProgress<int> progress)
        {
            List<ElementRowData> result = new List<ElementRowData>();

            List<BuiltInCategory> builtInCategories = CategoryMapping
                .Where(kvp => kvp.Value == category)
                .Select(kvp => kvp.Key)
                .ToList();

            // An unknown display name returns an empty list without querying the document.
            if (builtInCategories.Count == 0)
            {
                return result;
            }

            // Hole alle Räume im Dokument für die Zuordnung
            List<Space> spaces = new FilteredElementCollector(_doc)
                .OfCategory(BuiltInCategory.OST_MEPSpaces)
                .WhereElementIsNotElementType()
                .Cast<Space>()
                .ToList();

            // Only the categories matched above are collected, and the space list gathered before
            // is passed to every row for the point-in-space test.
            ElementMulticategoryFilter categoryFilter = new ElementMulticategoryFilter(
                builtInCategories.Select(cat => new ElementId(cat)).ToList());

            FilteredElementCollector collector = new FilteredElementCollector(_doc)
                .WherePasses(categoryFilter)
                .WhereElementIsNotElementType();

            // The collector is materialised first so the total is known for percentage reporting.
            List<Element> elements = collector.ToList();
            int total = elements.Count;
            int count = 0;

            foreach (Element element in elements)
            {
                if (element.Category != null)
                {
                    ElementRowData rowData = CreateElementRowData(element, spaces);
                    if (rowData != null)
                    {
                        result.Add(rowData);
                    }

                    count++;
                    if (total > 0 && progress != null)
                    {
                        // Uses integer division, so with 8 elements the third reports 3*100/8 = 37
                        // and the last reports 100.
                        progress.Report(count * 100 / total);
                    }
                }
            }

            // Orders rows by space number, then space name, family and type. Elements with no
            // space have empty strings and sort ahead of those with one.
            return result.OrderBy(e => e.MEPRaumNummer)
                        .ThenBy(e => e.MEPRaumName)
                        .ThenBy(e => e.Familie)
                        .ThenBy(e => e.Typ)
                    .ToList();
        }

        private ElementRowData CreateElementRowData(Element element, List<Space> spaces)
        {
            // A category missing from the mapping falls back to the category's own name.
            BuiltInCategory builtInCategory = (BuiltInCategory)element.Category.Id.Value;
            string category = CategoryMapping.ContainsKey(builtInCategory)
                ? CategoryMapping[builtInCategory]
                : element.Category.Name;

            // Element-Informationen
            string family = "";
            string type = "";

            // Elements without a valid type, or whose type is not an ElementType, keep empty
            // family and type.
            ElementId typeId = element.GetTypeId();
            if (typeId != null && typeId != ElementId.InvalidElementId)
            {
                if (_doc.GetElement(typeId) is ElementType elementType)
                {
                    type = elementType.Name ?? "";
                    family = elementType.FamilyName ?? "";
                }
            }

            // Raum-Zuordnung über LocationPoint
            string spaceName = "";
            string spaceNumber = "";

            // Only point-located elements get a space. Line-based elements, or those with no
            // location, keep empty space fields.
            if (element.Location is LocationPoint locationPoint)
            {
                XYZ point = locationPoint.Point;

                // Finde den Raum, in dem sich das Element befindet
                Space foundSpace = spaces.FirstOrDefault(s => s.IsPointInSpace(point));

                // The first space in collection order that contains the point wins. IsPointInSpace
                // runs against every space for every element until a match is found.
                if (foundSpace != null)
                {
                    // The name is read through ROOM_NAME. A missing parameter or null value gives
                    // "".
                    spaceName = foundSpace.get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString() ?? "";
                    spaceNumber = foundSpace.Number ?? "";
                }
            }

            // teltaVik Parameter
            string e01System = GetSharedParameterValue(element, GUID_E_01_System);
            // Each value is a display string from GetSharedParameterValue, or "" if the element
            // lacks that parameter.
            string e02Kennzeichen = GetSharedParameterValue(element, GUID_E_02_Kennzeichen);
            string e03Index = GetSharedParameterValue(element, GUID_E_03_Index);

            // True when any one of the three parameters is absent, regardless of their values.
            bool hasMissingParameters = !HasTeltaVikParameters(element);

            // The id is stored as its long Value, so SaveChanges can rebuild the ElementId and the
            // Excel import can match rows by number.
            ElementRowData rowData = new ElementRowData
            {
                ElementId = element.Id.Value,
                Kategorie = category,
                Familie = family,
                Typ = type,
                MEPRaumNummer = spaceNumber,
                MEPRaumName = spaceName,
                E_01_System = e01System,
                E_02_Kennzeichen = e02Kennzeichen,
                E_03_Index = e03Index,
                HasMissingParameters = hasMissingParameters
            };

            // WICHTIG: AcceptChanges() am Ende um Changed-Flags zurückzusetzen
            rowData.AcceptChanges();

            return rowData;
        }

        /// <summary>
        /// Returns counts, but a row only counts as a success when at least one field is actually
        /// written. A row whose changed fields already match Revit, or are read-only, counts as
        /// neither success nor failure. For example, with one deleted element, one unchanged value
        /// and one real write, the result is (1, 1).
        /// </summary>
        private (int Success, int Failed) SaveChanges(List<ElementRowData> changedElements, IProgress<int> progress)
        {
            int success = 0;
            int failed = 0;
            int total = changedElements.Count;
            int count = 0;

            // One transaction covers every row. An exception from Start or Commit is not caught
            // here and propagates to the caller.
            using (Transaction transaction = new Transaction(_doc, "teltaVik Parameter aktualisieren"))
            {
                transaction.Start();

                foreach (ElementRowData row in changedElements)
                {
                    // Errors are caught per row, so one bad row does not stop the rest. A field
                    // written earlier in the same row stays written, because the whole transaction
                    // is still committed.
                    try
                    {
                        ElementId elementId = new ElementId(row.ElementId);
                        Element element = _doc.GetElement(elementId);

                        // The element may have been deleted since loading, in which case the row
                        // counts as a failure.
                        if (element == null)
                        {
                            failed++;
                            continue;
                        }

                        bool anyParameterSet = false;

                        // E_01_System
                        if (row.E01Changed)
                        {
                            if (SetSharedParameterValue(element, GUID_E_01_System, row.E_01_System))
                                anyParameterSet = true;
                        }

                        // E_02_Kennzeichen
                        if (row.E02Changed)
                        {
                            if (SetSharedParameterValue(element, GUID_E_02_Kennzeichen, row.E_02_Kennzeichen))
                                anyParameterSet = true;
                        }

                        // E_03_Index
                        if (row.E03Changed)
                        {
                            if (SetSharedParameterValue(element, GUID_E_03_Index, row.E_03_Index))
                                anyParameterSet = true;
                        }

                        // A row counts once, however many of its three fields were written.
                        if (anyParameterSet)
                        {
                            success++;
                        }
                    }
                    catch
                    {
                        failed++;
                    }

                    count++;
                    if (total > 0 && progress != null)
                    {
                        progress.Report(count * 100 / total);
                    }
                }

                // Commits even when some rows failed, so every successful write is kept.
                transaction.Commit();
            }

            return (success, failed);
        }

        /// <summary>
        /// Checks only that the parameters exist, not their values or whether they are writable.
        /// </summary>
        private bool HasTeltaVikParameters(Element element)
        {
            if (element == null)
                return false;

            bool hasE01 = false;
            bool hasE02 = false;
            bool hasE03 = false;

            // Walks every parameter, because only shared parameters carry a GUID to compare
            // against.
            foreach (Parameter param in element.Parameters)
            {
                if (param.IsShared)
                {
                    if (param.GUID == GUID_E_01_System)
                        hasE01 = true;
                    else if (param.GUID == GUID_E_02_Kennzeichen)
                        hasE02 = true;
                    else if (param.GUID == GUID_E_03_Index)
                        hasE03 = true;
                }
            }

            // Alle drei Parameter müssen vorhanden sein
            return hasE01 && hasE02 && hasE03;
        }

        /// <summary>
        /// Returns the first shared parameter with this GUID, converted to text according to its
        /// storage type. Returns "" when the element is null or has no such parameter.
        /// </summary>
        private string GetSharedParameterValue(Element element, Guid guid)
        {
            if (element == null) return "";

            foreach (Parameter param in element.Parameters)
            {
                if (param.IsShared && param.GUID == guid)
                {
                    // Behandle alle Parametertypen
                    switch (param.StorageType)
                    {
                        case StorageType.String:
                            return param.AsString() ?? "";

                        case StorageType.Integer:
                            // Integer parameters give their raw number, such as "0" or "1", rather
                            // than a formatted value.
                            return param.AsInteger().ToString();

                        case StorageType.Double:
                            // Prefers the unit-formatted display string. Only when that is null
                            // does it fall back to the raw double, formatted with the current
                            // culture.
                            string doubleVal = param.AsValueString();
                            return doubleVal ?? param.AsDouble().ToString();

                        case StorageType.ElementId:
                            ElementId elemId = param.AsElementId();
                            if (elemId != null && elemId != ElementId.InvalidElementId)
                            {
                                // An element reference resolves to the referenced element's name.
                                // Invalid or dangling ids fall through to the parameter's display
                                // string.
                                Element referencedElement = element.Document.GetElement(elemId);
                                if (referencedElement != null)
                                {
                                    return referencedElement.Name ?? "";
                                }
                            }
                            return param.AsValueString() ?? "";

                        default:
                            return param.AsValueString() ?? "";
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Writes the first writable shared parameter with this GUID, but only when the value
        /// differs. Only string parameters are compared; any other storage type compares against
        /// "". So an integer parameter given "" returns false without writing, while any non-empty
        /// value is attempted.
        /// </summary>
        private bool SetSharedParameterValue(Element element, Guid guid, string value)
        {
            if (element == null) return false;

            foreach (Parameter param in element.Parameters)
            {
                // Read-only matches are skipped, so such a field ends with false.
                if (param.IsShared && param.GUID == guid && !param.IsReadOnly)
                {
                    string currentValue = "";
                    if (param.StorageType == StorageType.String)
                    {
                        currentValue = param.AsString() ?? "";
                    }

                    if (currentValue != value)
                    {
                        // Abgelehnter Wert (z.B. Text für einen Zahlen-Parameter): SaveChanges zählt ihn als Fehler
                        if (!param.Set(value ?? ""))
                            throw new InvalidOperationException($"'{value}' konnte nicht gesetzt werden.");
                        // Stops after the first matching parameter has been written.
                        return true;
                    }
                }
            }

            // False means no writable matching parameter was found or the value was already equal.
            // SaveChanges counts such a field as not written.
            return false;
        }
    }
}
