/*
 * Backs a Revit cable-manager UI that fills three WPF list boxes: wire types, electrical equipment
 * panels, and predefined systems read from a panel parameter. It also creates electrical circuits
 * from devices the user picks in the model. The UI must assign the list boxes, the callback and
 * selectedPanel before calling the Load methods, because every method here reads or writes that
 * shared static state. NewSystemStar makes one circuit per picked device and assigns consecutive
 * system entries, while NewSystemLine makes a single circuit for all picked devices. Both connect
 * to selectedPanel, apply the chosen wire type and the all-devices path mode, and roll back
 * everything if any picked device lacks an electrical connector.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB.Electrical;
using System.Linq;
using Autodesk.Revit.Exceptions;
using System.Security.Cryptography;
using File = System.IO.File;
using System.Data;
using System.Security.AccessControl;
using teltaVik.Common;


/// Diese Klasse enthält alle relevanten Methoden.
namespace teltaVik.CableManager
{
    /// <summary>
    /// All state is static, so a single set of list boxes, one selected panel and one search text
    /// are shared by every caller; a second view assigning these properties replaces the first
    /// one's references.
    /// </summary>
    public static class CableManagerModel
    {      
        #region Kabelmanager

        // Kabelmanager
        public static ListBox PanelsListBox { get; set; } = null;

        /// <summary>
        /// Holds WireType objects added through Items; NewSystemStar and NewSystemLine read its
        /// SelectedItem, or else its first item, as the wire type for new circuits.
        /// </summary>
        public static ListBox WireTypesListBox { get; set; } = null;

        /// <summary>
        /// Holds SystemData entries; its SelectedIndex decides which entry names the next created
        /// circuit, and the create methods advance that index after use.
        /// </summary>
        public static ListBox SystemsListBox { get; set; } = null;

        /// <summary>
        /// Invoked after each list reload or refilter so the UI can re-evaluate which buttons are
        /// enabled.
        /// </summary>
        public static System.Action UpdateButtonStatesCallback { get; set; } = null;

        /// <summary>
        /// Panel that new circuits are connected to and whose parameter and connectors drive
        /// LoadSystems and the pick filter; when null, LoadSystems shows the hint entry and the
        /// pick filter falls back to allowedCategories.
        /// </summary>
        public static FamilyInstance selectedPanel { get; set; } = null;

        // Vollständige Liste aller WireTypes für Suche
        private static List<WireType> _allWireTypes = new List<WireType>();

        // Aktueller Suchtext für Kabel
        private static string _currentCableSearchText = "";

        /// <summary>
        /// Fallback set for the pick filter, used when no panel or no connector system types are
        /// found and for unknown system types; the same list instance is returned, not a copy.
        /// </summary>
        private static List<BuiltInCategory> allowedCategories = new List<BuiltInCategory>
        {
            BuiltInCategory.OST_DataDevices,                // Datengeräte
            BuiltInCategory.OST_FireAlarmDevices,           // Brandmeldegeräte
            BuiltInCategory.OST_ElectricalFixtures,         // Elektrische Geräte
            BuiltInCategory.OST_LightingDevices,            // Beleuchtungsgeräte
            BuiltInCategory.OST_ElectricalEquipment,        // Elektrische Ausrüstung
            BuiltInCategory.OST_LightingFixtures,           // Leuchten
            BuiltInCategory.OST_SecurityDevices,            // Sicherheitsgeräte
            BuiltInCategory.OST_MechanicalControlDevices    // Steuerungsgeräte
        };



        /// <summary>
        /// Reloads the full wire type list from the document, then reapplies the stored search text
        /// so an active filter survives the reload.
        /// </summary>
        public static void LoadWireTypes(UIDocument uiDoc, Document doc)
        {
            try
            {
                // Lade alle WireTypes
                _allWireTypes = new FilteredElementCollector(doc)
                    .OfClass(typeof(WireType))
                    .Cast<WireType>()
                    .ToList();
                
                // Filtere mit aktuellem Suchtext
                FilterWireTypes(_currentCableSearchText);
                
                UpdateButtonStatesCallback?.Invoke();
            }
            catch (Exception ex)
            {
                // Errors surface only as a dialog; because _allWireTypes is assigned after ToList
                // completes, a failed query leaves the previous list in place.
                TaskDialog.Show("Fehler", "Es ist ein Fehler beim Laden der Kabeltypen aufgetreten: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Filtert die Kabeltypen basierend auf dem Suchtext.
        /// </summary>
        /// <param name="searchText">Der Suchtext</param>
        public static void FilterWireTypes(string searchText)
        {
            // Returns before the search text is stored, so text typed while no list box is set is
            // not remembered for the next LoadWireTypes.
            if (WireTypesListBox == null)
                return;
                
            // Null becomes empty, which means no filter and all wire types are listed.
            _currentCableSearchText = searchText?.Trim() ?? "";
            
            // Liste leeren
            WireTypesListBox.Items.Clear();
            
            // Filtering always starts from the complete cached list, never from what the list box
            // currently shows.
            var filteredWireTypes = _allWireTypes.AsEnumerable();
            
            if (!string.IsNullOrEmpty(_currentCableSearchText))
            {
                // Teile den Suchtext in Wörter auf
                string[] searchTerms = _currentCableSearchText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                
                // Suche nach Wörtern, die im WireTypeName enthalten sind (Wildcard-Suche, Groß-/Kleinschreibung ignorieren)
                filteredWireTypes = filteredWireTypes.Where(wt => wt.Name != null && 
                    searchTerms.All(term => wt.Name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0));
            }
            
            // Füge gefilterte WireTypes hinzu
            foreach (var wireType in filteredWireTypes)
            {
                WireTypesListBox.Items.Add(wireType);
            }
            
            // Wähle den ersten Eintrag, wenn noch nichts ausgewählt ist
            if (WireTypesListBox.Items.Count > 0 && WireTypesListBox.SelectedIndex == -1)
            {
                // Auto-selection ensures the create methods normally find a wire type; if the
                // filter matches nothing, the box stays empty and no wire type is available.
                WireTypesListBox.SelectedIndex = 0;
            }
            
            UpdateButtonStatesCallback?.Invoke();
        }

        /// <summary>
        /// Lists electrical equipment that has a non-blank panel name, sorted by that name with the
        /// default string comparer; equipment without a name is never offered as a panel.
        /// </summary>
        public static void LoadPanels(UIDocument uiDoc, Document doc)
        {
            // The panel name parameter is read up to three times per element: for the null check,
            // the blank check and the sort key.
            var allPanels = new FilteredElementCollector(doc)
                .OfClass(typeof(FamilyInstance))
                .OfCategory(BuiltInCategory.OST_ElectricalEquipment)
                .Cast<FamilyInstance>()
                .Where(p => p.get_Parameter(BuiltInParameter.RBS_ELEC_PANEL_NAME) != null && !string.IsNullOrWhiteSpace((p.get_Parameter(BuiltInParameter.RBS_ELEC_PANEL_NAME).AsString())))
                .OrderBy(p => p.get_Parameter(BuiltInParameter.RBS_ELEC_PANEL_NAME).AsString())
                .ToList();

            // This box is filled through ItemsSource, unlike the other two, so it must not also be
            // filled through Items.Add, which WPF rejects while ItemsSource is set.
            PanelsListBox.ItemsSource = allPanels;

            // Wähle den ersten Verteiler, wenn noch nichts ausgewählt ist
            if (allPanels.Count > 0 && PanelsListBox.SelectedIndex == -1)
            {
                PanelsListBox.SelectedIndex = 0;
            }

            UpdateButtonStatesCallback?.Invoke();
        }

        /// <summary>
        /// Rebuilds the systems list from the selected panel's text parameter, in which each line
        /// holds two tab-separated columns, for example "=EV01&lt;tab&gt;Office sockets" becomes
        /// SystemData("=EV01", "Office sockets").
        /// </summary>
        public static void LoadSystems(UIDocument uiDoc, Document doc)
        {
            // Gehe die Predefined Systems durch und mache sie in der ListBox.
            SystemsListBox.Items.Clear();

            // Yields null when no panel is selected or the panel lacks the shared parameter, and
            // both cases lead to the hint entry below.
            Parameter param = selectedPanel?.get_Parameter(ParameterGuids.E_60_KabelmanagerSysteme);

            bool hasValue = param != null && param.HasValue;

            if (hasValue)
            {
                string paramValue = param.AsString();
                if (!string.IsNullOrEmpty(paramValue))
                {
                    // Splitting on '\n' with TrimEntries also strips a trailing '\r', so Windows
                    // line endings parse; blank lines are dropped.
                    string[] rows = paramValue.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                    // Lines without exactly one tab are silently skipped; because trimming also
                    // removes edge tabs, a line like "=EV01<tab>" with an empty description
                    // becomes "=EV01" and is skipped too.
                    var elements = rows.Select(s => s.Split(new[] { '\t' })).Where(parts => parts.Length == 2).Select(parts => new SystemData(parts[0], parts[1])).ToList();

                    foreach (var element in elements)
                    {
                        SystemsListBox.Items.Add(element);
                    }
                    // If every line is malformed, the list stays empty without the hint entry,
                    // because the hint appears only for a missing or empty parameter.
                    if (SystemsListBox.Items.Count > 0 && SystemsListBox.SelectedIndex == -1)
                    {
                        SystemsListBox.SelectedIndex = 0;
                    }
                }
                else
                {
                    // The hint is itself a SystemData entry with an empty first column, so it
                    // occupies index 0 like a real entry.
                    SystemsListBox.Items.Add(new SystemData("", "Bitte legen Sie Systeme im Verteiler an (Parameter E_60_Kabelmanager_Systeme)"));
                }
            }
            else
            {
                SystemsListBox.Items.Add(new SystemData("", "Bitte legen Sie Systeme im Verteiler an (Parameter E_60_Kabelmanager_Systeme)"));
            }

            UpdateButtonStatesCallback?.Invoke();
        }

        // New System Methode
        public static void NewSystemStar(UIDocument uiDoc, Document doc)
        {
            // Star mode: each picked device becomes its own circuit on the selected panel, and
            // successive circuits take successive entries from the systems list.
            try
            {

                // Restricts picking to categories matching the panel's electrical connector system
                // types, for example only data devices for a data panel.
                var allowedElementsCat = GetAllowedCategoriesForSelectedSystem();

                // Benutzer wählt Elemente aus
                IList<Reference> selectedReferences = PromptUserToSelectElements(uiDoc, allowedElementsCat, "Elemente wählen");

                // PickObjects runs before the transaction starts; pressing Esc throws
                // OperationCanceledException, which the empty catch below turns into a silent
                // exit.
                using (Transaction transaction = new Transaction(doc, "Neues System Elektrotechnik"))
                {
                    transaction.Start();

                    // Vorab alle Geräte sammeln und deren Connector vorbereiten
                    List<string> devicesWithoutConnectors = new List<string>();
                    // Each device keeps its own system type, so a mixed pick such as data and fire
                    // alarm devices yields circuits of different types.
                    List<(FamilyInstance device, ElectricalSystemType systemType)> validDevices = new List<(FamilyInstance, ElectricalSystemType)>();

                    foreach (Reference reference in selectedReferences)
                    {
                        if (doc.GetElement(reference) is FamilyInstance familyInstance)
                        {
                            // Bestimme den richtigen Systemtyp anhand der Kategorie
                            ElectricalSystemType currentSystemType;
                            // Category ids compare as long values; all categories not listed, such
                            // as fixtures, lighting and equipment, fall to PowerCircuit.
                            switch (familyInstance.Category.Id.Value)
                            {
                                case (long)BuiltInCategory.OST_DataDevices:
                                    currentSystemType = ElectricalSystemType.Data;
                                    break;
                                case (long)BuiltInCategory.OST_FireAlarmDevices:
                                    currentSystemType = ElectricalSystemType.FireAlarm;
                                    break;
                                case (long)BuiltInCategory.OST_SecurityDevices:
                                    currentSystemType = ElectricalSystemType.Security;
                                    break;
                                case (long)BuiltInCategory.OST_MechanicalControlDevices:
                                    currentSystemType = ElectricalSystemType.Controls;
                                    break;
                                default:
                                    currentSystemType = ElectricalSystemType.PowerCircuit;
                                    break;
                            }

                            var connectors = GetAvailableElectricalConnectors(familyInstance);
                            // A device counts as connectable only if it has at least one connector
                            // in the electrical domain.
                            if (connectors.Count == 0)
                            {
                                // Element ohne Connector gefunden
                                string familyName = familyInstance.Symbol.FamilyName;
                                string typeName = familyInstance.Symbol.Name;
                                string deviceInfo = $"{familyName}:{typeName}";
                                
                                devicesWithoutConnectors.Add(deviceInfo);
                            }
                            else
                            {
                                // Gerät ist gültig
                                validDevices.Add((familyInstance, currentSystemType));
                            }
                        }
                    }

                    // Prüfe, ob Elemente ohne Connector gefunden wurden
                    if (devicesWithoutConnectors.Count > 0)
                    {
                        // Entries are sorted and listed once per instance, so several instances of
                        // one type appear repeatedly.
                        string deviceList = string.Join("\n", devicesWithoutConnectors.OrderBy(x => x));
                        TaskDialog.Show("Fehler", $"Die folgenden Geräte haben keine elektrischen Anschlüsse:\n\n{deviceList}");
                        // Validation completes before any circuit is created, so a single bad
                        // device leaves the model unchanged.
                        transaction.RollBack();
                        return;
                    }

                    // Captured once and advanced per device; with 5 entries, selected index 2 and
                    // 3 devices, the circuits get entries 2, 3 and 4.
                    int index = SystemsListBox.SelectedIndex;

                    // Alle Geräte sind gültig - erstelle jetzt die Systeme
                    foreach (var deviceInfo in validDevices)
                    {
                        var familyInstance = deviceInfo.device;
                        var currentSystemType = deviceInfo.systemType;

                        // One-element id list, so each circuit contains exactly this device.
                        ElectricalSystem electricalSystem = ElectricalSystem.Create(doc, new List<ElementId> { familyInstance.Id}, currentSystemType);

                        if (electricalSystem != null)
                        {
                            // Elektrischen Kreis an ausgewähltem Panel anschließen
                            electricalSystem.SelectPanel(selectedPanel);

                            // WireType aus WireTypesListBox auslesen
                            WireType selectedWireType = WireTypesListBox.SelectedItem as WireType;

                            // Falls back to the first listed wire type and also selects it in the
                            // UI so the choice is visible.
                            if (selectedWireType == null && WireTypesListBox.Items.Count > 0)
                            {
                                // Wenn kein WireType ausgewählt ist: nimm den ersten aus der Liste
                                selectedWireType = WireTypesListBox.Items[0] as WireType;
                                WireTypesListBox.SelectedIndex = 0;
                            }

                            // Every circuit in this run gets the same wire type, because the
                            // selection is reread but not changed inside the loop.
                            electricalSystem.WireType = selectedWireType;

                            // Setze Pfad auf "Alle Geräte" für den gesamten Kreis
                            SetCircuitPathModeToAllDevices(electricalSystem);

                            // Running out of entries aborts the run; in the example above, a
                            // fourth device would need index 5 and the rollback would also discard
                            // the first three circuits.
                            if (index >= 0 && index < SystemsListBox.Items.Count)
                            {
                                SystemData selectedData = SystemsListBox.Items[index] as SystemData;

                                if (selectedData != null)
                                {
                                    // Kennzeichen anlegen
                                    electricalSystem.get_Parameter(ParameterGuids.E_02_Kennzeichen)?.Set(selectedData.Identifier);

                                    // Beschreibung anlegen
                                    electricalSystem.get_Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_NAME)?.Set(selectedData.Description);
                                }

                                // Moves to the next entry for the next device, whether or not the
                                // entry was a SystemData.
                                index++;
                            }
                            else
                            {
                                // The rollback covers every circuit created earlier in this loop,
                                // not just the failing one.
                                TaskDialog.Show("Fehler", "Das System konnte nicht angelegt werden");
                                transaction.RollBack();
                                return;
                            }

                        }
                        else
                        {
                            TaskDialog.Show("Fehler", "Das System konnte nicht angelegt werden");
                            transaction.RollBack();
                            return;
                        }
                    }

                    // Leaves the UI pointing at the next unused entry so the next run continues
                    // there; after the last entry the selection is cleared with -1.
                    SystemsListBox.SelectedIndex = index < SystemsListBox.Items.Count ? index : -1;

                    // Commit happens only after every device got a circuit and an entry.
                    transaction.Commit();
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Any other exception lands here; the using block disposes the uncommitted
                // transaction, so its changes do not persist.
                TaskDialog.Show("Fehler",
                    $"Beim Erstellen des Systems ist ein Fehler aufgetreten.\n" +
                    $"Mögliche Ursachen:\n" +
                    $"- Unterschiedliche Kategorien in der Auswahl\n" +
                    $"- Elektrischer Anschluss wurde schon genutzt\n\n" +
                    $"Technische Details:\n{ex.GetType().Name}: {ex.Message}"
                );
            }
        }

        /// <summary>
        /// Line mode: all picked devices form one circuit on the selected panel, named by the
        /// currently selected systems entry.
        /// </summary>
        public static void NewSystemLine(UIDocument uiDoc, Document doc)
        {
            try
            {
                var allowedElementsCat = GetAllowedCategoriesForSelectedSystem();

                // Benutzer wählt Elemente aus
                IList<Reference> selectedReferences = PromptUserToSelectElements(uiDoc, allowedElementsCat, "Elemente wählen");

                // Covers an empty pick finished without cancelling; cancelling throws instead and
                // is caught silently below.
                if (selectedReferences.Count == 0)
                {
                    TaskDialog.Show("Fehler", "Keine zulässigen Elemente ausgewählt.");
                    return;
                }

                // Keeps only family instances with an MEP model, because these are the ones that
                // can carry electrical connectors.
                var selectedFamilyInstances = selectedReferences
                    .Select(reference => doc.GetElement(reference))
                    .OfType<FamilyInstance>()
                    .Where(instance => instance.MEPModel != null)
                    .ToList();

                // Reached when every picked element was dropped by the filter above.
                if (selectedFamilyInstances.Count == 0)
                {
                    TaskDialog.Show("Fehler", "Keine zulässigen Elemente ausgewählt.");
                    return;
                }

                using (Transaction transaction = new Transaction(doc, "Neues System Elektrotechnik"))
                {
                    transaction.Start();

                    ElectricalSystemType systemType;

                    // The first instance alone decides the circuit type; devices of other
                    // categories still go into the same Create call, which can then throw and
                    // reach the catch with its hint about mixed categories.
                    switch (selectedFamilyInstances.First().Category.Id.Value)
                    {
                        case (long)BuiltInCategory.OST_DataDevices:
                            systemType = ElectricalSystemType.Data;
                            break;
                        case (long)BuiltInCategory.OST_FireAlarmDevices:
                            systemType = ElectricalSystemType.FireAlarm;
                            break;
                        case (long)BuiltInCategory.OST_SecurityDevices:
                            systemType = ElectricalSystemType.Security;
                            break;
                        case (long)BuiltInCategory.OST_MechanicalControlDevices:
                            systemType = ElectricalSystemType.Controls;
                            break;
                        default:
                            systemType = ElectricalSystemType.PowerCircuit;
                            break;
                    }

                    // Vorab alle Geräte sammeln und deren Connector vorbereiten
                    List<string> devicesWithoutConnectors = new List<string>();
                    // Only ids are kept, because Create takes the whole set at once.
                    List<ElementId> validDeviceIds = new List<ElementId>();

                    foreach (var familyInstance in selectedFamilyInstances)
                    {
                        var connectors = GetAvailableElectricalConnectors(familyInstance);
                        if (connectors.Count == 0)
                        {
                            // Element ohne Connector gefunden
                            string familyName = familyInstance.Symbol.FamilyName;
                            string typeName = familyInstance.Symbol.Name;
                            string deviceInfo = $"{familyName}:{typeName}";
                            
                            devicesWithoutConnectors.Add(deviceInfo);
                        }
                        else
                        {
                            // Gerät ist gültig
                            validDeviceIds.Add(familyInstance.Id);
                        }
                    }

                    // Prüfe, ob Elemente ohne Connector gefunden wurden
                    if (devicesWithoutConnectors.Count > 0)
                    {
                        // Same sorted family:type listing as in star mode, one line per offending
                        // instance.
                        string deviceList = string.Join("\n", devicesWithoutConnectors.OrderBy(x => x));
                        TaskDialog.Show("Fehler", $"Die folgenden Geräte haben keine elektrischen Anschlüsse:\n\n{deviceList}");
                        transaction.RollBack();
                        return;
                    }

                    // Prüfe, ob überhaupt gültige Geräte vorhanden sind
                    if (validDeviceIds.Count == 0)
                    {
                        TaskDialog.Show("Fehler", "Keine gültigen Geräte für die System-Erstellung gefunden.");
                        transaction.RollBack();
                        return;
                    }

                    // Alle Geräte sind gültig - erstelle das System mit allen Geräten auf einmal
                    ElectricalSystem electricalSystem = ElectricalSystem.Create(doc, validDeviceIds, systemType);

                    if (electricalSystem != null)
                    {
                        // Elektrischen Kreis an ausgewähltem Panel anschließen
                        electricalSystem.SelectPanel(selectedPanel);

                        // WireType aus WireTypesListBox auslesen
                        WireType selectedWireType = WireTypesListBox.SelectedItem as WireType;

                        // Falls back to the first listed wire type and selects it in the UI.
                        if (selectedWireType == null && WireTypesListBox.Items.Count > 0)
                        {
                            // Wenn kein WireType ausgewählt ist: nimm den ersten aus der Liste
                            selectedWireType = WireTypesListBox.Items[0] as WireType;
                            WireTypesListBox.SelectedIndex = 0;
                        }

                        electricalSystem.WireType = selectedWireType;

                        // Setze Pfad auf "Alle Geräte" für den gesamten Kreis
                        SetCircuitPathModeToAllDevices(electricalSystem);

                        // Read after creation, unlike star mode, and advanced by exactly one
                        // because only one circuit is made.
                        int index = SystemsListBox.SelectedIndex;

                        if (index >= 0 && index < SystemsListBox.Items.Count)
                        {
                            // Entries that are not SystemData leave the circuit's name and
                            // identifier unset, but the index still advances.
                            SystemData selectedData = SystemsListBox.Items[index] as SystemData;

                            if (selectedData != null)
                            {
                                // Kennzeichen anlegen
                                electricalSystem.get_Parameter(ParameterGuids.E_02_Kennzeichen)?.Set(selectedData.Identifier);

                                // Beschreibung anlegen
                                electricalSystem.get_Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_NAME)?.Set(selectedData.Description);
                            }

                            index++;
                        }
                        else
                        {
                            // An invalid index aborts and rolls back the freshly created circuit.
                            TaskDialog.Show("Fehler", "Das System konnte nicht angelegt werden");
                            transaction.RollBack();
                            return;
                        }

                        // With 3 entries and index 1 selected, the selection moves to 2; starting
                        // from 2, it becomes -1.
                        SystemsListBox.SelectedIndex = index < SystemsListBox.Items.Count ? index : -1;
                    }

                    // When Create returns null, this point is still reached and an empty
                    // transaction is committed.
                    transaction.Commit();
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Same error path as star mode: the uncommitted transaction is discarded when the
                // using block disposes it.
                TaskDialog.Show("Fehler",
                    $"Beim Erstellen des Systems ist ein Fehler aufgetreten.\n" +
                    $"Mögliche Ursachen:\n\n" +
                    $"- Unterschiedliche Kategorien in der Auswahl\n" +
                    $"- Elektrischer Anschluss wurde schon genutzt\n\n" +
                    $"Technische Details:\n{ex.GetType().Name}: {ex.Message}"
                );
            }
        }

        /// <summary>
        /// Bestimmt die zulässigen Kategorien für die Elementauswahl basierend auf dem ausgewählten Verteiler
        /// Prüft zuerst die SystemTypes der existierenden Verteilungssysteme im Verteiler und leitet die entsprechenden Kategorien ab
        /// </summary>
        private static List<BuiltInCategory> GetAllowedCategoriesForSelectedSystem()
        {
            // Wenn ein Verteiler ausgewählt ist, prüfe seine existierenden Verteilungssysteme
            if (selectedPanel?.MEPModel != null)
            {
                // The panel's own electrical connectors define which system types it serves.
                var existingSystemTypes = GetSystemTypesFromDistributorConnections(selectedPanel);
                
                // Wenn existierende Connectors gefunden wurden, leite Kategorien von deren Systemtypen ab
                if (existingSystemTypes.Any())
                {
                    // Example: a panel with Data and PowerCircuit connectors yields the data
                    // devices category plus the four power categories.
                    var allowedFromSystems = new List<BuiltInCategory>();
                    
                    foreach (var systemType in existingSystemTypes)
                    {
                        // Sammle Kategorien für diesen SystemType
                        var categoriesForSystemType = GetCategoriesForSystemType(systemType);
                        // The Distinct call below removes repeats, which can arise through the
                        // default branch of GetCategoriesForSystemType.
                        allowedFromSystems.AddRange(categoriesForSystemType);
                    }
                    
                    // Entferne Duplikate und gib zurück
                    return allowedFromSystems.Distinct().ToList();
                }
            }

            // Fallback auf statische Liste wenn kein Verteiler ausgewählt oder keine Systeme gefunden
            return allowedCategories;
        }

        /// <summary>
        /// Extrahiert SystemTypes aus existierenden Verteilungssystem-Connectors des Panels
        /// </summary>
        private static HashSet<ElectricalSystemType> GetSystemTypesFromDistributorConnections(FamilyInstance panel)
        {
            // The HashSet removes duplicates when several connectors share a type, such as many
            // PowerCircuit connectors.
            var systemTypes = new HashSet<ElectricalSystemType>();

            try
            {
                // The outer catch returns whatever was collected before the failure, which can be
                // a partial set or an empty set that triggers the fallback.
                var connectorManager = panel.MEPModel.ConnectorManager;
                if (connectorManager != null)
                {
                    foreach (Connector connector in connectorManager.Connectors)
                    {
                        // Verwende Autodesk.Revit.DB.Domain explizit für die Domain-Konstante
                        if (connector.Domain == Autodesk.Revit.DB.Domain.DomainElectrical)
                        {
                            // Prüfe den SystemType des Connectors
                            try
                            {
                                // Connectors whose type cannot be read are skipped individually
                                // instead of aborting the whole scan.
                                var connectorSystemType = connector.ElectricalSystemType;
                                systemTypes.Add(connectorSystemType);
                            }
                            catch (Exception)
                            {
                                // SystemType nicht verfügbar für diesen Connector
                                continue;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Ignore - bei Fehler Fallback verwenden
            }


            // Only electrical-domain connectors contribute; an empty result makes the caller use
            // allowedCategories.
            return systemTypes;
        }

        /// <summary>
        /// Gibt die zulässigen Kategorien für einen bestimmten SystemType zurück
        /// </summary>
        private static List<BuiltInCategory> GetCategoriesForSystemType(ElectricalSystemType systemType)
        {
            // Mirrors the category-to-type switch in the create methods, so a device picked under
            // a given panel type maps back to that same circuit type.
            switch (systemType)
            {
                case ElectricalSystemType.Data:
                    return new List<BuiltInCategory>
                    {
                        BuiltInCategory.OST_DataDevices             // Datengeräte
                    };

                case ElectricalSystemType.FireAlarm:
                    return new List<BuiltInCategory>
                    {
                        BuiltInCategory.OST_FireAlarmDevices        // Brandmeldegeräte
                    };

                case ElectricalSystemType.Security:
                    return new List<BuiltInCategory>
                    {
                        BuiltInCategory.OST_SecurityDevices         // Sicherheitsgeräte
                    };

                case ElectricalSystemType.Controls:
                    return new List<BuiltInCategory>
                    {
                        BuiltInCategory.OST_MechanicalControlDevices // Steuerungsgeräte
                    };

                // All four power categories map to PowerCircuit, matching the default branch of
                // the create methods.
                case ElectricalSystemType.PowerCircuit:
                    return new List<BuiltInCategory>
                    {
                        BuiltInCategory.OST_ElectricalFixtures,     // Elektrische Geräte
                        BuiltInCategory.OST_LightingDevices,        // Beleuchtungsgeräte
                        BuiltInCategory.OST_LightingFixtures,       // Leuchten
                        BuiltInCategory.OST_ElectricalEquipment     // Elektrische Ausrüstung
                    };

                // Fallback: Standard-Elektrokategorien für unbekannte Systemtypen
                default:
                    // Any other system type allows the full fallback list.
                    return allowedCategories;
            }
        }

        /// <summary>
        /// Benutzerführung für Elementauswahl
        /// </summary>
        private static IList<Reference> PromptUserToSelectElements(UIDocument uiDoc, List<BuiltInCategory> allowedCategories, string promptMessage)
        {
            // The filter only controls which elements can be highlighted and picked; cancelling
            // throws OperationCanceledException to the caller.
            return uiDoc.Selection.PickObjects(
                ObjectType.Element,
                new ElectricalFilter(allowedCategories),
                promptMessage
            );
        }

        /// <summary>
        /// Ermittelt und filtert alle verfügbaren elektrischen Connectors für ein Gerät
        /// </summary>
        private static List<Connector> GetAvailableElectricalConnectors(FamilyInstance familyInstance)
        {
            // Returns only electrical-domain connectors; callers treat an empty list as a device
            // that cannot join a circuit.
            var connectors = new List<Connector>();

            try
            {
                // Elements without an MEP model or connector manager yield an empty list.
                if (familyInstance.MEPModel?.ConnectorManager != null)
                {
                    foreach (Connector connector in familyInstance.MEPModel.ConnectorManager.Connectors)
                    {
                        // Verwende Autodesk.Revit.DB.Domain explizit für die Domain-Konstante
                        if (connector.Domain == Autodesk.Revit.DB.Domain.DomainElectrical)
                        {
                            connectors.Add(connector);
                        }
                    }
                }
            }
            catch
            {
                // ignore
            }

            // An exception during the scan returns the connectors found so far, which may be none.
            return connectors;
        }

        /// <summary>
        /// Setzt CircuitPathMode auf "All Devices" für das gesamte System
        /// Dies weist Revit an, den Pfad basierend auf allen Geräten zu berechnen, nicht nur auf dem ersten Gerät
        /// </summary>
        private static void SetCircuitPathModeToAllDevices(ElectricalSystem system)
        {
            // A failure here shows a dialog but does not stop circuit creation; in star mode it
            // can appear once per device.
            try
            {
                // CircuitPathMode auf ElectricalCircuitPathMode.AllDevices setzen
                system.CircuitPathMode = ElectricalCircuitPathMode.AllDevices;
            }
            catch (Exception ex)
            {
                // Fehler beim Setzen des CircuitPathMode anzeigen
                TaskDialog.Show("CircuitPathMode Fehler", 
                    $"Konnte CircuitPathMode nicht setzen: {ex.Message}");
            }
        }
        #endregion

        #region ElectricalFilter

        /// <summary>
        /// Restricts interactive picking to elements whose category is in the given list.
        /// </summary>
        public class ElectricalFilter : ISelectionFilter
        {
            /// <summary>
            /// Stored as passed, so the caller's list instance decides what is allowed.
            /// </summary>
            private readonly List<BuiltInCategory> _allowedCategories;

            public ElectricalFilter(List<BuiltInCategory> allowedCategories)
            {
                // Liste der erlaubten Kategorien
                _allowedCategories = allowedCategories;
            }

            /// <summary>
            /// Elements without a category are rejected; others are allowed when their category id,
            /// cast to BuiltInCategory, is in the list.
            /// </summary>
            public bool AllowElement(Element elem)
            {
                // Erlaube nur Elemente der definierten Kategorien
                return elem.Category != null && _allowedCategories.Contains((BuiltInCategory)elem.Category.Id.Value);
            }

            /// <summary>
            /// Every reference is accepted, so the filtering happens at element level only.
            /// </summary>
            public bool AllowReference(Reference reference, XYZ position)
            {
                // Keine Einschränkungen bezüglich Referenzen
                return true;
            }
        }
        #endregion
    }
}
