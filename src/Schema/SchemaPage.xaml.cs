/*
 * A Revit dockable page lists electrical elements by a fixed set of categories and sends work to
 * Revit through an external event. Loading the grid or pressing update raises a load request
 * handled by SchemaModel.LoadElectricalSystems. Choosing a category filters and sorts
 * SchemaModel.ElectricalSystemsProjectsList into the grid. Radio buttons and schematic buttons
 * write direction settings into static SchemaModel fields, and the schematic buttons then raise a
 * schematic request. The page publishes itself and its grid through static SchemaModel properties,
 * and UpdateStatus may be called from any thread.
 */
namespace teltaVik.Schema
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Autodesk.Revit.UI;
    using static SchemaModel;

    public partial class SchemaPage : Page, IDockablePaneProvider
    {
        /// <summary>
        /// Holds the pending request that MakeRequest fills before raising m_ExEvent.
        /// </summary>
        private readonly SchemaRequestHandler m_Handler;
        private readonly ExternalEvent m_ExEvent;

        // Liste der Kategorien
        private readonly System.Collections.ObjectModel.ObservableCollection<string> Categories = 
            new System.Collections.ObjectModel.ObservableCollection<string>
        {
            "BMA", 
            "EDV", 
            "Sicherheit", 
            "GLT", 
            "Kommunikation", 
            "Elektroinstallation", 
            "Beleuchtung", 
            "Elektrische Ausstattung", 
            "Sonstige"
        };

        public SchemaPage(ExternalEvent exEvent, SchemaRequestHandler handler)
        {
            InitializeComponent();
            // The page binds to its own properties.
            this.DataContext = this;
            
            // Kategorien in ListBox setzen
            listBoxCategories.ItemsSource = Categories;
            
            m_Handler = handler;
            m_ExEvent = exEvent;
            
            // Statische Referenz für globale Verwendung setzen
            SchemaModel.CurrentSchemaPage = this;
        }

        void IDockablePaneProvider.SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            // On first display the pane opens as a tab behind Revit's project browser.
            data.InitialState = new DockablePaneState
            {
                DockPosition = DockPosition.Tabbed,
                TabBehind = Autodesk.Revit.UI.DockablePanes.BuiltInDockablePanes.ProjectBrowser
            };
        }

        // Event-Handler für ListBox-Auswahl
        private void ListBoxCategories_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // With no category chosen, the grid shows a single placeholder row whose
                // distributor column carries the prompt text.
                if (listBoxCategories.SelectedItem == null)
                {
                    gridElectricalSystems.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<ElectricalSystemsProject>
                    {
                        new ElectricalSystemsProject { E_10_Verteiler = "Kategorie wählen" }
                    };
                    return;
                }

                // Rows are ordered by distributor, then by numeric circuit key (so "1.10" follows
                // "1.2"), then by index, tag and family/type.
                string selectedCategory = listBoxCategories.SelectedItem.ToString();
                
                // Filtere nach ausgewählter Kategorie mit LINQ
                var filtered = SchemaModel.ElectricalSystemsProjectsList
                    .Where(item => item.Category == selectedCategory)
                    .OrderBy(item => item.E_10_Verteiler)
                    .ThenBy(item => ParseCircuitNumber(item.E_11_Stromkreis))
                    .ThenBy(item => item.E_03_Index)
                    .ThenBy(item => item.E_02_Kennzeichen)
                    .ThenBy(item => item.FamilyAndType)
                    .ToList();

                // An empty result also becomes a one-row placeholder, so the grid is never blank.
                if (!filtered.Any())
                {
                    gridElectricalSystems.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<ElectricalSystemsProject>
                    {
                        new ElectricalSystemsProject { E_10_Verteiler = "Keine Elemente vorhanden" }
                    };
                }
                else
                {
                    gridElectricalSystems.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<ElectricalSystemsProject>(filtered);
                }

                // DataGrid-Referenz setzen
                SchemaModel.DataGrid = gridElectricalSystems;
            }
            catch (Exception ex)
            {
                // Any failure while filtering or binding is reported in a Revit task dialog
                // instead of escaping the WPF event.
                TaskDialog.Show("Fehler", $"Fehler beim Laden der Elemente: {ex.Message}");
            }
        }
        
        // Hilfsmethode zum Parsen von Stromkreis-Nummern
        // Die ersten beiden Zahlengruppen zählen getrennt, z.B. "1.2" -> 1002, "1.10" -> 1010, "2.1" -> 2001
        internal static int ParseCircuitNumber(string? circuitNumber)
        {
            // Null or empty numbers return 0 and sort first.
            if (string.IsNullOrEmpty(circuitNumber))
            {
                return 0; // Leere Werte kommen zuerst
            }
            
            // Nicht-numerische Zeichen trennen die Zahlengruppen
            int[] numbers = System.Text.RegularExpressions.Regex.Matches(circuitNumber, @"\d+")
                .Select(m => int.TryParse(m.Value, out int n) ? n : 0).ToArray();
            
            // The key is the first digit group times 1000 plus the second; later groups are
            // ignored. Examples: "1.2" gives 1002, "1.2.3" also 1002, "UV3" gives 3000, and a
            // group too long for int counts as 0. A second group of 1000 or more reaches the next
            // range: "1.1000" and "2.0" both give 2000.
            if (numbers.Length > 0)
            {
                return numbers[0] * 1000 + (numbers.Length > 1 ? numbers[1] : 0);
            }
            
            // Reached when the string holds no digits, e.g. "abc".
            return 0; // Falls Parsing fehlschlägt, behandle als 0
        }

        private void MakeRequest(RequestId request)
        {
            // The id must be stored before Raise, because Revit later calls the handler's Execute
            // outside this call, and Execute takes whatever request is pending at that point.
            m_Handler.Request.Make(request);
            m_ExEvent.Raise();
        }

        public void WakeUp()
        {
            this.IsEnabled = true;
        }

        public void DozeOff()
        {
            // Disabling the page disables all of its controls with it.
            this.IsEnabled = false;
        }

        // Event-Handler für DataGrid-Laden - nur laden, keine Zeilen hinzufügen
        private void LoadAndUpdateElectricalSystems()
        {
            try
            {
                // Setze UI-Referenz sofort nach dem Laden
                SchemaModel.DataGrid = gridElectricalSystems;
                
                // Raise only queues the load, which Revit runs after this method returns, so the
                // placeholder and cleared selection below are in place first. Clearing a previous
                // selection also fires SelectionChanged, which shows the same placeholder.
                MakeRequest(RequestId.LoadElectricalSystems);
                
                // Zeige "Kategorie wählen" im DataGrid beim Laden des Dockables
                gridElectricalSystems.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<ElectricalSystemsProject>
                {
                    new ElectricalSystemsProject { E_10_Verteiler = "Kategorie wählen" }
                };
                
                // Reset Listbox-Selection
                listBoxCategories.SelectedItem = null;
            }
            catch (Exception ex)
            {
                // Errors are shown, not rethrown.
                TaskDialog.Show("Fehler", $"Meldung: {ex.Message}");
            }
        }

        private void GridElectricalSystems_Loaded(object sender, RoutedEventArgs e)
        {
            // Every time the grid is loaded, a fresh load request is made.
            LoadAndUpdateElectricalSystems();
        }

        // Event-Handler für Update-Button
        private void BtnUpdateSchemaPage_Click(object sender, RoutedEventArgs e)
        {
            // Prüfe Login-Status
            if (!teltaVik.Login.LoginManager.IsLoggedIn)
            {
                // Without a login the refresh is refused and nothing is requested.
                TaskDialog loginDialog = new TaskDialog("teltaVik - Zugriff verweigert");
                loginDialog.TitleAutoPrefix = false;
                loginDialog.MainContent = "Sie müssen sich anmelden, um teltaVik verwenden zu können.\n\n" +
                                          "Bitte melden Sie sich an und versuchen Sie es erneut.";
                loginDialog.Show();
                return;
            }
            
            LoadAndUpdateElectricalSystems();
        }

        // Event-Handler für RadioButton Checked
        private void RboCableNo_Checked(object sender, RoutedEventArgs e)
        {
            // Only records the direction in shared state; no request is raised here.
            SchemaModel.CableDirection = SchemaModel.CableDirectionType.NoDirection;
        }

        private void RboCableRight_Checked(object sender, RoutedEventArgs e)
        {
            SchemaModel.CableDirection = SchemaModel.CableDirectionType.Right;
        }

        private void RboCableUp_Checked(object sender, RoutedEventArgs e)
        {
            SchemaModel.CableDirection = SchemaModel.CableDirectionType.Up;
        }

        private void RboCableDown_Checked(object sender, RoutedEventArgs e)
        {
            SchemaModel.CableDirection = SchemaModel.CableDirectionType.Down;
        }

        private void RboCableLeft_Checked(object sender, RoutedEventArgs e)
        {
            SchemaModel.CableDirection = SchemaModel.CableDirectionType.Left;
        }

        // Event-Handler für Schematic Buttons
        private void BtnSchematicRight_Click(object sender, RoutedEventArgs e)
        {
            // The direction is set before the request, so it is already in place when the
            // schematic request executes.
            SchemaModel.SchemaSymbolDirection = "right";
            MakeRequest(RequestId.Schematic);
        }

        private void BtnSchematicLeft_Click(object sender, RoutedEventArgs e)
        {
            SchemaModel.SchemaSymbolDirection = "left";
            MakeRequest(RequestId.Schematic);
        }

        private void BtnSchematicUp_Click(object sender, RoutedEventArgs e)
        {
            SchemaModel.SchemaSymbolDirection = "up";
            MakeRequest(RequestId.Schematic);
        }

        private void BtnSchematicDown_Click(object sender, RoutedEventArgs e)
        {
            SchemaModel.SchemaSymbolDirection = "down";
            MakeRequest(RequestId.Schematic);
        }

        // Methode zum Aktualisieren des Status-Textes
        public void UpdateStatus(string message)
        {
            // When called off the UI thread, the method re-enters itself through
            // Dispatcher.Invoke, which blocks until the UI thread has run it. On that thread
            // CheckAccess is true and the text is set.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => UpdateStatus(message));
                return;
            }
            
            statusText.Text = message;
        }
    }
}
