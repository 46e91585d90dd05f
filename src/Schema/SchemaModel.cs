using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using teltaVik.Schema;
using Autodesk.Revit.UI.Selection;
using Document = Autodesk.Revit.DB.Document;
using Element = Autodesk.Revit.DB.Element;
using Grid = Autodesk.Revit.DB.Grid;
using Transaction = Autodesk.Revit.DB.Transaction;

namespace teltaVik.Schema
{
    public static partial class SchemaModel
    {
        // Aktuelle SchemaPage (für die Statusanzeige)
        public static SchemaPage CurrentSchemaPage { get; set; }
        public static ObservableCollection<ElectricalSystemsProject> ElectricalSystemsProjectsList { get; } = new ObservableCollection<ElectricalSystemsProject>();

        // DataGrid der SchemaPage mit den gewählten Zeilen
        public static System.Windows.Controls.DataGrid DataGrid { get; set; } = null;

        /// <summary>
        /// Represents a project containing properties related to electrical systems,
        /// including identification, categorization, and relationships between parameters.
        /// </summary>
        /// <remarks>
        /// The <see cref="ElectricalSystemsProject"/> class is used to define and manage
        /// project-specific data involving electrical systems, including metadata about the project's
        /// category, family/type names, and various parameterized characteristics.
        /// </remarks>
        public class ElectricalSystemsProject
        {
            public string Category { get; set; }            // Category
            public string FamilyAndType { get; set; }       // Family + Type
            public string Family2D { get; set; }            // E_53_SchemaElement2D - Schema 2D

            // Projektbeziehungen
            public string E_01_System { get; set; }         // E_01_System - generic
            public string E_02_Kennzeichen { get; set; }    // E_02_Kennzeichen - generic
            public string E_03_Index { get; set; }          // E_03_Index - generic
            public string E_10_Verteiler { get; set; }      // E_10_Verteiler - equipment
            public string E_11_Stromkreis { get; set; }     // E_11_Stromkreis - distribution
            public int SlotIndex { get; set; } = 0;         // E_11_Stromkreis number to get the right order
            public string E_12_MEP_Raum { get; set; }       // E_12_MEP_Raum
            public string E_13_Ebene { get; set; }          // E_13_Ebene
            public string E_14_Kabel { get; set; }          // E_14_Kabel
        }

        // Enumeration für die Kabelrichtung
        public enum CableDirectionType
        {
            None,
            NoDirection,
            Right,
            Down,
            Left,
            Up
        }

        public static CableDirectionType CableDirection { get; set; } = CableDirectionType.Up;
        public static string SchemaSymbolDirection { get; set; } = "right"; // "right" "down" "left" "up"

        // Public static class-level variables for use elsewhere in the class
        public static XYZ pickedPoint1Schematic = null;
        public static XYZ pickedPoint2Schematic = null;
        public static XYZ pointPlaceSchematicSymbol = null;
        public static double distanceXSchematic = 0;
        public static double distanceYSchematic = 0;
        public static XYZ newpointPositionSymbol = null;
        public static double xPositionSymbolSchematic = 0;
        public static double yPositionSymbolSchematic = 0;
        public static int i = 1;

        public static Guid
                guidE_01_System = new Guid("128019c5-8680-40d0-9744-1ba92777fe43"),
                guidE_02_Kennzeichen = new Guid("06932bfc-690c-4479-b808-b3e00499cde2"),
                guidE_03_Index = new Guid("b0d694c7-b5c8-46ec-aba8-e42796ab01e6"),
                guidE_10_Verteiler = new Guid("3dd574f8-63b9-4816-9b03-7cd376fcc5b7"),
                guidE_11_Stromkreis = new Guid("406c8bdb-59ea-4167-a261-bfd271ef57f8"),
                guidE_12_MEP_Raum = new Guid("012488d0-f0ba-458d-86c3-878b17289459"),
                guidE_13_Ebene = new Guid("6c1329ab-d230-4304-a607-6f8afdf23413"),
                guidE_14_Kabel = new Guid("ead9b196-4373-42ee-bdb2-6e3791dfb7d4"),
                guidE_52_VarianteSchema = new Guid("00ba0d21-1ff3-466a-826c-b2d62e4d37ab"),
                guidE_53_SchemaElement2D = new Guid("76627c44-f73d-4876-87a7-ca6783609c14");

