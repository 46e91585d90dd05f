/*
 * Fills a shared observable list with the group types of one category and places the selected type
 * again and again at picked points, dissolving each placed instance into its members. The WPF
 * controls are static references that the panel assigns before use: LoadModelGroups binds the list
 * to ListBoxGroups, and PlaceGroups reads its selection and, in model mode, the offset text.
 * IsModelGroupMode picks the category in both methods, so it should match between loading and
 * placing, or the selected name is looked up in the other category and not found. Status text is
 * written through the TextBlock's dispatcher.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Xml.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using System.Runtime;
using System.Windows;

namespace teltaVik.Groups
{
    public static class GroupsModel
{
    /// <summary>
    /// Must be set before PlaceGroups runs, because its SelectedItem is read there.
    /// </summary>
    public static System.Windows.Controls.ListBox ListBoxGroups { get; set; }
    /// <summary>
    /// Its text is the offset in the document's current length display unit, converted to internal
    /// units only when placing.
    /// </summary>
    public static System.Windows.Controls.TextBox DistanceGroup { get; set; }
    public static System.Windows.Controls.TextBlock UnitLabel { get; set; }  // Control referenz
    public static System.Windows.Controls.TextBlock StatusStep {get; set;}
    /// <summary>
    /// Invoke marshals the write onto the TextBlock's UI thread; with no TextBlock assigned, the
    /// status message is dropped.
    /// </summary>
    private static void SetStatus(string stepMessage)
    {
        if (StatusStep != null)
        {
            StatusStep.Dispatcher.Invoke(() =>
            {
                StatusStep.Text = stepMessage;
            });
        }
    }
    //  Observable Collection für alle gefundenen Gruppen
    public static ObservableCollection<ModelGroup> ModelGroupsList { get; } = new ObservableCollection<ModelGroup>();

    //  Klasse für Modellgruppen
    public class ModelGroup
    {
        public string Name { get; set; }  //  Name der Modellgruppe
        /// <summary>
        /// True only for the single entry added when no group types are found; selecting it makes
        /// PlaceGroups look up its text as a type name, which normally fails with a dialog.
        /// </summary>
        public bool IsPlaceholder { get; set; }  //  Ist es ein Platzhaltertext?
    }

    //  Tracking welcher Modus aktiv ist
    public static bool IsModelGroupMode { get; set; } = true;


    //  Methode zum Laden der Modellgruppen
    public static void LoadModelGroups(Autodesk.Revit.DB.Document doc)
    {
        //  Liste leeren
        ModelGroupsList.Clear();

        //  Erst try-catch für Parameter und UnitLabel
        try
        {
            //  Versatz Label an aktuelle Einheiten anpassen
            UpdateUnitLabel(doc);

            var isModelMode = IsModelGroupMode;
            // The category id is compared as a number with the built-in category value, so both
            // the filter here and the lookup in PlaceGroups see the same category.
            var targetCategory = isModelMode ? BuiltInCategory.OST_IOSModelGroups : BuiltInCategory.OST_IOSDetailGroups;

            //  Alle Gruppentypen sammeln
            var allGroupTypes = new FilteredElementCollector(doc)
                .OfClass(typeof(Autodesk.Revit.DB.GroupType))
                .Cast<Autodesk.Revit.DB.GroupType>()
                .Where(gt => gt.Category != null && gt.Category.Id.Value == (int)targetCategory)
                .Where(gt => !IsArrayGroupType(doc, gt))  // Array-Gruppen ausschliessen
                .ToList();

            //  Gruppen für die ListBox vorbereiten
            var groupNames = new List<ModelGroup>();

            // Only the type name is kept, so placing later has to find the type again by name and
            // category.
            foreach (var groupType in allGroupTypes)
            {
                //  Gruppe zur Liste hinzufügen
                groupNames.Add(new ModelGroup { Name = groupType.Name });
            }

            //  Sortierung anwenden
            foreach (var group in groupNames.OrderBy(g => GetSortKey(g.Name)).ToList())
            {
                // Adding in sorted order leaves the bound ListBox showing that order without a
                // separate sorted view.
                ModelGroupsList.Add(group);
            }

            //  Falls keine Gruppen gefunden wurden => Platzhalter hinzufügen
            if (ModelGroupsList.Count == 0)
            {
                string groupTypeText = isModelMode ? "Modellgruppen" : "Detailgruppen";
                // A placeholder keeps the ListBox from looking empty and states which category was
                // searched.
                ModelGroupsList.Add(new ModelGroup { Name = "Keine " + groupTypeText + " im aktuellen Modell", IsPlaceholder = true });
            }

            //  ListBox aktualisieren
            if (ListBoxGroups != null)
            {
                // The same collection instance is always bound, so later reloads reach the ListBox
                // through its change notifications.
                ListBoxGroups.ItemsSource = ModelGroupsList;
            }
        }
        catch (Exception ex)
        {
            // The list was cleared first, so after an error it may be empty or only partly filled.
            TaskDialog.Show("Fehler", "Es konnten keine Gruppen geladen werden: " + ex.Message);
        }
    }   

    /// prüft ob ein Gruppentyp aus einem Array generiert ist    
    private static bool IsArrayGroupType(Autodesk.Revit.DB.Document doc, GroupType groupType)
    {
        var groupSet = groupType.Groups;
        // A type with no placed instances is never treated as array-generated and stays in the
        // list.
        if (groupSet == null || groupSet.Size == 0)
            return false;

        // The first instance that matches any of the three checks decides the result; the
        // remaining instances are not examined.
        foreach (Group group in groupSet)
        {
            if (group != null)
            {
                //  Methode 1: Parameter um Array ID zu bekommen probieren
                var arrayParameter = group.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM);
                // Any non-empty string value of this built-in parameter counts as an array marker.
                if (arrayParameter != null && !string.IsNullOrEmpty(arrayParameter.AsString()))
                {
                    return true;
                }

                //  Methode 2: schauen ob die  Abhängigen Elemente die Arrays haben
                var dependentElementIds = group.GetDependentElements(null);
                // The null filter returns every dependent element id of the group.
                foreach (var depElementId in dependentElementIds)
                {
                    var depElement = doc.GetElement(depElementId);
                    if (depElement != null)
                    {
                        // This is the runtime .NET class name of the element, so a name containing
                        // "Array" or "Linear" marks the group type as an array group.
                        string typeName = depElement.GetType().Name;
                        if (typeName.Contains("Array") || typeName.Contains("Linear"))
                        {
                            return true;
                        }
                    }
                }

                //  Methode 3: schauen ob in den Parametern "Array" steht
                if (group.LookupParameter("Array") != null)
                {
                    // Only the existence of a parameter named "Array" is checked, not its value.
                    return true;
                }
            }
        }

        return false;
    }

    //  Sortierungshelfer
    private static string GetSortKey(string name)
    {
        // Prefixing "0" or "1" sorts names that start with a digit first; for example "2 Stütze"
        // becomes "02 Stütze" and "Achse" becomes "1Achse". Inside each bucket the default string
        // order applies, so "10" comes before "9".
        if (string.IsNullOrEmpty(name))
            return string.Empty;
            
        // prüft ob erste Buchstabe Nr ist
        bool startsWithDigit = char.IsDigit(name[0]);
            
        // Zahl beginnt/kein Zahl
        return (startsWithDigit ? "0" : "1") + name;
    }

    //  PlaceGroups Methode um Detail- und Modellgruppen zu platzieren
    public static void PlaceGroups(UIDocument uidoc, Autodesk.Revit.DB.Document doc)
    {
        // Everything before the loop only validates input and returns with a dialog. The loop then
        // places one group per pass until ESC, and the finally block resets the status text
        // whichever way the method ends.
        try
        {
            //  Überprüfen ob eine Gruppe ausgewählt ist
            if (ListBoxGroups.SelectedItem == null)
            {
                TaskDialog.Show("Fehler", "Bitte wählen Sie eine Gruppe aus.");
                return;
            }

            // The as-cast yields null for items of any other type, which is then reported instead
            // of throwing.
            var selectedModelGroup = ListBoxGroups.SelectedItem as ModelGroup;
            if (selectedModelGroup == null)
            {
                TaskDialog.Show("Fehler", "Das ausgewählte Objekt ist keine zulässige Gruppe");
                return;
            }

            var isModelMode = IsModelGroupMode;
            var targetCategory = isModelMode ? BuiltInCategory.OST_IOSModelGroups : BuiltInCategory.OST_IOSDetailGroups;

            //  Passend zum Namen aus der ListBox und den entsprechenden Gruppentyp holen
            var selectedGroupType = new FilteredElementCollector(doc)
                .OfClass(typeof(Autodesk.Revit.DB.GroupType))
                .Cast<Autodesk.Revit.DB.GroupType>()
                .FirstOrDefault(gt => gt.Name == selectedModelGroup.Name && 
                                    gt.Category != null && 
                                    gt.Category.Id.Value == (int)targetCategory);

            if (selectedGroupType == null)
            {
                TaskDialog.Show("Fehler", "Der ausgewählte Gruppentyp konnte nicht gefunden werden.");
                return;
            }

            // In detail mode this stays 0 and is never used.
            double offsetValue = 0.0;

            if (isModelMode)
            {
                //  Versatzwert (Dezimalkomma wie Dezimalpunkt)
                if (!double.TryParse(DistanceGroup.Text.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                {
                    TaskDialog.Show("Fehler", "Ungültiger Wert für Versatz");
                    return;
                }

                //  Get current unit from document and convert
                Units docUnits = doc.GetUnits();
                ForgeTypeId unitTypeId = docUnits.GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
                // The value is read in the document's display length unit and converted to
                // internal feet; for example, 1.5 with metres set becomes about 4.921.
                offsetValue = UnitUtils.ConvertToInternalUnits(result, unitTypeId);

                //  Sicherstellen dass Arbeitsebene aktiv ist
                if (doc.ActiveView.SketchPlane == null)
                {
                    // Model placement needs a work plane on the active view, since the points are
                    // picked on it.
                    TaskDialog.Show("Fehler", "Keine aktive Arbeitsebene gefunden. Bitte stellen Sie sicher, dass eine Arbeitsebene ausgewählt ist.");
                    return;
                }
            }
            else
            {
                //  Prüfen ob in einem Schnitt, Ansicht oder Grundriss gesetzt wird
                var activeView = doc.ActiveView;
                // Detail groups are limited to plan, ceiling, section, detail, drafting and
                // elevation views; any other view type, or no active view, stops here.
                if (activeView == null || 
                    (activeView.ViewType != ViewType.FloorPlan && 
                     activeView.ViewType != ViewType.CeilingPlan && 
                     activeView.ViewType != ViewType.Section &&
                     activeView.ViewType != ViewType.Detail &&
                     activeView.ViewType != ViewType.DraftingView &&
                     activeView.ViewType != ViewType.Elevation))
                {
                    TaskDialog.Show("Fehler", "Detailgruppen können nur in Grundriss-, Schnitt-, Ansichts- oder Entwurfsansichten platziert werden.");
                    return;
                }
            }

            //  Gruppenplatzierungs-Loop
            while (true)
            {
                // This inner try only catches cancellation. Any other exception leaves the loop
                // and is reported by the outer catch.
                try
                {
                    if (isModelMode)
                    {
                        //  3 Punkte für die Modellgruppe abholen
                        SetStatus("Punkt 1 wählen (ESC = Abbrechen)");
                        var point1 = uidoc.Selection.PickPoint("Punkt 1 wählen");
                        
                        SetStatus("Punkt 2 wählen (ESC = Abbrechen)");
                        var point2 = uidoc.Selection.PickPoint("Punkt 2 wählen");
                        var direction = (point2 - point1).Normalize();
                        // The second pick only sets the direction, and the group goes at
                        // offsetValue along it from point 1. With point 1 at (0,0,0), point 2 at
                        // (10,0,0) and an offset of 4.921 ft, the group is placed at (4.921,0,0).
                        // An offset of 0 places it at point 1.
                        point2 = point1 + direction * offsetValue;

                        SetStatus("Punkt 3 wählen - Ausrichtung (ESC = Abbrechen)");
                        var point3 = uidoc.Selection.PickPoint("Punkt 3 wählen (Ausrichtung der Gruppe)");

                        //  Winkel berechnen
                        var angle = Math.Atan2(direction.Y, direction.X);
                        // The sign of the Z component of the cross product tells which side of the
                        // direction point 3 lies on when seen from above.
                        var cross = direction.CrossProduct(point3 - point1);
                        
                        if (cross.Z > 0)
                        {
                            // For example, with direction (1,0,0) the angle is 0. A point 3 at
                            // (0,5,0) gives cross Z = 5, so the angle becomes π; a point 3 at
                            // (0,-5,0) gives -5 and the angle stays 0.
                            angle += Math.PI; //  um 180° drehen falls entgegen Uhrzeigersinn
                        }

                        //  Gruppe platzieren, drehen und auflösen
                        using (var transaction = new Autodesk.Revit.DB.Transaction(doc, "Modellgruppe platzieren"))
                        {
                            // Each placement is its own transaction and so its own undo step, so
                            // cancelling later keeps the groups already placed.
                            transaction.Start();
                            
                            var newGroup = doc.Create.PlaceGroup(point2, selectedGroupType);
                            // The axis is vertical through the placement point, so the group turns
                            // in place about its insertion point.
                            var axis = Line.CreateBound(point2, point2 + XYZ.BasisZ);
                            ElementTransformUtils.RotateElement(doc, newGroup.Id, axis, angle);
                            // Regenerating applies the rotation to the model before the group is
                            // dissolved.
                            doc.Regenerate();
                            
                            // Ungrouping leaves only the member elements in the model, not a group
                            // instance.
                            newGroup.UngroupMembers();
                            transaction.Commit();
                        }
                    }
                    else
                    {
                        //  Detailgruppen: einen Punkt abholen
                        SetStatus("Platzierungspunkt wählen (ESC = Abbrechen)");
                        // Detail groups use a single point, with no offset and no rotation.
                        var placementPoint = uidoc.Selection.PickPoint("Platzierungspunkt wählen");

                        //  Gruppe platzieren und auflösen
                        using (var transaction = new Autodesk.Revit.DB.Transaction(doc, "Detailgruppe platzieren"))
                        {
                            transaction.Start();
                            
                            var newGroup = doc.Create.PlaceGroup(placementPoint, selectedGroupType);
                            doc.Regenerate();
                            
                            newGroup.UngroupMembers();
                            transaction.Commit();
                        }
                    }
                    //  Loop neu starten nach der Platzierung einer Gruppe
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    // Benutzer hat ESC gedrückt -> Command verlassen
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            // Besides unexpected failures, this also ends the placement loop when a pass throws
            // something other than cancellation.
            TaskDialog.Show("Fehler", "Ein unerwarteter Fehler ist aufgetreten: " + ex.Message);
        }
        finally
        {
            // Runs after ESC, early returns and errors alike, so the panel always goes back to its
            // idle prompt.
            SetStatus("Gruppe auswählen");
        }
    }
    //  Einheiten-Helfer
    /// Gibt die aktuelle Längeneinheit als Abkürzung zurück (m, cm, mm, ft, in)
        private static string GetUnitAbbreviation(Autodesk.Revit.DB.Document doc)
        {
            // The unit comes from the document's format options for length, the same source
            // PlaceGroups converts from.
            Units docUnits = doc.GetUnits();
            ForgeTypeId unitTypeId = docUnits.GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
            
            if (unitTypeId == UnitTypeId.Meters)
                return "m";
            if (unitTypeId == UnitTypeId.Centimeters)
                return "cm";
            if (unitTypeId == UnitTypeId.Millimeters)
                return "mm";
            if (unitTypeId == UnitTypeId.Feet)
                return "ft";
            // Feet with fractional inches is also shown as "ft".
            if (unitTypeId == UnitTypeId.FeetFractionalInches)
                return "ft";
            if (unitTypeId == UnitTypeId.Inches)
                return "in";
            
            // Any unit not listed above is shown as "m".
            return "m";
        }
        private static void UpdateUnitLabel(Autodesk.Revit.DB.Document doc)
        {
            if (UnitLabel != null)
            {
                string unitAbbr = GetUnitAbbreviation(doc);
                // The label names the unit the offset box is read in; LoadModelGroups refreshes it
                // on every load.
                UnitLabel.Text = $"Versatz ({unitAbbr}):";
            }
        }
}
}
