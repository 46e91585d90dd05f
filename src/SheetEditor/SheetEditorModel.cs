/*
 * Exports the elements of a Revit model, grouped into sheets by category, to a timestamped Excel
 * workbook, and reads an edited workbook back to write three shared parameters (E_01_System,
 * E_02_Kennzeichen, E_03_Index) onto the same elements. On export, CollectAllElements and
 * CollectElectricalSystems read the model into row objects, one sheet is written per category with
 * the electrical circuits last, and a hidden metadata sheet stores the project's UniqueId. On
 * import, CreateImportPreview and ImportFromExcel each work on a temporary copy of the file and
 * first check that stored id against the open document. They then locate the three parameter
 * columns by sheet layout and compare or write values through GetSharedParameterValue and
 * SetSharedParameterValue, matching parameters by GUID. The sheet names, header texts and column
 * letters written on export are the keys the import relies on, so export and import must be
 * changed together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Syncfusion.XlsIO;

namespace teltaVik.SheetEditor
{
    /// <summary>
    /// Tabellen Editor für Excel-Export/Import von teltaVik Shared Parametern
    /// Exportiert Elemente nach Kategorien gruppiert in Excel-Tabellen
    /// </summary>
    public static class SheetEditorModel
    {
        /// <summary>
        /// The hidden sheet's name is shared by three places: CreateMetadataSheet writes it,
        /// ValidateProjectGuid looks it up, and both import loops skip it. Renaming it breaks
        /// reading of previously exported files.
        /// </summary>
        private const string MetadataSheetName = "_teltaVik_Metadata";

        #region Datenklassen

        /// <summary>
        /// One exported row per model element, filled by CollectAllElements. Every field defaults
        /// to an empty string so sorting and cell writes never meet null.
        /// </summary>
        private class ElementData
        {
            /// <summary>
            /// Holds the Revit id as a decimal string. CollectAllElements parses it back with
            /// long.Parse for numeric ordering, and the import parses column A the same way.
            /// </summary>
            public string ElementId { get; set; } = "";
            /// <summary>
            /// The mapped sheet name from CategoryMapping, or the Revit category name otherwise.
            /// The export groups rows into sheets by this value.
            /// </summary>
            public string Kategorie { get; set; } = "";
            public string Familie { get; set; } = "";
            public string Typ { get; set; } = "";
            /// <summary>
            /// Both room fields stay empty when the element has no point location or no MEP space
            /// contains its point.
            /// </summary>
            public string MEPRaumName { get; set; } = ""; // MEP_Raum_Name
            public string MEPRaumNummer { get; set; } = ""; // MEP_Raum_Nummer

            // teltaVik Shared-Parameter (lesend aus Revit)
            public string E_01_System { get; set; } = "";
            public string E_02_Kennzeichen { get; set; } = "";
            public string E_03_Index { get; set; } = "";
        }

        /// <summary>
        /// One row per electrical circuit or switch system, filled by CollectElectricalSystems and
        /// written by ExportElectricalSystemsSheet into columns A to L.
        /// </summary>
        private class ElectricalSystemData
        {
            public string ElementId { get; set; } = "";
            /// <summary>
            /// Holds the displayed circuit type text. CollectElectricalSystems compares it
            /// literally with "Energie" to decide whether current rating and frame are read.
            /// </summary>
            public string Systemtyp { get; set; } = ""; // Energie, Schwachstrom, Datennetz
            public string Schaltanlage { get; set; } = ""; // WIRE_TO
            public string Stromkreisnummer { get; set; } = ""; // CKT_NUMBER
            public string Lastname { get; set; } = ""; // CKT_LOAD_NAME
            public string Stromstaerke { get; set; } = ""; // RBS_ELEC_CIRCUIT_RATING_PARAM
            public string Kommentare { get; set; } = ""; // ALL_MODEL_INSTANCE_COMMENTS
            public string Notizen { get; set; } = ""; // RBS_ELEC_CIRCUIT_NOTES_PARAM
            /// <summary>
            /// Stays empty for every system whose type text is not "Energie".
            /// </summary>
            public string Rahmen { get; set; } = ""; // RBS_ELEC_CIRCUIT_FRAME_PARAM - Rahmen (nur Energie)

            // teltaVik Shared-Parameter (lesend aus Revit)
            public string E_01_System { get; set; } = "";
            public string E_02_Kennzeichen { get; set; } = "";
            public string E_03_Index { get; set; } = "";
        }

        #endregion

        #region Shared Parameter GUIDs

        // Do not modify these GUIDs
        private static readonly Guid GUID_E_01_System = new Guid("128019c5-8680-40d0-9744-1ba92777fe43");
        /// <summary>
        /// Parameters are found by these GUIDs rather than by name in HasTeltaVikParameters,
        /// GetSharedParameterValue and SetSharedParameterValue. Changing one would stop both export
        /// and import from finding the existing project parameter.
        /// </summary>
        private static readonly Guid GUID_E_02_Kennzeichen = new Guid("06932bfc-690c-4479-b808-b3e00499cde2");
        private static readonly Guid GUID_E_03_Index = new Guid("b0d694c7-b5c8-46ec-aba8-e42796ab01e6");

        #endregion

        #region Kategorie-Zuordnung

        // Sheet-Namen nach BIM-Standard
        private static readonly Dictionary<BuiltInCategory, string> CategoryMapping = new()
        {
            // Elektroinstallation
            { BuiltInCategory.OST_FireAlarmDevices, "BMA" },
            { BuiltInCategory.OST_DataDevices, "EDV" },
            { BuiltInCategory.OST_SecurityDevices, "Sicherheit" },
            { BuiltInCategory.OST_MechanicalControlDevices, "GLT" },
            { BuiltInCategory.OST_CommunicationDevices, "Kommunikation" },
            { BuiltInCategory.OST_ElectricalFixtures, "Elektroinstallation" },
            { BuiltInCategory.OST_LightingFixtures, "Beleuchtung" },
            { BuiltInCategory.OST_ElectricalEquipment, "Elektrische Ausstattung" },
            { BuiltInCategory.OST_LightingDevices, "Elektroinstallation" },

            // Detailierung
            { BuiltInCategory.OST_DetailComponents, "Detailelemente" }
        };

        // Kategorien, die am Ende exportiert werden sollen
        private static readonly List<string> EndCategories = new()
        {
            "Detailelemente",
            "Elektrische Systeme"
        };

        #endregion

        #region Excel-Export (Single Workbook)

        /// <summary>
        /// Letzter exportierter Dateipfad (für "Ordner öffnen"-Funktion)
        /// </summary>
        public static string LastExportedFilePath => _lastExportedFilePath;

        /// <summary>
        /// Set only after a successful save, so it keeps the previous path, or the empty string,
        /// whenever an export fails or is cancelled.
        /// </summary>
        private static string _lastExportedFilePath = "";

        /// <summary>
        /// Prüft ob alle teltaVik Shared-Parameter am Element vorhanden sind.
        /// </summary>
        private static bool HasTeltaVikParameters(Element element)
        {
            // A null element counts as lacking the parameters, so the import tallies it as missing
            // instead of throwing.
            if (element == null)
                return false;

            // Each flag records one of the three GUIDs. The loop visits every parameter once and
            // does not stop early.
            bool has01 = false, has02 = false, has03 = false;

            foreach (Parameter p in element.Parameters)
            {
                // Only shared parameters carry a GUID, so the IsShared check comes first.
                if (p.IsShared)
                {
                    if (p.GUID == GUID_E_01_System) has01 = true;
                    else if (p.GUID == GUID_E_02_Kennzeichen) has02 = true;
                    else if (p.GUID == GUID_E_03_Index) has03 = true;
                }
            }

            // All three must be present. An element with just E_01 and E_02, for example, returns
            // false and is skipped entirely by the import.
            return has01 && has02 && has03;
        }

        /// <summary>
        /// Exportiert alle MEP-Kategorien nach Excel (ein Workbook, mehrere Sheets)
        /// </summary>
        public static Result ExportElementsToExcel(Document doc, out string message)
        {
            // The out message stays empty on success and on the early-return paths. Only the catch
            // blocks fill it.
            message = string.Empty;

            // Neuen eindeutigen Dateinamen nach Standard generieren
            // Format: yyMMddHHmmssfff-teltaVik-TabellenEditor.xlsx
            string timestamp = DateTime.Now.ToString("yyMMddHHmmssfff");

            // Ausgabeordner zentral ermitteln und validieren
            string outputDirectory = Reports.ReportOutputHelper.GetOutputDirectory();
            // The directory is checked before any model data is collected, so a bad output folder
            // fails fast with a dialog and Result.Failed.
            if (!Reports.ReportOutputHelper.ValidateOutputDirectory(outputDirectory, out string validationError))
            {
                TaskDialog.Show("Ausgabeordner-Fehler", validationError);
                return Result.Failed;
            }

            // Komplettdateipfad mit neuem Dateinamen
            string fullFilePath = Path.Combine(outputDirectory, timestamp + "-teltaVik-TabellenEditor.xlsx");

            // Everything from collection to saving runs inside this try. The three catches below
            // turn access, I/O and any other failure into a dialog plus Result.Failed.
            try
            {
                // Alle Elemente sammeln
                var allElements = CollectAllElements(doc);
                // Circuits are collected separately because their categories are not in
                // CategoryMapping and their sheet has a different column layout.
                var electricalSystems = CollectElectricalSystems(doc);

                // The export is cancelled only when both lists are empty. One non-empty list is
                // enough to produce a workbook.
                if (allElements.Count == 0 && electricalSystems.Count == 0)
                {
                    TaskDialog.Show("Keine Daten", "Es wurden keine Elemente im Modell gefunden.");
                    return Result.Cancelled;
                }

                // Excel-Workbook erstellen (Single Workbook)
                using (ExcelEngine excelEngine = new ExcelEngine())
                {
                    // The engine is disposed by the surrounding using, so the workbook must be
                    // saved before that block ends.
                    IApplication application = excelEngine.Excel;
                    application.DefaultVersion = ExcelVersion.Xlsx;

                    // Nach Kategorie gruppieren
                    var allGroupedByCategory = allElements
                        .GroupBy(e => e.Kategorie)
                        .ToList();

                    // End-Kategorien separieren (sollen am Ende stehen)
                    var groupedByCategory = allGroupedByCategory
                        .Where(g => !EndCategories.Contains(g.Key))
                        .OrderBy(g => g.Key)
                        .ToList();

                    // End-Kategorien hinzufügen
                    foreach (var endCategory in EndCategories)
                    {
                        // Any end category found in the elements is appended in the order of
                        // EndCategories, after the alphabetically sorted rest. Detail elements
                        // therefore always come after the other category sheets.
                        var endGroup = allGroupedByCategory.FirstOrDefault(g => g.Key == endCategory);
                        if (endGroup != null)
                        {
                            // Appending keeps the sorted non-end groups in front. An end category
                            // with no elements contributes no sheet.
                            groupedByCategory.Add(endGroup);
                        }
                    }

                    // Anzahl benötigter Sheets ermitteln
                    int totalSheets = groupedByCategory.Count;
                    // The circuit sheet needs one extra pre-created sheet, because
                    // ExportElectricalSystemsSheet reuses the sheet at the index where the
                    // category loop stopped.
                    if (electricalSystems.Count > 0)
                        totalSheets++; // +1 für Elektrische Systeme

                    // Workbook mit genau der benötigten Anzahl an Sheets erstellen
                    IWorkbook workbook = application.Workbooks.Create(Math.Max(1, totalSheets));

                    // Farben für Spalten
                    System.Drawing.Color readOnlyColor = System.Drawing.Color.FromArgb(255, 230, 230); // Hellrot
                    // Light red marks columns the import never reads back. Light green marks the
                    // three parameter columns the import writes to Revit.
                    System.Drawing.Color editableColor = System.Drawing.Color.FromArgb(230, 255, 230); // Hellgrün

                    // Indexes the pre-created sheets. After the loop it equals the number of
                    // category sheets, which is the slot handed to the circuit sheet.
                    int sheetIndex = 0;

                    // Für jede Kategorie ein Sheet erstellen (außer Elektrische Systeme)
                    foreach (var categoryGroup in groupedByCategory.Where(g => g.Key != "Elektrische Systeme"))
                    {
                        // Vorhandenes Sheet verwenden
                        IWorksheet worksheet = workbook.Worksheets[sheetIndex];

                        // Sheet umbenennen
                        string sheetName = SanitizeSheetName(categoryGroup.Key);
                        // Renaming a pre-created sheet avoids adding sheets. Two category keys
                        // that sanitize to the same name would collide here.
                        worksheet.Name = sheetName;

                        // Raum-Spalten für alle Kategorien außer Detailelemente
                        bool hasRoomColumns = categoryGroup.Key != "Detailelemente";

                        // Element-Daten nach Details sortieren
                        var sortedElements = categoryGroup
                            .OrderBy(e => e.MEPRaumNummer)     // 1. Raum Nummer
                            .ThenBy(e => e.MEPRaumName)        // 2. Raum Name
                            .ThenBy(e => e.Familie)            // 3. Familie
                            .ThenBy(e => e.Typ)                // 4. Typ
                            .ToList();

                        // Row 1 holds headers, so data starts at row 2. OrderBy is stable, so rows
                        // with equal room, family and type keep the id order from
                        // CollectAllElements. Room numbers sort as text, so "10" comes before "9".
                        int row = 2;
                        int lastRow;
                        string lastCol;
                        // The eight-column layout puts "MEP Raumnummer" in B1. The import detects
                        // this layout by looking for "Raum" in B1, so that header text must keep
                        // containing it.
                        if (hasRoomColumns)
                        {
                            // Kategorie mit Raumzuordnung = 8 Spalten
                            // A-E = Read-Only (Element ID, MEP Raumnummer, MEP Raumname, Familie, Typ)
                            // F-H = Editierbar (E_01_System, E_02_Kennzeichen, E_03_Index)

                            worksheet.Range["A1"].Text = "Element ID";                   // Read-Only
                            worksheet.Range["B1"].Text = "MEP Raumnummer";               // Read-Only
                            worksheet.Range["C1"].Text = "MEP Raumname";                 // Read-Only
                            worksheet.Range["D1"].Text = "Familie";                      // Read-Only
                            worksheet.Range["E1"].Text = "Typ";                          // Read-Only
                            worksheet.Range["F1"].Text = "E_01_System";                  // Editable
                            worksheet.Range["G1"].Text = "E_02_Kennzeichen";             // Editable
                            worksheet.Range["H1"].Text = "E_03_Index";                   // Editable

                            foreach (var element in sortedElements)
                            {
                                worksheet.Range["A" + row].Text = element.ElementId;
                                worksheet.Range["B" + row].Text = element.MEPRaumNummer;  // Read-Only
                                worksheet.Range["C" + row].Text = element.MEPRaumName;    // Read-Only
                                worksheet.Range["D" + row].Text = element.Familie;        // Read-Only
                                worksheet.Range["E" + row].Text = element.Typ;            // Read-Only
                                worksheet.Range["F" + row].Text = element.E_01_System;    // Editable
                                worksheet.Range["G" + row].Text = element.E_02_Kennzeichen;  // Editable
                                worksheet.Range["H" + row].Text = element.E_03_Index;        // Editable
                                row++;
                            }

                            // With three elements, row ends at 5 and lastRow is 4, so the data
                            // range is row 2 to row 4.
                            lastRow = row - 1;
                            lastCol = "H";

                            // Read-Only-Spalten (A-E) formatieren
                            if (lastRow >= 2)
                            {
                                // The guard matters only for an empty group. GroupBy never yields
                                // one, so every category sheet gets both colours.
                                worksheet.Range["A2:E" + lastRow].CellStyle.Color = readOnlyColor;
                                worksheet.Range["F2:H" + lastRow].CellStyle.Color = editableColor;
                            }
                        }
                        else
                        {
                            // Detailelemente = 6 Spalten (Read-Only A-C, Editierbar D-F)
                            worksheet.Range["A1"].Text = "Element ID";
                            worksheet.Range["B1"].Text = "Familie";
                            worksheet.Range["C1"].Text = "Typ";
                            worksheet.Range["D1"].Text = "E_01_System";
                            worksheet.Range["E1"].Text = "E_02_Kennzeichen";
                            worksheet.Range["F1"].Text = "E_03_Index";

                            foreach (var element in sortedElements)
                            {
                                worksheet.Range["A" + row].Text = element.ElementId;
                                worksheet.Range["B" + row].Text = element.Familie;
                                worksheet.Range["C" + row].Text = element.Typ;
                                worksheet.Range["D" + row].Text = element.E_01_System;
                                worksheet.Range["E" + row].Text = element.E_02_Kennzeichen;
                                worksheet.Range["F" + row].Text = element.E_03_Index;
                                row++;
                            }

                            lastRow = row - 1;
                            lastCol = "F";

                            // Detail sheets have no room columns, so the parameters sit in D to F.
                            // B1 reads "Familie", which is what makes the import choose D to F.
                            if (lastRow >= 2)
                            {
                                worksheet.Range["A2:C" + lastRow].CellStyle.Color = readOnlyColor;
                                worksheet.Range["D2:F" + lastRow].CellStyle.Color = editableColor;
                            }
                        }

                        // Rahmenlinien für den Tabellenbereich
                        var tableRange = worksheet.Range["A1:" + lastCol + lastRow];
                        // Only the left, right and inner vertical edges are set. Horizontal lines
                        // come from the table style applied next.
                        tableRange.CellStyle.Borders[ExcelBordersIndex.EdgeLeft].LineStyle = ExcelLineStyle.Thin;
                        tableRange.CellStyle.Borders[ExcelBordersIndex.EdgeLeft].Color = ExcelKnownColors.Grey_25_percent;
                        tableRange.CellStyle.Borders[ExcelBordersIndex.EdgeRight].LineStyle = ExcelLineStyle.Thin;
                        tableRange.CellStyle.Borders[ExcelBordersIndex.EdgeRight].Color = ExcelKnownColors.Grey_25_percent;
                        tableRange.CellStyle.Borders[ExcelBordersIndex.InsideVertical].LineStyle = ExcelLineStyle.Thin;
                        tableRange.CellStyle.Borders[ExcelBordersIndex.InsideVertical].Color = ExcelKnownColors.Grey_25_percent;

                        // Excel-Tabelle (Name aus Kategorie)
                        string tableName = SanitizeTableName(categoryGroup.Key);
                        // The table name comes from the category key, sanitized separately because
                        // table names have stricter rules than sheet names. Each category yields a
                        // distinct name, and the circuit sheet uses its own fixed name.
                        worksheet.ListObjects.Create(tableName, worksheet.Range["A1:" + lastCol + lastRow]).BuiltInTableStyle
                            = TableBuiltInStyles.TableStyleMedium5;

                        // Spaltenbreite anpassen
                        worksheet.UsedRange.AutofitColumns();

                        // Advanced only after a sheet is filled, so it always points at the next
                        // unused pre-created sheet.
                        sheetIndex++;
                    }

                    // Elektrische Systeme Sheet als letztes Sheet erstellen
                    if (electricalSystems.Count > 0)
                    {
                        // Passing sheetIndex places the circuits on the last pre-created sheet,
                        // which the extra count added for circuits reserved.
                        ExportElectricalSystemsSheet(workbook, sheetIndex, electricalSystems, readOnlyColor, editableColor);
                    }

                    // Metadaten-Sheet einfügen (hidden)
                    CreateMetadataSheet(workbook, doc);

                    // Erstes Sheet aktivieren
                    if (workbook.Worksheets.Count > 0)
                    {
                        // Makes the first category sheet, not the hidden metadata sheet, the one
                        // shown when the file is opened.
                        workbook.Worksheets[0].Activate();
                    }

                    // Excel-Datei speichern
                    using (FileStream stream = new FileStream(fullFilePath, FileMode.Create, FileAccess.Write))
                    {
                        // FileMode.Create overwrites an existing file of the same name. The
                        // millisecond timestamp makes such a clash unlikely between two exports.
                        workbook.SaveAs(stream);
                    }
                }

                // Erfolgsmeldung
                TaskDialog.Show("Export erfolgreich",
                    $"Die Excel-Datei wurde erstellt:\n\n{fullFilePath}");

                // Pfad für "Ordner öffnen"-Funktion speichern
                _lastExportedFilePath = fullFilePath;

                // The dialog is shown before returning, so the caller receives Succeeded only
                // after the user has dismissed the message.
                return Result.Succeeded;
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access errors are caught before IOException. Both the dialog and the out message
                // carry the full target path.
                message = $"Keine Berechtigung zum Speichern des Reports\n\n" +
                         $"Pfad: {fullFilePath}\n\n" +
                         $"Details: {ex.Message}";
                TaskDialog.Show("Berechtigungsfehler", message);
                return Result.Failed;
            }
            catch (IOException ex)
            {
                // An open file or a full or disconnected drive surfaces as IOException.
                // UnauthorizedAccessException has already been caught above.
                message = $"Fehler beim Speichern des Reports\n\n" +
                         $"Pfad: {fullFilePath}\n\n" +
                         $"Mögliche Ursachen:\n" +
                         $"• Die Excel-Datei ist bereits geöffnet\n" +
                         $"• Nicht genügend Speicherplatz\n" +
                         $"• Netzwerkverbindung unterbrochen\n\n" +
                         $"Details: {ex.Message}";
                TaskDialog.Show("Speicherfehler", message);
                return Result.Failed;
            }
            catch (Exception ex)
            {
                // Catches everything else, including Syncfusion errors and the long.Parse in
                // CollectAllElements.
                message = $"Fehler beim Erstellen des Reports\n\nDetails: {ex.Message}";
                TaskDialog.Show("Fehler", message);
                return Result.Failed;
            }
        }

        /// <summary>
        /// Sammelt alle Elemente aus allen relevanten MEP-Kategorien.
        /// </summary>
        private static List<ElementData> CollectAllElements(Document doc)
        {
            // Rooms are gathered once before the element loop, so each element is tested against
            // the same list of spaces instead of running a new collector.
            var allElements = new List<ElementData>();

            // Alle MEP-Räume aus dem Dokument sammeln (für Punktzuordnung)
            var rooms = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_MEPSpaces)
                .WhereElementIsNotElementType()
                .Cast<Autodesk.Revit.DB.Mechanical.Space>()
                .ToList();

            // MEP-Kategorien Filter
            var categoryFilter = new ElementMulticategoryFilter(
                CategoryMapping.Keys.Select(cat => new ElementId(cat)).ToList()
            );

            // Elemente sammeln
            var elements = new FilteredElementCollector(doc)
                .WherePasses(categoryFilter)
                .WhereElementIsNotElementType();

            // The multicategory filter built from CategoryMapping's keys limits the loop to the
            // mapped categories, and WhereElementIsNotElementType keeps only instances.
            foreach (Element el in elements)
            {
                // Elements without a category are skipped, so they never reach the cast below.
                if (el.Category == null)
                    continue;

                // The category id value is cast straight to BuiltInCategory. For an id that is not
                // a built-in category the lookup below misses and the category name is used.
                var catId = (BuiltInCategory)el.Category.Id.Value;
                // Two built-in categories map to "Elektroinstallation", so their instances end up
                // in one shared sheet.
                string categoryName = CategoryMapping.ContainsKey(catId)
                    ? CategoryMapping[catId]
                    : el.Category.Name;

                string familyName = "";
                string typeName = "";

                // Type/Family-Name aus ElementType holen (Element.Name ist nur der Instanzname, z.B. "BA vor A4")
                // ElementType-Name enthält den vollständigen Systemnamen (z.B. "balaton s 2/0/200 jf s goldm. - 200.140.70")
                ElementId typeId = el.GetTypeId();
                // Family and type names stay empty when the element has no type or the type is not
                // an ElementType.
                if (typeId != null && typeId != ElementId.InvalidElementId)
                {
                    // The type name carries the full system name, while the family name groups
                    // related types.
                    if (doc.GetElement(typeId) is ElementType elementType)
                    {
                        typeName = elementType.Name ?? "";      // Vollständiger System-Name
                        familyName = elementType.FamilyName ?? "";  // Family-Name
                    }
                }

                // Raum zuordnen basierend auf Position
                string roomName = "";
                string roomNumber = "";

                // Only point-located elements get a room. Line-based or unlocated elements keep
                // both room fields empty.
                if (el.Location is LocationPoint locationPoint)
                {
                    XYZ point = locationPoint.Point;

                    // Prüfe welcher Raum den Punkt beinhaltet
                    var containingRoom = rooms.FirstOrDefault(r => r.IsPointInSpace(point));

                    // The first space containing the point wins. With overlapping spaces,
                    // whichever comes first in the collector's order is used.
                    if (containingRoom != null)
                    {
                        // MEP_Raum_Name und MEP_Raum_Nummer aus Raum holen
                        var roomNameParam = containingRoom.get_Parameter(BuiltInParameter.ROOM_NAME);
                        // The name is read through ROOM_NAME, and an absent parameter or null
                        // value becomes an empty string.
                        roomName = roomNameParam?.AsString() ?? "";

                        roomNumber = containingRoom.Number ?? "";
                    }
                }

                // teltaVik Shared-Parameter aus Element auslesen
                string e01System = GetSharedParameterValue(el, GUID_E_01_System);
                string e02Kennzeichen = GetSharedParameterValue(el, GUID_E_02_Kennzeichen);
                string e03Index = GetSharedParameterValue(el, GUID_E_03_Index);

                // The id is stored as text. The final ordering parses it back so that 200 sorts
                // before 1000, which plain string order would reverse.
                allElements.Add(new ElementData
                {
                    ElementId = el.Id.Value.ToString(),
                    Kategorie = categoryName,
                    Familie = familyName,
                    Typ = typeName,
                    MEPRaumName = roomName,
                    MEPRaumNummer = roomNumber,
                    // teltaVik Shared-Parameter
                    E_01_System = e01System,
                    E_02_Kennzeichen = e02Kennzeichen,
                    E_03_Index = e03Index
                });
            }

            // Nach Kategorie, Familie, Typ, ElementId sortieren
            return allElements
                .OrderBy(e => e.Kategorie)
                .ThenBy(e => e.Familie)
                .ThenBy(e => e.Typ)
                .ThenBy(e => long.Parse(e.ElementId))
                .ToList();
        }

        /// <summary>
        /// Liest einen Shared Parameter anhand des GUIDs aus
        /// </summary>
        private static string GetSharedParameterValue(Element element, Guid guid)
        {
            // Every miss returns an empty string, whether the element is null or the parameter is
            // absent, so callers never handle null.
            if (element == null)
                return "";

            // Alle Parameter des Elements durchsuchen
            foreach (Parameter param in element.Parameters)
            {
                // The first shared parameter with the GUID ends the search. Values of other
                // storage types are converted to text below.
                if (param.IsShared && param.GUID == guid)
                {
                    // Parameter gefunden - Wert nach Storage-Type auslesen
                    switch (param.StorageType)
                    {
                        // A string parameter that was never set returns null from AsString, which
                        // is normalised to "".
                        case StorageType.String:
                            string? strValue = param.AsString();
                            return strValue ?? "";

                        case StorageType.Integer:
                            return param.AsInteger().ToString();

                        // The unit-formatted value string is preferred. Only when it is null does
                        // the raw internal double get printed.
                        case StorageType.Double:
                            // Prüfe ob Wert eine ValueString hat (mit Einheiten)
                            string? valueString = param.AsValueString();
                            return valueString ?? param.AsDouble().ToString();

                        // A valid reference is shown as the referenced element's name. Otherwise
                        // the value string, or "", is returned.
                        case StorageType.ElementId:
                            ElementId refId = param.AsElementId();
                            if (refId != null && refId != ElementId.InvalidElementId)
                            {
                                var refElement = element.Document.GetElement(refId);
                                if (refElement != null)
                                    return refElement.Name ?? "";
                            }
                            // Reached when the reference is invalid or points to a missing
                            // element.
                            return param.AsValueString() ?? "";

                        // StorageType.None and any other type fall back to the formatted value
                        // string.
                        case StorageType.None:
                        default:
                            return param.AsValueString() ?? "";
                    }
                }
            }

            // Parameter nicht gefunden - leeren String zurückgeben
            return "";
        }

        /// <summary>
        /// Schreibt einen Shared Parameter anhand des GUIDs
        /// </summary>
        private static bool SetSharedParameterValue(Element element, Guid guid, string value)
        {
            // Returns false for "nothing written", which covers null elements, missing or
            // read-only parameters, unchanged values and id references. Throws only for unparsable
            // integer or double input.
            if (element == null)
                return false;

            // Alle Parameter des Elements durchsuchen
            foreach (Parameter param in element.Parameters)
            {
                // Read-only parameters are passed over, so a read-only match lets the loop go on
                // and eventually return false.
                if (param.IsShared && param.GUID == guid && !param.IsReadOnly)
                {
                    // Unveränderter Wert (so wie ihn der Export schreibt): nicht neu schreiben
                    if (GetSharedParameterValue(element, guid) == (value ?? ""))
                        return false;

                    // Wert nach Storage-Type setzen; ungültige Werte werfen, der Aufrufer zählt sie im Import-Bericht
                    switch (param.StorageType)
                    {
                        // The string branch always succeeds. A null value is written as "".
                        case StorageType.String:
                            param.Set(value ?? "");
                            return true;

                        // An integer parameter whose sheet cell reads "12" is set to 12. "12.5" or
                        // "abc" throws, and the import counts that row as an error.
                        case StorageType.Integer:
                            if (int.TryParse(value, out int intVal))
                            {
                                param.Set(intVal);
                                return true;
                            }
                            // The throw leaves the rest of this element's parameters unwritten.
                            // Values already set for that element stay in the still-open import
                            // transaction.
                            throw new FormatException($"'{value}' ist keine ganze Zahl.");

                        // Double values go through SetValueString so that unit text as produced by
                        // AsValueString on export parses back in the document's display units.
                        case StorageType.Double:
                            // Wert mit Einheiten, wie ihn der Export schreibt (AsValueString)
                            if (param.SetValueString(value ?? ""))
                            {
                                return true;
                            }
                            throw new FormatException($"'{value}' ist kein gültiger Wert.");

                        // Id references are never written, even when the sheet shows a different
                        // name.
                        case StorageType.ElementId:
                            // ElementId-Referenzen werden nicht geschrieben
                            return false;

                        default:
                            return false;
                    }
                }
            }

            // Parameter nicht gefunden
            return false;
        }

        /// <summary>
        /// Bereinigt Sheet-Namen (Excel erlaubt max. 31 Zeichen)
        /// </summary>
        private static string SanitizeSheetName(string name)
        {
            // Null or empty names become "Unbekannt" so that renaming a sheet never gets an empty
            // name.
            if (string.IsNullOrEmpty(name))
                return "Unbekannt";

            // Unerlaubte Zeichen für Excel-Sheet-Namen
            char[] invalidChars = new[] { '\\', '/', '?', '*', '[', ']', ':' };

            // Each of the seven characters Excel forbids in sheet names becomes an underscore. For
            // example "A/B" becomes "A_B".
            foreach (char c in invalidChars)
            {
                name = name.Replace(c, '_');
            }

            // Max. 31 Zeichen für Excel
            if (name.Length > 31)
                name = name.Substring(0, 31);

            // None of the mapped names is longer than 31 characters, so the cut applies only to
            // fallback Revit category names.
            return name;
        }

        /// <summary>
        /// Bereinigt Tabellen-Namen für Excel (keine Leerzeichen, keine Sonderzeichen)
        /// </summary>
        private static string SanitizeTableName(string name)
        {
            // Falls back to "Tabelle" for empty input, and again at the end if stripping removed
            // every character.
            if (string.IsNullOrEmpty(name))
                return "Tabelle";

            // Ersetze Leerzeichen durch Unterstrich
            name = name.Replace(' ', '_');

            // Entferne Sonderzeichen
            char[] invalidChars = new[] { '\\', '/', '?', '*', '[', ']', ':', '-', '.', '!', '@', '#', '$', '%', '^', '&', '(', ')', '+', '=' };
            // Spaces have already become underscores. The listed characters are removed, so
            // "Elektrische Ausstattung" becomes "Elektrische_Ausstattung".
            foreach (char c in invalidChars)
            {
                name = name.Replace(c.ToString(), "");
            }

            // Tabellen-Name darf nicht mit Ziffer beginnen
            if (name.Length > 0 && char.IsDigit(name[0]))
            {
                // A name such as "3D" becomes "_3D" because table names may not start with a
                // digit.
                name = "_" + name;
            }

            // Max. 255 Zeichen für Excel-Tabellen
            if (name.Length > 255)
                name = name.Substring(0, 255);

            // Catches names made entirely of removed characters. "()" ends up empty and returns
            // "Tabelle".
            return string.IsNullOrEmpty(name) ? "Tabelle" : name;
        }

        #endregion

        #region Excel-Export Elektrische Systeme (Single Workbook)

        /// <summary>
        /// Sammelt elektrische Systeme (Energie + Schwachstrom + Datennetz)
        /// </summary>
        private static List<ElectricalSystemData> CollectElectricalSystems(Document doc)
        {
            // Collects instances of both circuit and switch-system categories in one pass through
            // a logical OR filter.
            var electricalSystems = new List<ElectricalSystemData>();

            // Alle elektrischen Systeme sammeln (OST_ElectricalCircuit + OST_SwitchSystem)
            var circuitFilter = new ElementCategoryFilter(BuiltInCategory.OST_ElectricalCircuit);
            var switchSystemFilter = new ElementCategoryFilter(BuiltInCategory.OST_SwitchSystem);
            // Either category satisfies the filter. WhereElementIsNotElementType then drops type
            // elements.
            var logicalOrFilter = new LogicalOrFilter(new List<ElementFilter> { circuitFilter, switchSystemFilter });

            var circuits = new FilteredElementCollector(doc)
                .WherePasses(logicalOrFilter)
                .WhereElementIsNotElementType();

            // Every field is read through a null-conditional call on the parameter, so a parameter
            // missing from one element only leaves that field empty.
            foreach (Element el in circuits)
            {
                // System-Typ auslesen (Energie, Schwachstrom, Datennetz)
                string systemTyp = el.get_Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_TYPE)?.AsValueString() ?? "";

                // WIRE_TO - Schaltanlage
                string schaltanlage = el.get_Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_PANEL_PARAM)?.AsValueString() ?? "";

                // CKT_NUMBER - Stromkreisnummer
                string stromkreisnummer = el.get_Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_NUMBER)?.AsValueString() ?? "";

                // CKT_LOAD_NAME - Lastname
                string lastname = el.get_Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_NAME)?.AsValueString() ?? "";

                // ALL_MODEL_INSTANCE_COMMENTS - Kommentare
                string kommentare = el.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS)?.AsValueString() ?? "";

                // RBS_ELEC_CIRCUIT_NOTES_PARAM - Notizen
                string notizen = el.get_Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_NOTES_PARAM)?.AsValueString() ?? "";

                // Stromstärke und Rahmen nur bei Energie
                string stromstaerke = "";
                string rahmen = "";

                // The match is exact and case-sensitive against the displayed type text, so any
                // other text leaves current rating and frame empty.
                if (systemTyp == "Energie")
                {
                    // RBS_ELEC_CIRCUIT_RATING_PARAM - Stromstärke
                    stromstaerke = el.get_Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_RATING_PARAM)?.AsValueString() ?? "";

                    // RBS_ELEC_CIRCUIT_FRAME_PARAM - Rahmen
                    rahmen = el.get_Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_FRAME_PARAM)?.AsValueString() ?? "";
                }

                // teltaVik Shared-Parameter
                string e01System = GetSharedParameterValue(el, GUID_E_01_System);
                string e02Kennzeichen = GetSharedParameterValue(el, GUID_E_02_Kennzeichen);
                string e03Index = GetSharedParameterValue(el, GUID_E_03_Index);

                // Sorting by panel, then circuit number, compares them as text, so circuit "10"
                // comes before "2" within one panel.
                electricalSystems.Add(new ElectricalSystemData
                {
                    ElementId = el.Id.Value.ToString(),
                    Systemtyp = systemTyp,
                    Schaltanlage = schaltanlage,
                    Stromkreisnummer = stromkreisnummer,
                    Lastname = lastname,
                    Stromstaerke = stromstaerke,
                    Kommentare = kommentare,
                    Notizen = notizen,
                    Rahmen = rahmen,
                    // teltaVik Shared-Parameter
                    E_01_System = e01System,
                    E_02_Kennzeichen = e02Kennzeichen,
                    E_03_Index = e03Index
                });
            }

            // Sortierung: Schaltanlage, Stromkreisnummer
            return electricalSystems
                .OrderBy(e => e.Schaltanlage)
                .ThenBy(e => e.Stromkreisnummer)
                .ToList();
        }

        /// <summary>
        /// Extrahiert nur numerische Werte aus einem String (z.B. "16 A" → "16")
        /// </summary>
        private static string ExtractNumericValue(string input)
        {
            return new string((input ?? string.Empty).Where(char.IsDigit).ToArray());
        }

        /// <summary>
        /// Exportiert elektrische Systeme als einzelnes Sheet in das gegebene Workbook.
        /// Spalten: A-I sind read-only, J-L (teltaVik Shared Parameter) sind editable.
        /// </summary>
        private static void ExportElectricalSystemsSheet(IWorkbook workbook, int sheetIndex, List<ElectricalSystemData> electricalSystems,
            System.Drawing.Color readOnlyColor, System.Drawing.Color editableColor)
        {
            // Expects the workbook to already have a sheet at this index. The caller reserves it
            // through totalSheets.
            IWorksheet worksheet = workbook.Worksheets[sheetIndex];
            // The import recognises this sheet by this exact name and reads J to L, so name and
            // column order must stay in step with CreateElectricalSystemsPreview and
            // ImportElectricalSystems.
            worksheet.Name = "Elektrische Systeme";

            // Header (12 Spalten)
            worksheet.Range["A1"].Text = "Element ID";
            worksheet.Range["B1"].Text = "Systemtyp";
            worksheet.Range["C1"].Text = "Verteiler / Zentrale";
            worksheet.Range["D1"].Text = "Stromkreisnummer";
            worksheet.Range["E1"].Text = "Lastname";
            worksheet.Range["F1"].Text = "Stromstärke";
            worksheet.Range["G1"].Text = "Kommentare";
            worksheet.Range["H1"].Text = "Notizen";
            worksheet.Range["I1"].Text = "Rahmen";
            worksheet.Range["J1"].Text = "E_01_System";
            worksheet.Range["K1"].Text = "E_02_Kennzeichen";
            worksheet.Range["L1"].Text = "E_03_Index";

            // Row 1 holds the headers. Rows follow the list order from CollectElectricalSystems.
            int row = 2;
            foreach (var circuit in electricalSystems)
            {
                // Spalten A-I: elektrische Parameter (read-only)
                worksheet.Range["A" + row].Text = circuit.ElementId;
                worksheet.Range["B" + row].Text = circuit.Systemtyp;
                worksheet.Range["C" + row].Text = circuit.Schaltanlage;
                worksheet.Range["D" + row].Text = circuit.Stromkreisnummer;
                worksheet.Range["E" + row].Text = circuit.Lastname;
                worksheet.Range["F" + row].Text = circuit.Stromstaerke;
                worksheet.Range["G" + row].Text = circuit.Kommentare;
                worksheet.Range["H" + row].Text = circuit.Notizen;
                worksheet.Range["I" + row].Text = circuit.Rahmen;
                // Spalten J-L: teltaVik Shared-Parameter (editable)
                worksheet.Range["J" + row].Text = circuit.E_01_System;
                worksheet.Range["K" + row].Text = circuit.E_02_Kennzeichen;
                worksheet.Range["L" + row].Text = circuit.E_03_Index;
                row++;
            }

            // The method is only called with a non-empty list, so lastRow is at least 2 here.
            int lastRow = row - 1;
            string lastCol = "L"; // Letzte Spalte der Tabelle

            // A–I read-only, J–L editable
            if (lastRow >= 2)
            {
                worksheet.Range["A2:I" + lastRow].CellStyle.Color = readOnlyColor;
                worksheet.Range["J2:L" + lastRow].CellStyle.Color = editableColor;
            }

            // Border und Tabellen-Style
            var tableRange = worksheet.Range["A1:" + lastCol + lastRow];
            tableRange.CellStyle.Borders[ExcelBordersIndex.EdgeLeft].LineStyle = ExcelLineStyle.Thin;
            tableRange.CellStyle.Borders[ExcelBordersIndex.EdgeLeft].Color = ExcelKnownColors.Grey_25_percent;
            tableRange.CellStyle.Borders[ExcelBordersIndex.EdgeRight].LineStyle = ExcelLineStyle.Thin;
            tableRange.CellStyle.Borders[ExcelBordersIndex.EdgeRight].Color = ExcelKnownColors.Grey_25_percent;
            tableRange.CellStyle.Borders[ExcelBordersIndex.InsideVertical].LineStyle = ExcelLineStyle.Thin;
            tableRange.CellStyle.Borders[ExcelBordersIndex.InsideVertical].Color = ExcelKnownColors.Grey_25_percent;

            // A fixed table name is used. No category sheet can produce it, because no category
            // maps to "Elektrische Systeme".
            worksheet.ListObjects.Create("Elektrische_Systeme", worksheet.Range["A1:" + lastCol + lastRow]).BuiltInTableStyle
                = TableBuiltInStyles.TableStyleMedium5;

            // Spaltenbreite anpassen
            worksheet.UsedRange.AutofitColumns();
        }

        #endregion

        #region Excel-Import

        /// <summary>
        /// Ermittelt die Änderungen im Sheet "Elektrische Systeme" für den Import-Preview
        /// </summary>
        private static void CreateElectricalSystemsPreview(Document doc, IWorksheet sheet, int lastRow, ImportPreview preview)
        {
            // Pro Zeile ab Zeile 2
            for (int row = 2; row <= lastRow; row++)
            {
                // Spaltenzuordnung für Elektrische Systeme
                // A: Element ID
                // J: E_01_System
                // K: E_02_Kennzeichen
                // L: E_03_Index

                string elementId = sheet.Range["A" + row].Text?.Trim() ?? "";
                // Cell text is trimmed before comparing, so values differing only by surrounding
                // spaces in the sheet show up as changes only if the model value itself has them.
                string e01System = sheet.Range["J" + row].Text?.Trim() ?? "";
                string e02Kennzeichen = sheet.Range["K" + row].Text?.Trim() ?? "";
                string e03Index = sheet.Range["L" + row].Text?.Trim() ?? "";

                // Rows with an empty column A are skipped silently and count neither as found nor
                // as not found.
                if (string.IsNullOrEmpty(elementId))
                    continue;

                // Element suchen
                if (!long.TryParse(elementId, out long id))
                {
                    // Non-numeric ids are listed with a marker so the preview can tell them apart
                    // from ids that no longer exist.
                    preview.NotFoundElements.Add(elementId + " (ungültige ID)");
                    preview.ElementsNotFound++;
                    continue;
                }

                ElementId revitId = new ElementId(id);
                Element element = doc.GetElement(revitId);

                // An id that parses but is absent from the document counts as not found, for
                // example after the element was deleted since the export.
                if (element == null)
                {
                    preview.NotFoundElements.Add(elementId);
                    preview.ElementsNotFound++;
                    continue;
                }

                // Counts matched elements whether or not they change. Unlike the import, the
                // preview does not check HasTeltaVikParameters.
                preview.ElementsFound++;

                // Aktuelle Parameter auslesen
                string currentE01 = GetSharedParameterValue(element, GUID_E_01_System);
                string currentE02 = GetSharedParameterValue(element, GUID_E_02_Kennzeichen);
                string currentE03 = GetSharedParameterValue(element, GUID_E_03_Index);

                // Änderungen ermitteln
                bool e01Changed = currentE01 != e01System;
                bool e02Changed = currentE02 != e02Kennzeichen;
                bool e03Changed = currentE03 != e03Index;

                // A change entry is created only when at least one of the three values differs by
                // an ordinal string comparison.
                if (e01Changed || e02Changed || e03Changed)
                {
                    ImportChange change = new ImportChange { ElementId = elementId };
                    List<string> changeParts = new List<string>();

                    if (e01Changed)
                        changeParts.Add($"E_01_System: \"{currentE01}\" → \"{e01System}\"");
                    if (e02Changed)
                        changeParts.Add($"E_02_Kennzeichen: \"{currentE02}\" → \"{e02Kennzeichen}\"");
                    if (e03Changed)
                        changeParts.Add($"E_03_Index: \"{currentE03}\" → \"{e03Index}\"");

                    // Each changed parameter gets its own line, such as E_01_System: "" → "ABC",
                    // in one text per element.
                    change.KennzeichenChange = string.Join("\n", changeParts);
                    preview.Changes.Add(change);
                    preview.ChangesCount++;
                }
            }
        }

        /// <summary>
        /// Importiert die teltaVik Shared Parameter für Elektrische Systeme
        /// </summary>
        private static (int updated, int errors, int missingParams) ImportElectricalSystems(Document doc, IWorksheet sheet, int lastRow)
        {
            // These three totals are added into ImportFromExcel's totals by its caller loop.
            int updated = 0;
            int errors = 0;
            int missingParams = 0;

            // Pro Zeile ab Zeile 2
            for (int row = 2; row <= lastRow; row++)
            {
                // J-L: teltaVik Shared-Parameter (Spalte A = Element ID)
                string elementId = sheet.Range["A" + row].Text?.Trim() ?? "";
                string e01System = sheet.Range["J" + row].Text?.Trim() ?? "";
                string e02Kennzeichen = sheet.Range["K" + row].Text?.Trim() ?? "";
                string e03Index = sheet.Range["L" + row].Text?.Trim() ?? "";

                // Rows with an empty or non-numeric id are ignored silently here, while the
                // preview reports them.
                if (!string.IsNullOrEmpty(elementId) && long.TryParse(elementId, out long id))
                {
                    ElementId revitId = new ElementId(id);
                    Element element = doc.GetElement(revitId);

                    // Ids missing from the document are passed over without being counted.
                    if (element != null)
                    {
                        // Prüfe, ob alle teltaVik Parameter vorhanden sind
                        if (!HasTeltaVikParameters(element))
                        {
                            // Counted as missing when any of the three parameters is absent, and
                            // none of the three is written for that element.
                            missingParams++;
                            continue;
                        }

                        // A FormatException from one parameter aborts this element only. The loop
                        // goes on with the next row.
                        try
                        {
                            // teltaVik Shared-Parameter schreiben
                            bool changed = false;
                            if (SetSharedParameterValue(element, GUID_E_01_System, e01System)) changed = true;
                            if (SetSharedParameterValue(element, GUID_E_02_Kennzeichen, e02Kennzeichen)) changed = true;
                            if (SetSharedParameterValue(element, GUID_E_03_Index, e03Index)) changed = true;
                            // An element counts once however many of its three parameters changed.
                            // Unchanged values make SetSharedParameterValue return false, so they
                            // add nothing.
                            if (changed) updated++;
                        }
                        catch
                        {
                            errors++;
                        }
                    }
                }
            }

            // All changes are made inside the transaction opened by ImportFromExcel. This method
            // never commits.
            return (updated, errors, missingParams);
        }

        /// <summary>
        /// Erstellt das _teltaVik_Metadata Sheet mit Projekt-GUID für Validierung
        /// </summary>
        private static void CreateMetadataSheet(IWorkbook workbook, Document doc)
        {
            // Neues Sheet erstellen
            IWorksheet sheet = workbook.Worksheets.Create(MetadataSheetName);

            // Projekt-GUID abrufen
            string projectGuid = doc.ProjectInformation?.UniqueId ?? "";
            // The title is only shown in the mismatch message. Validation relies solely on the
            // UniqueId in B2.
            string projectName = doc.Title ?? "Unbekannt";

            // Headline
            sheet.Range["A1"].Text = "Eigenschaft";
            // ValidateProjectGuid reads B2 and B3 by fixed address, so these rows must keep their
            // positions.
            sheet.Range["B1"].Text = "Wert";

            // Projekt-GUID
            sheet.Range["A2"].Text = "Projekt-GUID";
            // An empty UniqueId is written as "", and ValidateProjectGuid later rejects such a
            // file as having no GUID.
            sheet.Range["B2"].Text = projectGuid;

            // Projektname
            sheet.Range["A3"].Text = "Projektname";
            sheet.Range["B3"].Text = projectName;

            // Export-Zeitstempel
            sheet.Range["A4"].Text = "Export-Zeitstempel";
            // The export timestamp is stored for reference only. Nothing in this class reads it
            // back.
            sheet.Range["B4"].Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // teltaVik Version
            sheet.Range["A5"].Text = "teltaVik Version";
            // A fixed label for the tool, written for information only and never checked on
            // import.
            sheet.Range["B5"].Text = "2025";

            // Spaltenbreite anpassen
            sheet.UsedRange.AutofitColumns();

            // Sheet ausblenden
            sheet.Visibility = WorksheetVisibility.Hidden;
        }

        /// <summary>
        /// Validiert, ob die Excel-Datei zum aktuellen Revit-Projekt gehört
        /// </summary>
        /// <returns>True wenn valide, False wenn nicht gefunden oder falsche GUID</returns>
        private static bool ValidateProjectGuid(IWorkbook workbook, Document doc, out string errorMessage)
        {
            // Left empty when validation passes. Each failure path fills it with a message meant
            // for a dialog.
            errorMessage = string.Empty;

            // Metadata-Sheet suchen
            IWorksheet? metadataSheet = null;
            // The metadata sheet is found by exact, case-sensitive name. The first match is used.
            foreach (IWorksheet sheet in workbook.Worksheets)
            {
                if (sheet.Name == MetadataSheetName)
                {
                    metadataSheet = sheet;
                    break;
                }
            }

            // Sheet nicht gefunden
            if (metadataSheet == null)
            {
                errorMessage = "Die Excel-Datei enthält keine teltaVik-Metadaten.\n\n" +
                              "Diese Datei wurde möglicherweise nicht mit dem teltaVik Tabellen Editor exportiert " +
                              "oder die Metadaten wurden entfernt.\n\n" +
                              "Bitte verwenden Sie eine Datei, die mit dem teltaVik Tabellen Editor aus diesem Projekt exportiert wurde.";
                return false;
            }

            // Projekt-GUID aus Excel lesen
            string excelGuid = metadataSheet.Range["B2"].Text?.Trim() ?? "";
            // The project name is read only to show in the mismatch message.
            string excelProjectName = metadataSheet.Range["B3"].Text?.Trim() ?? "";

            // A sheet that is present but has an empty B2 counts as damaged and is rejected before
            // any comparison.
            if (string.IsNullOrEmpty(excelGuid))
            {
                errorMessage = "Die Excel-Datei enthält keine Projekt-GUID.\n\n" +
                              "Die Metadaten sind möglicherweise beschädigt.\n\n" +
                              "Bitte exportieren Sie die Daten erneut aus dem Projekt.";
                return false;
            }

            // Aktuelle Projekt-GUID abrufen
            string currentGuid = doc.ProjectInformation?.UniqueId ?? "";
            // The document's current title is used only in the message text.
            string currentProjectName = doc.Title ?? "Unbekannt";

            // GUID vergleichen
            if (!string.Equals(excelGuid, currentGuid, StringComparison.OrdinalIgnoreCase))
            {
                // The comparison ignores case. The file's and the document's name and id are
                // listed side by side for the user.
                errorMessage = $"Die Excel-Datei gehört zu einem anderen Revit-Projekt!\n\n" +
                              $"Datei exportiert aus:\n" +
                              $"  Projekt: {excelProjectName}\n" +
                              $"  GUID: {excelGuid}\n\n" +
                              $"Aktuelles Projekt:\n" +
                              $"  Projekt: {currentProjectName}\n" +
                              $"  GUID: {currentGuid}\n\n" +
                              $"Der Import wurde abgebrochen, um versehentliche Datenüberschreibungen zu verhindern.\n\n" +
                              $"Bitte öffnen Sie das richtige Projekt oder exportieren Sie die Daten aus dem aktuellen Projekt neu.";
                return false;
            }

            // Passing validation means only that the stored id matches. The sheet contents are not
            // checked here.
            return true;
        }

        /// <summary>
        /// Erstellt eine Kopie der Excel-Datei in %TEMP% für Read-Only-Zugriff
        /// (keine Schreibsperre auf der Originaldatei)
        /// </summary>
        private static string CreateTempCopy(string filePath)
        {
            // Eindeutigen Namen im TEMP-Ordner generieren
            string tempPath = Path.Combine(
                Path.GetTempPath(),
                $"teltaVik_Import_{Guid.NewGuid()}.xlsx"
            );

            // Datei kopieren (keine Sperre danach)
            File.Copy(filePath, tempPath, overwrite: true);

            // The caller owns the copy and must delete it. Both callers do this in a finally block
            // through DeleteTempFile.
            return tempPath;
        }

        /// <summary>
        /// Bereinigt die temporäre Kopie nach Import/Preview
        /// </summary>
        private static void DeleteTempFile(string tempPath)
        {
            // Any failure to delete is swallowed, so cleanup never hides the real result of a
            // preview or import.
            try
            {
                // Null is accepted, which covers a CreateTempCopy call that threw before the path
                // was assigned.
                if (!string.IsNullOrEmpty(tempPath) && File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
            catch
            {
                // Ignorieren - Datei wird beim nächsten Temp-Cleanup gelöscht
            }
        }

        /// <summary>
        /// Erstellt einen temporären Import-Preview ohne tatsächliche Änderungen
        /// </summary>
        public static ImportPreview CreateImportPreview(Document doc, string filePath)
        {
            // The preview object is always returned. Errors show up either as ValidationError or
            // as a "FEHLER" change entry, never as an exception.
            ImportPreview preview = new ImportPreview { FilePath = filePath };
            // Stays null if copying fails, and DeleteTempFile then does nothing.
            string? tempPath = null;

            // Nothing in the model is changed here. Only GetSharedParameterValue reads the current
            // values.
            try
            {
                // 1. Temporäre Kopie erstellen (Read-Only-Zugriff ohne Schreibsperre)
                tempPath = CreateTempCopy(filePath);

                using (ExcelEngine excelEngine = new ExcelEngine())
                {
                    IApplication application = excelEngine.Excel;
                    // The stream opens the temporary copy for reading, never the chosen file
                    // itself.
                    using (FileStream inputStream = new FileStream(tempPath, FileMode.Open, FileAccess.Read))
                    {
                        IWorkbook workbook = application.Workbooks.Open(inputStream);

                        // 2. Projekt-GUID validieren (vor jeglicher Verarbeitung)
                        if (!ValidateProjectGuid(workbook, doc, out string validationError))
                        {
                            // On a mismatch, the preview returns with its counts at zero and the
                            // reason in ValidationError. The finally block still removes the copy.
                            preview.ValidationError = validationError;
                            return preview;
                        }

                        // Alle Worksheets durchlaufen (Metadata-Sheet überspringen)
                        foreach (IWorksheet worksheet in workbook.Worksheets)
                        {
                            // The metadata sheet is hidden but still enumerated, so it must be
                            // skipped by name.
                            if (worksheet.Name == MetadataSheetName)
                                continue;

                            // UsedRange.LastRow gives the last used row. A sheet with three data
                            // rows reports 4.
                            int lastRow = worksheet.UsedRange.LastRow;
                            // Adds every data row, including rows with empty or invalid ids, so
                            // this total can exceed found plus not found.
                            preview.TotalElementsInFile += (lastRow - 1);

                            // Elektrische Systeme Sheet hat andere Spaltenstruktur
                            if (worksheet.Name == "Elektrische Systeme")
                            {
                                // Circuit sheets keep their parameters in J to L, so they are
                                // handled by their own routine before the column detection below.
                                CreateElectricalSystemsPreview(doc, worksheet, lastRow, preview);
                                continue;
                            }

                            // Spaltenzuordnung (abhängig vom Sheet-Typ)
                            bool hasRoomColumns = worksheet.Range["B1"].Text?.Contains("Raum") ?? false;
                            // Layout is recognised from the B1 header: "MEP Raumnummer" contains
                            // "Raum" and selects F to H, while "Familie" on detail sheets selects
                            // D to F.
                            string colE01 = hasRoomColumns ? "F" : "D";
                            string colE02 = hasRoomColumns ? "G" : "E";
                            string colE03 = hasRoomColumns ? "H" : "F";

                            // Pro Zeile ab Zeile 2
                            for (int row = 2; row <= lastRow; row++)
                            {
                                // Column letters are joined to the row number, so colE01 "F" with
                                // row 7 reads F7.
                                string elementId = worksheet.Range["A" + row].Text?.Trim() ?? "";
                                string e01System = worksheet.Range[colE01 + row].Text?.Trim() ?? "";
                                string e02Kennzeichen = worksheet.Range[colE02 + row].Text?.Trim() ?? "";
                                string e03Index = worksheet.Range[colE03 + row].Text?.Trim() ?? "";

                                // Blank id cells, for example in rows a user added and left empty,
                                // are skipped without counting.
                                if (string.IsNullOrEmpty(elementId))
                                    continue;

                                // Element suchen
                                if (!long.TryParse(elementId, out long id))
                                {
                                    // Ids that cannot be parsed are listed with a marker. Valid
                                    // but missing ids below are listed bare.
                                    preview.NotFoundElements.Add(elementId + " (ungültige ID)");
                                    preview.ElementsNotFound++;
                                    continue;
                                }

                                ElementId revitId = new ElementId(id);
                                Element element = doc.GetElement(revitId);

                                // Existing ids that belong to other elements cannot be detected
                                // here. ValidateProjectGuid has already limited this to files from
                                // the same project.
                                if (element == null)
                                {
                                    preview.NotFoundElements.Add(elementId);
                                    preview.ElementsNotFound++;
                                    continue;
                                }

                                // Counted before comparison, so found elements include those with
                                // no change.
                                preview.ElementsFound++;

                                // Aktuelle Parameter auslesen
                                string currentE01 = GetSharedParameterValue(element, GUID_E_01_System);
                                string currentE02 = GetSharedParameterValue(element, GUID_E_02_Kennzeichen);
                                string currentE03 = GetSharedParameterValue(element, GUID_E_03_Index);

                                // Änderungen ermitteln
                                bool e01Changed = currentE01 != e01System;
                                bool e02Changed = currentE02 != e02Kennzeichen;
                                bool e03Changed = currentE03 != e03Index;

                                // Exact ordinal comparison of trimmed sheet text against model
                                // text. Double values compare as formatted strings, so "16 A" and
                                // "16.0 A" count as different.
                                if (e01Changed || e02Changed || e03Changed)
                                {
                                    ImportChange change = new ImportChange { ElementId = elementId };
                                    List<string> changeParts = new List<string>();

                                    if (e01Changed)
                                        changeParts.Add($"E_01_System: \"{currentE01}\" → \"{e01System}\"");
                                    if (e02Changed)
                                        changeParts.Add($"E_02_Kennzeichen: \"{currentE02}\" → \"{e02Kennzeichen}\"");
                                    if (e03Changed)
                                        changeParts.Add($"E_03_Index: \"{currentE03}\" → \"{e03Index}\"");

                                    // One change entry per element, with one line per differing
                                    // parameter.
                                    change.KennzeichenChange = string.Join("\n", changeParts);
                                    preview.Changes.Add(change);
                                    preview.ChangesCount++;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure appears as a pseudo-change whose id is "FEHLER". ChangesCount is not
                // increased for it.
                preview.Changes.Add(new ImportChange
                {
                    ElementId = "FEHLER",
                    KennzeichenChange = ex.Message
                });
            }
            finally
            {
                // Runs on every exit, including the early return after a failed validation.
                DeleteTempFile(tempPath);
            }

            // Partial results gathered before an exception are kept alongside the error entry.
            return preview;
        }

        /// <summary>
        /// Importiert Werte aus Excel und setzt sie in den teltaVik Shared-Parametern
        /// </summary>
        public static Result ImportFromExcel(Document doc, string filePath, out string message)
        {
            // Filled only on validation failure or exception. A successful import reports through
            // the dialog alone.
            message = string.Empty;
            int updated = 0;
            int errors = 0;
            int missingParams = 0;
            // Null until the copy exists, so the finally block can always call DeleteTempFile.
            string? tempPath = null;

            try
            {
                // 1. Temporäre Kopie erstellen (Read-Only-Zugriff ohne Schreibsperre)
                tempPath = CreateTempCopy(filePath);

                // The workbook is read from the temporary copy, so the file the user chose is not
                // held open during the transaction.
                using (ExcelEngine excelEngine = new ExcelEngine())
                {
                    IApplication application = excelEngine.Excel;
                    using (FileStream inputStream = new FileStream(tempPath, FileMode.Open, FileAccess.Read))
                    {
                        // Open reads from the stream, which stays open until after the transaction
                        // ends.
                        IWorkbook workbook = application.Workbooks.Open(inputStream);

                        // 2. Projekt-GUID validieren (vor jeglicher Datenverarbeitung)
                        if (!ValidateProjectGuid(workbook, doc, out string validationError))
                        {
                            // The method returns before the transaction starts, so a file from
                            // another project leaves the model untouched.
                            message = validationError;
                            TaskDialog.Show("Import nicht möglich", validationError);
                            return Result.Failed;
                        }

                        // 3. Import nur ausführen wenn Validierung erfolgreich
                        using (Transaction trans = new Transaction(doc, "Tabellen Editor Import"))
                        {
                            // All sheets are written in this one transaction. An exception
                            // escaping before Commit leaves it uncommitted, and disposing it rolls
                            // every change back.
                            trans.Start();

                            // Alle Worksheets durchlaufen
                            foreach (IWorksheet worksheet in workbook.Worksheets)
                            {
                                // Besides the metadata sheet, every sheet is imported, including
                                // sheets a user renamed or added, using the B1 header test below.
                                if (worksheet.Name == MetadataSheetName)
                                    continue; // Metadata-Sheet überspringen
                                // The same row bound as the preview, so preview and import walk
                                // the same rows.
                                int lastRow = worksheet.UsedRange.LastRow;

                                // Elektrische Systeme Sheet separat behandeln
                                if (worksheet.Name == "Elektrische Systeme")
                                {
                                    // Circuit sheets are dispatched by name because their
                                    // parameter columns are J to L rather than the F to H or D to
                                    // F picked below.
                                    var systemsResult = ImportElectricalSystems(doc, worksheet, lastRow);
                                    updated += systemsResult.updated;
                                    errors += systemsResult.errors;
                                    missingParams += systemsResult.missingParams;
                                    continue;
                                }

                                // Spaltenzuordnung (abhängig vom Sheet-Typ)
                                bool hasRoomColumns = worksheet.Range["B1"].Text?.Contains("Raum") ?? false;
                                // The same detection as in CreateImportPreview. The two must stay
                                // identical so that the preview shows exactly what the import
                                // writes.
                                string colE01 = hasRoomColumns ? "F" : "D";
                                string colE02 = hasRoomColumns ? "G" : "E";
                                string colE03 = hasRoomColumns ? "H" : "F";

                                // Pro Zeile ab Zeile 2
                                for (int row = 2; row <= lastRow; row++)
                                {
                                    string elementId = worksheet.Range["A" + row].Text?.Trim() ?? "";
                                    string e01System = worksheet.Range[colE01 + row].Text?.Trim() ?? "";
                                    string e02Kennzeichen = worksheet.Range[colE02 + row].Text?.Trim() ?? "";
                                    string e03Index = worksheet.Range[colE03 + row].Text?.Trim() ?? "";

                                    // Empty, non-numeric or unknown ids are skipped without being
                                    // counted in any total.
                                    if (!string.IsNullOrEmpty(elementId) && long.TryParse(elementId, out long id))
                                    {
                                        ElementId revitId = new ElementId(id);
                                        Element element = doc.GetElement(revitId);

                                        // Elements deleted since the export simply drop out here.
                                        if (element != null)
                                        {
                                            // Prüfe, ob alle teltaVik Parameter vorhanden sind
                                            if (!HasTeltaVikParameters(element))
                                            {
                                                // Elements lacking any of the three parameters are
                                                // counted once and left untouched, and they trigger
                                                // the hint in the summary.
                                                missingParams++;
                                                continue;
                                            }

                                            // A FormatException from an unparsable integer or
                                            // double only adds to the error count. Writes made
                                            // before it on the same element remain in the
                                            // transaction.
                                            try
                                            {
                                                // teltaVik Shared-Parameter schreiben
                                                bool changed = false;
                                                if (SetSharedParameterValue(element, GUID_E_01_System, e01System)) changed = true;
                                                if (SetSharedParameterValue(element, GUID_E_02_Kennzeichen, e02Kennzeichen)) changed = true;
                                                if (SetSharedParameterValue(element, GUID_E_03_Index, e03Index)) changed = true;
                                                // With E_01 unchanged and only E_03 changed, the
                                                // element still counts once.
                                                if (changed) updated++;
                                            }
                                            catch
                                            {
                                                errors++;
                                            }
                                        }
                                    }
                                }
                            }

                            // Reached only when no exception escaped. Counted errors inside rows
                            // do not prevent the commit.
                            trans.Commit();
                        }
                    }
                }

                // The summary always shows the updated count. Error and missing-parameter lines
                // appear only when their counts are above zero.
                StringBuilder msg = new StringBuilder();
                msg.AppendLine($"• {updated} Elemente aktualisiert");
                if (errors > 0)
                    msg.AppendLine($"• {errors} Fehler");
                // The hint lists the three parameter names, which must match the GUID fields that
                // HasTeltaVikParameters checks.
                if (missingParams > 0)
                {
                    msg.AppendLine();
                    msg.AppendLine($"• {missingParams} Elemente ohne teltaVik Parameter");
                    msg.AppendLine();
                    msg.AppendLine("Die teltaVik Parameter fehlen im Projekt:");
                    msg.AppendLine("  - E_01_System");
                    msg.AppendLine("  - E_02_Kennzeichen");
                    msg.AppendLine("  - E_03_Index");
                    msg.AppendLine();
                    msg.AppendLine("Bitte fügen Sie die teltaVik Shared Parameter");
                    msg.AppendLine("zum Projekt hinzu.");
                }

                // Succeeded is returned even when rows failed. The error count is visible only in
                // this dialog.
                TaskDialog.Show("Import abgeschlossen", msg.ToString());
                return Result.Succeeded;
            }
            catch (IOException ex)
            {
                // Covers a locked or missing source file while copying or opening, and reports it
                // before the general handler.
                message = $"Fehler beim Lesen der Excel-Datei.\n\nDetails: {ex.Message}";
                TaskDialog.Show("Import-Fehler", message);
                return Result.Failed;
            }
            catch (Exception ex)
            {
                // Any other failure, including a failed commit, ends here. The uncommitted
                // transaction has already been rolled back by its using block.
                message = $"Fehler beim Import.\n\nDetails: {ex.Message}";
                TaskDialog.Show("Import-Fehler", message);
                return Result.Failed;
            }
            finally
            {
                // Temporäre Kopie bereinigen
                DeleteTempFile(tempPath);
            }
        }

        #endregion
    }
}