        public static Autodesk.Revit.DB.FamilyInstance fi = null;

        public static Parameter paramE_52_VarianteSchema = null;
        public static Parameter paramE_53_SchemaElement2D = null;

        /// <summary>
        /// Loads all elements from specified categories and creates a collection of <see cref="ElectricalSystemsProject"/>.
        /// Filters MEP Room elements using IsPointInSpace method.
        /// </summary>
        /// <param name="uiDoc">The UIDocument reference to access the current project context.</param>
        /// <param name="doc">The Document reference to access model elements and metadata.</param>
        /// <remarks>
        /// Updates the ElectricalSystemsProjectsList collection with modeled electrical elements
        /// associated with predefined categories, including MEP Rooms.
        /// Handles exceptions and ensures errors are communicated effectively via a TaskDialog.
        /// </remarks>
        public static void LoadElectricalSystems(UIDocument uiDoc, Document doc)
        {
            ElectricalSystemsProjectsList.Clear();

            try
            {
                // Definition der Kategorien
                var categories = new Dictionary<BuiltInCategory, string>
                {
                    {BuiltInCategory.OST_FireAlarmDevices, "BMA"},
                    {BuiltInCategory.OST_DataDevices, "EDV"},
                    {BuiltInCategory.OST_SecurityDevices, "EMA"},
                    {BuiltInCategory.OST_MechanicalControlDevices, "GLT"},
                    {BuiltInCategory.OST_CommunicationDevices, "Kommunikation"},
                    {BuiltInCategory.OST_ElectricalFixtures, "Elektroinstallation"},
                    {BuiltInCategory.OST_LightingFixtures, "Beleuchtung"},
                    {BuiltInCategory.OST_ElectricalEquipment, "Elektrische Ausstattung"},
                    {BuiltInCategory.OST_LightingDevices, "Elektroinstallation"}
                };

                // MEP Räume vorab laden
                UpdateStatusBar("Lade MEP-Räume...", System.Windows.Threading.DispatcherPriority.Render);
                var allSpaces = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_MEPSpaces)
                    .WhereElementIsNotElementType()
                    .Cast<Autodesk.Revit.DB.Mechanical.Space>()
                    .ToList();

                // Temporäre Liste zum Sortieren
                var tempList = new List<ElectricalSystemsProject>();

                // Durchsuchen und Lesen Sie die ausgewählten Kategorien
                foreach (var category in categories)
                {
                    UpdateStatusBar($"Lade {category.Value}...", System.Windows.Threading.DispatcherPriority.Render);
                    var categoryFilter = new ElementCategoryFilter(category.Key);
                    var elements = new FilteredElementCollector(doc)
                        .WherePasses(categoryFilter)
                        .WhereElementIsNotElementType()
                        .Select(e => CreateElectricalSystemsProjectFromElement(e, doc, allSpaces))
                        .Where(project => project != null) // Filter out null entries if project data is unavailable
                        .ToList();
                    tempList.AddRange(elements);
                }

                // Sortieren und zur ObservableCollection hinzufügen
                UpdateStatusBar("Sortiere Elemente...", System.Windows.Threading.DispatcherPriority.Render);
                tempList
                    .OrderBy(project => project.E_10_Verteiler)       // E_10_Verteiler
                    .ThenBy(project => project.SlotIndex)             // E_11_Stromkreis als numerischer Wert
                    .ThenBy(project => project.E_03_Index)            // E_03_Index
                    .ThenBy(project => project.E_02_Kennzeichen)      // E_02_Kennzeichen
                    .ThenBy(project => project.FamilyAndType)         // Family:Type
                    .ToList()
                    .ForEach(project => ElectricalSystemsProjectsList.Add(project));

                // Statusleiste aktualisieren
                UpdateStatusBar($"{ElectricalSystemsProjectsList.Count} Elemente geladen.", System.Windows.Threading.DispatcherPriority.Render);
            }
            catch (System.Exception ex)
            {
                UpdateStatusBar($"Fehler beim Laden: {ex.Message}", System.Windows.Threading.DispatcherPriority.Render);
                Autodesk.Revit.UI.TaskDialog.Show("Error", "Failed to load electrical elements: " + ex.Message);
            }
        }

