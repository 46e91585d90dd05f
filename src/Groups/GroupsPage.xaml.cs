/*
 * WPF page that Revit hosts as a dockable pane, tabbed behind the project browser, for listing and
 * placing model or detail groups. The click and radio handlers never change the model themselves:
 * they store a RequestId in the handler's Request and raise the ExternalEvent, and
 * GroupsRequestHandler does the work later in Revit's API context. On load the page hands its
 * controls to static GroupsModel fields, which must be set before the first LoadGroups request
 * runs.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using teltaVik.Login;

namespace teltaVik.Groups
{
    public partial class GroupsPage : Page, IDockablePaneProvider
    {
        private readonly GroupsRequestHandler m_Handler;
        private readonly ExternalEvent m_ExEvent;

        public GroupsPage(ExternalEvent exEvent, GroupsRequestHandler handler)
        {
            this.InitializeComponent();
            m_Handler = handler;
            m_ExEvent = exEvent;

            // Standard: Modellgruppen
            rboModelGroups.IsChecked = true;
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            data.InitialState = new DockablePaneState
            {
                DockPosition = DockPosition.Tabbed,
                TabBehind = Autodesk.Revit.UI.DockablePanes.BuiltInDockablePanes.ProjectBrowser
            };
        }

        private void MakeRequest(RequestId request)
        {
            // The request has to be stored before Raise, because the handler takes it only when
            // Revit later runs the event.
            m_Handler.Request.Make(request);
            m_ExEvent.Raise();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            GroupsModel.ListBoxGroups = this.ListBoxGroups;
            GroupsModel.DistanceGroup = this.DistanceGroup;
            GroupsModel.UnitLabel = this.UnitLabel;
            GroupsModel.StatusStep = this.StatusStep;
            MakeRequest(RequestId.LoadGroups);
        }

        // Modell- oder Detailgruppen: Modus setzen und Liste neu laden
        private void GroupMode_Checked(object sender, RoutedEventArgs e)
        {
            GroupsModel.IsModelGroupMode = sender == rboModelGroups;
            // Before the page has loaded, only the mode is stored, and Page_Loaded sends the first
            // LoadGroups once the GroupsModel controls are set.
            if (IsLoaded)
            {
                MakeRequest(RequestId.LoadGroups);
            }
        }

        private void PlaceGroupsButton_Click(object sender, RoutedEventArgs e)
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
            MakeRequest(RequestId.PlaceGroups);
        }
    }
}
