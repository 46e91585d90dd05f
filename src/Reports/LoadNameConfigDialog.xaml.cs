/*
 * A WPF dialog lets the user pick which of three circuit values (circuit number, notes, load name)
 * make up a generated label, in what order, and with which two separators. It shows a preview
 * built from fixed sample values. The checkbox, separator and move-button handlers all rebuild the
 * preview, and the order of the Components collection is the joining order. OK packs the checked
 * keys, in list order, plus both separator texts into a LoadNameConfiguration. TryGetConfiguration
 * returns it after the modal dialog closes with true, and BuildLoadName later applies it to real
 * values.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using System.Windows;
using System.Windows.Controls;

namespace teltaVik.Reports;

public partial class LoadNameConfigDialog : Window
{
    /// <summary>
    /// Bound as the list box's ItemsSource, so removing or inserting items here reorders the list
    /// on screen. The item order is also the order used for the preview and for the result.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<LoadNameComponent> Components { get; private set; }
    /// <summary>
    /// Stays null unless OK succeeds; Cancel sets it back to null.
    /// </summary>
    public LoadNameConfiguration Result { get; private set; }

    public LoadNameConfigDialog()
    {
        InitializeComponent();
        
        // Liste der wählbaren Komponenten initialisieren
        Components = new System.Collections.ObjectModel.ObservableCollection<LoadNameComponent>
        {
            new LoadNameComponent("CircuitNumber", "Stromkreisnummer", true),
            new LoadNameComponent("Notes", "Notizen", false),
            new LoadNameComponent("LoadName", "Lastname", false)
        };
        
        listBoxComponents.ItemsSource = Components;
        
        // Initial Vorschau aktualisieren
        UpdatePreview();
        // Runs before anything is selected (index -1), so both move buttons start disabled.
        UpdateButtonStates();
    }

    private void CheckBox_Changed(object sender, RoutedEventArgs e)
    {
        UpdatePreview();
        // Only checkbox changes can alter how many components are checked, so the OK button state
        // is refreshed here.
        UpdateOkButtonState();
    }

    private void Separator_TextChanged(object sender, TextChangedEventArgs e)
    {
        UpdatePreview();
    }
    
    private void ListBoxComponents_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        UpdateButtonStates();
    }
    
    private void BtnMoveUp_Click(object sender, RoutedEventArgs e)
    {
        int selectedIndex = listBoxComponents.SelectedIndex;
        // Index 0 cannot move up and -1 means no selection, so both are skipped. Example: moving
        // index 2 removes it, inserts it at 1 and reselects 1, which fires SelectionChanged and
        // updates the buttons.
        if (selectedIndex > 0)
        {
            var item = Components[selectedIndex];
            Components.RemoveAt(selectedIndex);
            Components.Insert(selectedIndex - 1, item);
            listBoxComponents.SelectedIndex = selectedIndex - 1;
            UpdatePreview();
        }
    }
    
    private void BtnMoveDown_Click(object sender, RoutedEventArgs e)
    {
        int selectedIndex = listBoxComponents.SelectedIndex;
        // Skips no selection (-1) and the last item, so with three items only indices 0 and 1 can
        // move down.
        if (selectedIndex >= 0 && selectedIndex < Components.Count - 1)
        {
            var item = Components[selectedIndex];
            Components.RemoveAt(selectedIndex);
            Components.Insert(selectedIndex + 1, item);
            listBoxComponents.SelectedIndex = selectedIndex + 1;
            UpdatePreview();
        }
    }
    
    private void UpdateButtonStates()
    {
        int selectedIndex = listBoxComponents.SelectedIndex;
        btnMoveUp.IsEnabled = selectedIndex > 0;
        btnMoveDown.IsEnabled = selectedIndex >= 0 && selectedIndex < Components.Count - 1;
    }

    private void UpdateOkButtonState()
    {
        // OK is enabled while at least one component is checked.
        btnOK.IsEnabled = Components.Any(c => c.IsSelected);
    }

    private void UpdatePreview()
    {
        // Returns early while the preview box is not yet assigned, as when a handler fires during
        // InitializeComponent.
        if (txtPreview == null) return;
        
        var selectedComponents = Components.Where(c => c.IsSelected).ToList();
        
        if (selectedComponents.Count == 0)
        {
            txtPreview.Text = "(Keine Auswahl)";
            return;
        }

        // Beispielwerte für die Vorschau
        string exampleNumber = "1.1";
        string exampleNotes = "Notiz";
        string exampleLoadName = "Lastname";

        // Ausgewählte Komponenten-Werte sammeln
        var componentValues = new List<string>();
        foreach (var comp in selectedComponents)
        {
            // Unknown keys map to an empty string, which still takes a slot between separators.
            string value = comp.Key switch
            {
                "CircuitNumber" => exampleNumber,
                "Notes" => exampleNotes,
                "LoadName" => exampleLoadName,
                _ => ""
            };
            componentValues.Add(value);
        }

        // Verbinde mit Separatoren
        string sep1 = txtSeparator1?.Text ?? "-";
        string sep2 = txtSeparator2?.Text ?? "-";

        // Separator 1 always follows the first chosen value and separator 2 the second. Example:
        // load name then circuit number with "/" gives "Lastname/1.1". The samples are never
        // empty, so unlike BuildLoadName no value is dropped.
        string result = componentValues.Count switch
        {
            1 => componentValues[0],
            2 => componentValues[0] + sep1 + componentValues[1],
            3 => componentValues[0] + sep1 + componentValues[1] + sep2 + componentValues[2],
            _ => ""
        };

        txtPreview.Text = result;
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        Result = null;
        DialogResult = false;
        Close();
    }

    private void BtnOK_Click(object sender, RoutedEventArgs e)
    {
        // Selektierte Komponenten ermitteln
        var selectedComponents = Components.Where(c => c.IsSelected).ToList();
        
        // Repeats the OK-button rule as a guard, warning and keeping the dialog open.
        if (selectedComponents.Count == 0)
        {
            MessageBox.Show("Bitte wählen Sie mindestens eine Komponente aus.", "Hinweis", 
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Keys are stored in the current list order, and separators are taken verbatim, so an
        // empty box yields no separator at all.
        Result = new LoadNameConfiguration
        {
            SelectedComponents = selectedComponents.Select(c => c.Key).ToList(),
            Separator1 = txtSeparator1.Text,
            Separator2 = txtSeparator2.Text
        };
        
        DialogResult = true;
        Close();
    }

    public static bool TryGetConfiguration(out LoadNameConfiguration configuration)
    {
        var dialog = new LoadNameConfigDialog();
        // ShowDialog blocks until the window closes and returns a nullable bool; only the OK path
        // sets true with a non-null Result.
        if (dialog.ShowDialog() == true && dialog.Result != null)
        {
            configuration = dialog.Result;
            return true;
        }
        
        configuration = null;
        return false;
    }
}

/// <summary>
/// Konfiguration für die Generierung der Anlagenbeschriftung
/// </summary>
public class LoadNameConfiguration
{
    /// <summary>
    /// Die jeweils ausgewählte Komponentenschlüssel in der Reihenfolge der Verkettung
    /// </summary>
    public List<string> SelectedComponents { get; set; } = new();
    
    /// <summary>
    /// Der erste Separator (zwischen 1. und 2. Element)
    /// </summary>
    public string Separator1 { get; set; } = "-";
    
    /// <summary>
    /// Der zweite Separator (zwischen 2. und 3. Element)
    /// </summary>
    public string Separator2 { get; set; } = "-";

    /// <summary>
    /// Generiert die Anlagenbeschriftung basierend auf der Konfiguration
    /// und den gegebenen Werten
    /// </summary>
    public string BuildLoadName(string circuitNumber, string notes, string loadName)
    {
        // Collects values in configured order, dropping null or empty ones, so separators join
        // only the values that exist. More than three values, which can only come from extra or
        // repeated keys, returns just the first.
        var components = new List<string>();
        
        // Werte in der konfigurierten Reihenfolge hinzufügen
        foreach (var componentKey in SelectedComponents)
        {
            string value = componentKey switch
            {
                "CircuitNumber" => circuitNumber,
                "Notes" => notes,
                "LoadName" => loadName,
                _ => ""
            };
            
            // Example: keys circuit number, notes, load name, separators "-" and "_", and empty
            // notes give "1.1-Kitchen". Separator 1 joins the two remaining values and separator 2
            // goes unused.
            if (!string.IsNullOrEmpty(value))
            {
                components.Add(value);
            }
        }

        if (components.Count == 0)
        {
            // Also returned when SelectedComponents is empty.
            return "<ohne>";
        }

        // Verbinde die Komponenten mit den entsprechenden Separatoren
        return components.Count switch
        {
            1 => components[0],
            2 => components[0] + Separator1 + components[1],
            3 => components[0] + Separator1 + components[1] + Separator2 + components[2],
            _ => components[0]
        };
    }
}