        // Hilfsmethode zum Finden des Raums für ein Element
        private static Autodesk.Revit.DB.Mechanical.Space GetSpaceForInstance(FamilyInstance instance, List<Autodesk.Revit.DB.Mechanical.Space> allSpaces)
        {
            if (instance == null || allSpaces == null || !allSpaces.Any())
                return null;

            // Mehrere Testpunkte für bessere Genauigkeit verwenden
            List<XYZ> testPoints = new List<XYZ>();

            // 1. Bounding Box Mittelpunkt
            var bbox = instance.get_BoundingBox(null);
            if (bbox != null)
            {
                testPoints.Add((bbox.Min + bbox.Max) * 0.5);
            }

            // 2. Location Point
            var loc = instance.Location;
            if (loc is LocationPoint lp)
            {
                testPoints.Add(lp.Point);
            }
            else if (loc is LocationCurve lc)
            {
                var curve = lc.Curve;
                if (curve != null)
                {
                    testPoints.Add(curve.Evaluate(0.5, true)); // Mittelpunkt der Kurve
                }
            }

            // 3. Zusätzliche Punkte falls Bounding Box vorhanden
            if (bbox != null)
            {
                // Min- und Max-Punkte
                testPoints.Add(new XYZ(bbox.Min.X, bbox.Min.Y, (bbox.Min.Z + bbox.Max.Z) * 0.5));
                testPoints.Add(new XYZ(bbox.Max.X, bbox.Max.Y, (bbox.Min.Z + bbox.Max.Z) * 0.5));
            }

            // Ersten Raum zurückgeben, der einen der Testpunkte enthält
            foreach (var point in testPoints)
            {
                var containingSpace = allSpaces.FirstOrDefault(s => s != null && s.IsPointInSpace(point));
                if (containingSpace != null)
                {
                    return containingSpace;
                }
            }

            // Falls kein Match gefunden, erneut mit dem ersten Testpunkt prüfen
            return allSpaces.Any() && testPoints.Any()
                ? allSpaces.FirstOrDefault(s => s.IsPointInSpace(testPoints[0]))
                : null;
        }

        /// <summary>
        /// Retrieves the index of the currently selected row from a DataGrid.
        /// </summary>
        /// <param name="_dataGrid">The DataGrid from which to determine the selected row index.</param>
        /// <returns>The index of the selected row in the DataGrid.</returns>
        /// <exception cref="InvalidOperationException">Thrown when the DataGrid is null or there is no selected row.</exception>
        public static int GetSelectedRowIndex(System.Windows.Controls.DataGrid _dataGrid)
        {
            if (_dataGrid is null)
                throw new InvalidOperationException("Keine Daten geladen"); // DataGrid wurde nicht initialisiert

            if (_dataGrid.SelectedItem is null)
                throw new InvalidOperationException("Keine Zeile ausgewählt");

            return _dataGrid.Items.IndexOf(_dataGrid.SelectedItem);
        }

        // Hilfsmethode zum Ermitteln der Kategorienname
        private static string GetCategoryName(Element element)
        {
            if (element == null)
                return "-";

            BuiltInCategory category = (BuiltInCategory)element.Category.Id.Value;
            return category switch
            {
                BuiltInCategory.OST_ElectricalFixtures => "Elektroinstallation",
                BuiltInCategory.OST_LightingDevices => "Elektroinstallation",
                BuiltInCategory.OST_ElectricalEquipment => "Elektrische Ausstattung",
                BuiltInCategory.OST_FireAlarmDevices => "BMA",
                BuiltInCategory.OST_DataDevices => "EDV",
                BuiltInCategory.OST_SecurityDevices => "Sicherheit",
                BuiltInCategory.OST_LightingFixtures => "Beleuchtung",
                BuiltInCategory.OST_CommunicationDevices => "Kommunikation",
                BuiltInCategory.OST_MechanicalControlDevices => "GLT",
                _ => "Sonstige"
            };
        }

