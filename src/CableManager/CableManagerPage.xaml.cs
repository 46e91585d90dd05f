/*
 * Hosts a WPF page as a Revit dockable pane whose list selections and buttons become requests for
 * a separate handler. UI events store the list boxes or the chosen panel in static members of
 * CableManagerModel, write a RequestId into the shared handler and raise the external event, so
 * Revit runs the work later in its API context. Button enablement is recomputed on the page from
 * the three list selections, and the model can also trigger that through the callback set in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using teltaVik.Login;

namespace teltaVik.CableManager
{
    public partial class CableManagerPage : Page, IDockablePaneProvider
    {
        /// <summary>
        /// Shared with the external event; it holds the pending request code that Execute reads
        /// when Revit calls the handler.
        /// </summary>
        private readonly CableManagerRequestHandler m_Handler;
        private readonly ExternalEvent m_ExEvent;

        public CableManagerPage(ExternalEvent exEvent, CableManagerRequestHandler handler)
        {
            this.InitializeComponent();
            // Binding against the page itself lets the XAML resolve paths to the page's own
            // members.
            this.DataContext = this;
            m_Handler = handler;
            m_ExEvent = exEvent;

            // Subscribe to model's button state update callback
            CableManagerModel.UpdateButtonStatesCallback = UpdateButtonStates;
        }

        /// <summary>
        /// Revit calls this when the pane is registered; the pane starts tabbed behind the Project
        /// Browser instead of floating.
        /// </summary>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            data.InitialState = new DockablePaneState
            {
                DockPosition = DockPosition.Tabbed,
                TabBehind = Autodesk.Revit.UI.DockablePanes.BuiltInDockablePanes.ProjectBrowser
            };
        }

        /// <summary>
        /// The code must be stored before Raise, because the handler takes whatever code is pending
        /// when Revit runs it; a second call before then replaces the first, since Request keeps a
        /// single code.
        /// </summary>
        private void MakeRequest(RequestId request)
        {
            m_Handler.Request.Make(request);
            m_ExEvent.Raise();
        }

        /// <summary>
        /// Enables the page and so every control on it; DozeOff below is its inverse.
        /// </summary>
        public void WakeUp()
        {
            this.IsEnabled = true;
        }

        public void DozeOff()
        {
            this.IsEnabled = false;
        }

        /// <summary>
        /// The three list boxes are handed to the model before LoadRevitData is queued, so the
        /// handler has targets to fill when it runs.
        /// </summary>
        private void LoadRevitData(object sender, RoutedEventArgs e)
        {
            CableManagerModel.PanelsListBox = this.PanelsListBox;
            CableManagerModel.SystemsListBox = this.SystemsListBox;
            CableManagerModel.WireTypesListBox = this.WireTypesListBox;
            MakeRequest(RequestId.LoadRevitData);
        }

        private void PanelsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a FamilyInstance queues LoadSystemsAndMacros; a cleared selection just
            // refreshes the buttons, which then disable because no panel is selected.
            if (PanelsListBox.SelectedItem is FamilyInstance selectedPanel)
            {
                CableManagerModel.selectedPanel = selectedPanel;
                CableManagerModel.SystemsListBox = this.SystemsListBox;
                MakeRequest(RequestId.LoadSystemsAndMacros);
            }
            UpdateButtonStates();
        }

        private void NewSystemStarButton_Click(object sender, RoutedEventArgs e)
        {
            // Login gate: without a login an access-denied dialog is shown and nothing is queued;
            // NewSystemLineButton_Click repeats the same check.
            if (!LoginManager.IsLoggedIn)
            {
                var dialog = new TaskDialog("teltaVik - Zugriff verweigert")
                {
                    TitleAutoPrefix = false,
                    MainContent = "Sie müssen sich anmelden, um teltaVik verwenden zu können.\n\nBitte melden Sie sich an und versuchen Sie es erneut."
                };
                dialog.Show();
                return;
            }
            MakeRequest(RequestId.NewSystemStar);
        }

        private void NewSystemLineButton_Click(object sender, RoutedEventArgs e)
        {
            if (!LoginManager.IsLoggedIn)
            {
                var dialog = new TaskDialog("teltaVik - Zugriff verweigert")
                {
                    TitleAutoPrefix = false,
                    MainContent = "Sie müssen sich anmelden, um teltaVik verwenden zu können.\n\nBitte melden Sie sich an und versuchen Sie es erneut."
                };
                dialog.Show();
                return;
            }
            MakeRequest(RequestId.NewSystemLine);
        }

        /// <summary>
        /// Repeats the list-box handoff from LoadRevitData, then adds selection listeners for the
        /// systems and wire-type lists, since panel selection already has its own handler.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            CableManagerModel.PanelsListBox = this.PanelsListBox;
            CableManagerModel.SystemsListBox = this.SystemsListBox;
            CableManagerModel.WireTypesListBox = this.WireTypesListBox;

            // Subscribe to selection changes to update button states
            SystemsListBox.SelectionChanged += SystemsListBox_SelectionChanged;
            WireTypesListBox.SelectionChanged += WireTypesListBox_SelectionChanged;

            MakeRequest(RequestId.LoadRevitData);
            // Runs right away with whatever is selected now; the queued load has not executed yet,
            // because Raise only queues it.
            UpdateButtonStates();
        }

        private void SystemsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateButtonStates();
        }

        private void WireTypesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateButtonStates();
        }

        private void txtCableSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Null becomes empty and trimming makes whitespace-only input count as empty, which
            // hides the clear button; for example "  cu " filters by "cu".
            string filter = txtCableSearch.Text?.Trim() ?? "";
            btnClearCableSearch.Visibility = string.IsNullOrEmpty(filter) ? Visibility.Collapsed : Visibility.Visible;
            CableManagerModel.FilterWireTypes(filter);
        }

        private void btnClearCableSearch_Click(object sender, RoutedEventArgs e)
        {
            // Setting the text fires TextChanged, which resets the filter and hides the button, so
            // no direct model call is needed here.
            txtCableSearch.Text = "";
            txtCableSearch.Focus();
        }

        /// <summary>
        /// Both create buttons need all three: a selected panel, a selected SystemData whose
        /// Identifier is neither null nor empty, and a selected wire type. Example: panel and wire
        /// type chosen but the system's Identifier is null gives false, so both buttons stay
        /// disabled.
        /// </summary>
        private void UpdateButtonStates()
        {
            var hasPanel = PanelsListBox.SelectedItem != null;
            var selectedSystem = SystemsListBox.SelectedItem as SystemData;
            var hasSystem = selectedSystem != null && !string.IsNullOrEmpty(selectedSystem.Identifier);
            var hasWireType = WireTypesListBox.SelectedItem != null;

            var canCreateSystem = hasPanel && hasSystem && hasWireType;

            NewSystemStarButton.IsEnabled = canCreateSystem;
            NewSystemLineButton.IsEnabled = canCreateSystem;
        }
    }
}