        /// <summary>
        /// Retrieves the value of a specific GUID-based shared parameter for a given element type.
        /// </summary>
        /// <param name="elementType">The element type to retrieve the parameter value from.</param>
        /// <param name="guid">The GUID representing the shared parameter.</param>
        /// <returns>
        /// The value of the specified shared parameter as a string.
        /// Returns an empty string if the parameter is not found.
        /// </returns>
        private static string GetGuidParameterValueType(ElementType elementType, Guid guid)
        {
            var parameter = elementType?.get_Parameter(guid);
            return parameter?.AsString() ?? parameter?.AsValueString() ?? "";
        }

        /// <summary>
        /// Retrieves the value of a GUID-based shared parameter for a given element instance.
        /// </summary>
        /// <param name="element">The element from which to retrieve the parameter value.</param>
        /// <param name="guid">The GUID representing the specific parameter to retrieve.</param>
        /// <returns>The string value of the specified parameter, or an empty string if the parameter is not found.</returns>
        private static string GetGuidParameterValueInstance(Element element, Guid guid)
        {
            var parameter = element?.get_Parameter(guid);
            return parameter?.AsString() ?? parameter?.AsValueString() ?? "";
        }

        /// <summary>
        /// Retrieves the value of a specific built-in parameter for the given element.
        /// </summary>
        /// <param name="element">The element from which the parameter value is retrieved.</param>
        /// <param name="param">The built-in parameter whose value is to be retrieved.</param>
        /// <returns>
        /// The value of the specified parameter as a string. If the parameter is not found,
        /// an empty string is returned.
        /// </returns>
        private static string GetParameterValue(Element element, BuiltInParameter param)
        {
            var parameter = element?.get_Parameter(param);
            return parameter?.AsString() ?? parameter?.AsValueString() ?? "";
        }

        /// <summary>
        /// Places schematic symbols for the selected rows: the first two at user-picked points,
        /// the remaining ones continued in the chosen direction.
        /// </summary>
        public static void Schematic(UIDocument uiDoc, Document doc)
        {
            int rowIndex = 0;
            try
            {
                SelectFirstPoint(uiDoc, doc);
                PlaceSchematicSymbol(uiDoc, doc, pickedPoint1Schematic, rowIndex);
                rowIndex += 1;
                try
                {
                    SelectSecondPoint(uiDoc, doc);
                    PlaceSchematicSymbol(uiDoc, doc, pickedPoint2Schematic, rowIndex);
                    rowIndex += 1;

                    // Calculate the distance between the symbols
                    GetDistance(uiDoc, doc);

                    PlaceRangeofSymbols(uiDoc, doc, rowIndex);
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    return;
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                throw;
            }
        }

        /// <summary>
        /// Allows the user to select the first point for schematic placement.
        /// </summary>
        /// <param name="uiDoc">The UIDocument instance representing the active Revit document.</param>
        /// <param name="doc">The Document instance representing the Revit document being accessed.</param>
        public static void SelectFirstPoint(UIDocument uiDoc, Document doc)
        {
            // Get the picked point etc.
            pickedPoint1Schematic = uiDoc.Selection.PickPoint("Position für das erste Symbol wählen");
        }

        /// <summary>
        /// Calculates the horizontal (X-axis) and vertical (Y-axis) distances between two points picked in a Revit document view.
        /// </summary>
        /// <param name="uiDoc">The active Revit UIDocument instance.</param>
        /// <param name="doc">The Revit Document associated with the specified UIDocument instance.</param>
        public static void GetDistance(UIDocument uiDoc, Document doc)
        {
            distanceXSchematic = pickedPoint2Schematic.X - pickedPoint1Schematic.X;
            distanceYSchematic = pickedPoint2Schematic.Y - pickedPoint1Schematic.Y;
        }

        // Platziert die Symbole anhand der Angaben des Benutzers
        public static void PlaceSchematicSymbol(UIDocument uiDoc, Document doc, XYZ pointPlaceSchematicSymbol, int rowIndex)
        {
            // Find if at least one row of info is selected.
            if (DataGrid.SelectedItems == null || DataGrid.SelectedItems.Count == 0)
            {
                Autodesk.Revit.UI.TaskDialog.Show("Fehler", "Bitte wählen Sie mindestens eine Zeile aus.");
                return;
            }

            // Verify that rowIndex is within bounds
            if (rowIndex < 0 || rowIndex >= DataGrid.SelectedItems.Count)
            {
                Autodesk.Revit.UI.TaskDialog.Show("Fehler", $"Ungültiger Index: {rowIndex}");
                return;
            }

            // Get the selected row (Schematic 2D) from the DataGrid
            var selectedProject = DataGrid.SelectedItems[rowIndex] as ElectricalSystemsProject;
            if (selectedProject == null)
            {
                Autodesk.Revit.UI.TaskDialog.Show("Fehler", "Ausgewähltes Projekt kann nicht verarbeitet werden.");
                return;
            } // Check if the selectedProject is null and handle the error.

            // Access Family2D from the selectedProject
            string familyAndType = selectedProject.Family2D ?? ""; // s - Family2D - Schematic Symbol

            // Split by ":" 
            string[] nameParts = familyAndType.Split(':');

            // Extract the "Family" and "Type" from the string 
            string familyName = nameParts.Length > 1 ? nameParts[0].Trim() : familyAndType;
            string typeName = nameParts.Length > 1 ? nameParts[1].Trim() : "";

            // Find the family in the document
            Family family = new FilteredElementCollector(doc)
                .OfClass(typeof(Family))
                .FirstOrDefault(q => q.Name.Equals(familyName, StringComparison.OrdinalIgnoreCase)) as Family;

            // Check if the family was found in the document and handle the error.
            if (family == null)
            {
                Autodesk.Revit.UI.TaskDialog.Show("Fehler", $"Die Familie '{familyName}' ist im aktuellen Projekt nicht vorhanden. Zeile: {rowIndex}");
                return;
            }

            // Get the family symbol ("type") from the selected family
            FamilySymbol familySymbol = family
                .GetFamilySymbolIds()
                .Select(doc.GetElement)
                .Cast<FamilySymbol>()
                .FirstOrDefault(s => s.Name.Equals(typeName, StringComparison.OrdinalIgnoreCase));

            // Check if the type was found in the family and handle the error.
            if (familySymbol == null)
            {
                Autodesk.Revit.UI.TaskDialog.Show("Fehler", $"Der Typ '{typeName}' der Familie '{familyName}' ist im aktuellen Projekt nicht vorhanden. Zeile: {rowIndex}");
                return;
            }

            // Ensure the family symbol is active
            if (!familySymbol.IsActive)
            {
                try
                {
                    using (Transaction activationTx = new Transaction(doc, "Activate Symbol"))
                    {
                        activationTx.Start();
                        familySymbol.Activate();
                        doc.Regenerate();
                        activationTx.Commit();
                    }
                }
                catch (Exception ex)
                {
                    Autodesk.Revit.UI.TaskDialog.Show("Fehler", $"Fehler beim Aktivieren der Familie '{familyName}': {ex.Message}");
                    return; // Exit the method if activation fails
                }
            }

            // Place the schematic symbol in the Revit view
            using (Transaction scTransaction = new Transaction(doc, "teltaVik: Schema Symbol platziert"))
            {
                scTransaction.Start();
                FamilyInstance fi = null;
                try
                {
                    fi = doc.Create.NewFamilyInstance(pointPlaceSchematicSymbol, familySymbol, uiDoc.ActiveView);
                }
                catch (Exception ex)
                {
                    Autodesk.Revit.UI.TaskDialog.Show("Fehler", $"Fehler beim Platzieren der Familie '{familyName}': {ex.Message}");
                    scTransaction.RollBack();
                    return;
                }

                try
                {
                    SetCableDirection(uiDoc, doc, fi); // Set the cable direction parameter
                }
                catch (Exception)
                {
                    Autodesk.Revit.UI.TaskDialog.Show("Fehler", $"Kein Parameter für die Richtung im Element: '{fi.Name}' vorhanden.");
                    throw;
                }

                try
                {
                    SetParameterSchema(uiDoc, doc, fi, rowIndex);
                }
                catch (Exception)
                {
                    Autodesk.Revit.UI.TaskDialog.Show("Fehler", $"Kein Parameter für die Richtung im Element: '{fi.Name}' vorhanden.");
                    throw;
                }

                scTransaction.Commit();
                // Success: Symbol placed
            }
        }

        private static void UpdateStatusBar(string message, System.Windows.Threading.DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.Render)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Status in SchemaPage aktualisieren
                CurrentSchemaPage?.UpdateStatus(message);
            }, priority);

            // Force UI refresh
            Application.Current.Dispatcher.Invoke(() => { }, priority);
        }

        /// <summary>
        /// Places a range of schematic symbols in a Revit document based on the provided parameters and selected rows in a DataGrid.
        /// </summary>
        /// <param name="uiDoc">The active UIDocument representing the Revit application interface.</param>
        /// <param name="doc">The active Document representing the Revit document where schematic symbols will be placed.</param>
        /// <param name="startRow">The starting row index in the DataGrid where the symbol placement process begins.</param>
        public static void PlaceRangeofSymbols(UIDocument uiDoc, Document doc, int startRow)
        {
            int lastRow = DataGrid.SelectedItems.Count;
            int count = Math.Max(0, lastRow - startRow); // weniger Zeilen gewählt als schon platziert: nichts mehr zu platzieren
            View currentView = uiDoc.ActiveView;
            UIView uiView = null;

            // Initialer Status
            UpdateStatusBar($"Symbol 00/{count:00}");

            // Find the UIView correlating to the currently active view
            foreach (UIView view in uiDoc.GetOpenUIViews())
            {
                if (view.ViewId.Equals(currentView.Id))
                {
                    uiView = view;
                    break;
                }
            }

            if (uiView == null)
            {
                TaskDialog.Show("Error", "Konnte UIView nicht finden");
                return;
            }

            // Pre-calculate all positions and prepare data
            UpdateStatusBar("Berechne Symbolpositionen...");

            // Calculate all positions first
            var symbolPositions = new List<XYZ>(count);
            XYZ currentPosition = pickedPoint2Schematic;

            for (int j = 0; j < count; j++)
            {
                // Calculate next position
                if (SchemaSymbolDirection == "right")
                {
                    currentPosition = new XYZ(currentPosition.X + Math.Abs(distanceXSchematic), currentPosition.Y, 0);
                }
                else if (SchemaSymbolDirection == "down")
                {
                    currentPosition = new XYZ(currentPosition.X, currentPosition.Y - Math.Abs(distanceYSchematic), 0);
                }
                else if (SchemaSymbolDirection == "left")
                {
                    currentPosition = new XYZ(currentPosition.X - Math.Abs(distanceXSchematic), currentPosition.Y, 0);
                }
                else if (SchemaSymbolDirection == "up")
                {
                    currentPosition = new XYZ(currentPosition.X, currentPosition.Y + Math.Abs(distanceYSchematic), 0);
                }

                symbolPositions.Add(currentPosition);
            }

            // Pre-load family symbols to avoid repeated lookups
            UpdateStatusBar("Lade Familiensymbole...");
            var familySymbolCache = new Dictionary<string, FamilySymbol>();

            // Cache family symbols
            for (int childRow = startRow; childRow < lastRow; childRow++)
            {
                if (DataGrid.SelectedItems[childRow] is ElectricalSystemsProject selectedProject)
                {
                    string symbolFamilyType = selectedProject.Family2D ?? "";
                    string[] nameParts = symbolFamilyType.Split(':');
                    string familyName = nameParts.Length > 1 ? nameParts[0].Trim() : symbolFamilyType;
                    string typeName = nameParts.Length > 1 ? nameParts[1].Trim() : "";

                    string cacheKey = symbolFamilyType; // Schlüssel: Family2D der Zeile, wie beim Platzieren unten
                    if (!familySymbolCache.ContainsKey(cacheKey))
                    {
                        Family symbolFamily = new FilteredElementCollector(doc)
                            .OfClass(typeof(Family))
                            .FirstOrDefault(q => q.Name.Equals(familyName, StringComparison.OrdinalIgnoreCase)) as Family;

                        if (symbolFamily != null)
                        {
                            FamilySymbol familySymbol = symbolFamily.GetFamilySymbolIds()
                                .Select(doc.GetElement)
                                .Cast<FamilySymbol>()
                                .FirstOrDefault(s => s.Name.Equals(typeName, StringComparison.OrdinalIgnoreCase));

                            if (familySymbol != null && !familySymbol.IsActive)
                            {
                                using (Transaction activationTx = new Transaction(doc, "Activate Symbol"))
                                {
                                    activationTx.Start();
                                    familySymbol.Activate();
                                    activationTx.Commit();
                                }
                            }

                            familySymbolCache[cacheKey] = familySymbol;
                        }
                    }
                }
            }

            int placed = 0; // tatsächlich platzierte Symbole
            try
            {
                // Place symbols one by one, each in its own transaction
                for (int j = 0; j < count; j++)
                {
                    using (Transaction tx = new Transaction(doc, $"Place Schema Symbol {j + 1}"))
                    {
                        tx.Start();
                        try
                        {
                            var selectedProject = DataGrid.SelectedItems[startRow + j] as ElectricalSystemsProject;
                            FamilySymbol familySymbol = familySymbolCache[selectedProject.Family2D ?? ""];
                            if (familySymbol != null)
                            {
                                FamilyInstance fi = doc.Create.NewFamilyInstance(
                                   symbolPositions[j], familySymbol, currentView);

                                SetCableDirection(uiDoc, doc, fi);
                                SetParameterSchema(uiDoc, doc, fi, startRow + j);
                                tx.Commit();
                                placed++;

                                // Auf das platzierte Symbol zoomen
                                var elementBoundingBox = fi.get_BoundingBox(currentView);
                                if (elementBoundingBox != null)
                                {
                                    double bufferDistance = 1.0;
                                    XYZ minPoint = new XYZ(
                                       elementBoundingBox.Min.X - bufferDistance,
                                       elementBoundingBox.Min.Y - bufferDistance,
                                       elementBoundingBox.Min.Z);
                                    XYZ maxPoint = new XYZ(
                                       elementBoundingBox.Max.X + bufferDistance,
                                       elementBoundingBox.Max.Y + bufferDistance,
                                       elementBoundingBox.Max.Z);
                                    uiView.ZoomAndCenterRectangle(minPoint, maxPoint);
                                }

                                // Status-Update: Nach jedem Symbol den aktuellen Stand anzeigen
                                UpdateStatusBar($"Symbol {j + 1:00}/{count:00}");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Bei einem Fehler den Status trotzdem aktualisieren
                            UpdateStatusBar($"Fehler bei Symbol {j + 1:00}/{count:00}: {ex.Message}");

                            // Bei einem Fehler den Status auch aktualisieren und Transaction rückgängig machen
                            if (tx.GetStatus() == TransactionStatus.Started)
                            {
                                tx.RollBack();
                            }
                        }
                    }
                }

                // Finaler Status
                UpdateStatusBar($"Fertig: {placed:00}/{count:00} Symbole platziert");
            }
            catch (Exception ex)
            {
                UpdateStatusBar($"Fehler: {ex.Message}");
                TaskDialog.Show("Error", "Ein Fehler ist aufgetreten: " + ex.Message);
            }
        }

        /// <summary>
        /// Prompts the user to select the second schematic point within the current view of the Revit document.
        /// </summary>
        /// <param name="uiDoc">The current UIDocument instance representing the Revit session.</param>
        /// <param name="doc">The active Revit Document instance.</param>
        public static void SelectSecondPoint(UIDocument uiDoc, Document doc)
        {
            // Get the picked point etc.
            pickedPoint2Schematic = uiDoc.Selection.PickPoint("Position für das zweite Symbol wählen");
        }

        // Setzen des Kabelrichtungsparameters
        public static void SetCableDirection(UIDocument uiDoc, Document doc, FamilyInstance fi)
        {
            try
            {
                // Set the parameter E_52_VarianteSchema
                SchemaModel.paramE_52_VarianteSchema = fi.get_Parameter(guidE_52_VarianteSchema);
                if (SchemaModel.paramE_52_VarianteSchema != null)
                {
                    SchemaModel.paramE_52_VarianteSchema.Set((int)SchemaModel.CableDirection); // 1 - NoDirection; 2 - dirRight; 3 - dirDown; 4 - dirLeft; 5 - dirUp
                }
                else
                {
                    Autodesk.Revit.UI.TaskDialog.Show("Fehler", "Parameter 'E_52_VarianteSchema' nicht gefunden.");
                }
            }
            catch (Exception ex)
            {
                Autodesk.Revit.UI.TaskDialog.Show("Fehler", $"Fehler beim Setzen der Kabelrichtung: {ex.Message}");
            }
        }

        /// <summary>
        /// Sets schema parameters of selected data into a family instance in Revit, including various predefined parameter values.
        /// </summary>
        /// <param name="uiDoc">The Revit User Interface Document instance.</param>
        /// <param name="doc">The Revit Document instance where the parameters will be set.</param>
        /// <param name="fi">The FamilyInstance in which the schema parameters will be set.</param>
        /// <param name="rowIndex">The index of the selected row used to retrieve parameter values.</param>
        public static void SetParameterSchema(UIDocument uiDoc, Document doc, FamilyInstance fi, int rowIndex)
        {
            // Find if at least one row of info is selected.
            if (DataGrid.SelectedItems == null || DataGrid.SelectedItems.Count == 0)
            {
                Autodesk.Revit.UI.TaskDialog.Show("Fehler", "Bitte wählen Sie mindestens eine Zeile aus.");
                return;
            }

            // Verify that rowIndex is within bounds
            if (rowIndex < 0 || rowIndex >= DataGrid.SelectedItems.Count)
            {
                Autodesk.Revit.UI.TaskDialog.Show("Fehler", $"Ungültiger Index : {rowIndex}");
                return;
            }

            // Get input from the DataGrid ItemsSource
            var selectedProject = DataGrid.SelectedItems[rowIndex] as ElectricalSystemsProject;
            if (selectedProject == null)
            {
                Autodesk.Revit.UI.TaskDialog.Show("Fehler", "Ausgewähltes Projekt kann nicht verarbeitet werden.");
                return;
            }

            try
            {
                // define parameters (by GUID)

                Parameter paramE_01_System = fi.get_Parameter(guidE_01_System);
                Parameter paramE_02_Kennzeichen = fi.get_Parameter(guidE_02_Kennzeichen);
                Parameter paramE_03_Index = fi.get_Parameter(guidE_03_Index);
                Parameter paramE_10_Verteiler = fi.get_Parameter(guidE_10_Verteiler);
                Parameter paramE_11_Stromkreis = fi.get_Parameter(guidE_11_Stromkreis);
                Parameter paramE_12_Raum = fi.get_Parameter(guidE_12_MEP_Raum);
                Parameter paramE_13_Ebene = fi.get_Parameter(guidE_13_Ebene);
                Parameter paramE_14_Kabel = fi.get_Parameter(guidE_14_Kabel);

                // Set parameter values
                SetParameterStringValue(paramE_01_System, selectedProject.E_01_System);
                SetParameterStringValue(paramE_02_Kennzeichen, selectedProject.E_02_Kennzeichen);
                SetParameterStringValue(paramE_03_Index, selectedProject.E_03_Index);
                SetParameterStringValue(paramE_10_Verteiler, selectedProject.E_10_Verteiler);
                SetParameterStringValue(paramE_11_Stromkreis, selectedProject.E_11_Stromkreis);
                SetParameterStringValue(paramE_12_Raum, selectedProject.E_12_MEP_Raum);
                SetParameterStringValue(paramE_13_Ebene, selectedProject.E_13_Ebene);
                SetParameterStringValue(paramE_14_Kabel, selectedProject.E_14_Kabel);
            }
            catch (Exception ex)
            {
                Autodesk.Revit.UI.TaskDialog.Show("Ausnahme", $"Ein Fehler ist aufgetreten: {ex.Message}");
            }
        }

        private static void SetParameterStringValue(Parameter param, string value)
        {
            if (param != null && param.StorageType == StorageType.String)
            {
                param.Set(value);
            }
        }
    }
}
