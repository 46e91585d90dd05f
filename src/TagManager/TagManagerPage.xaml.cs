/*
 * Dockable Revit pane where the user loads the first three columns of an Excel sheet into a grid
 * and then triggers a parameter update that Revit runs later through an external event. The page
 * does not change the model itself. Instead it hands the grid, a window-selection flag and an
 * increment flag to static fields of TagManagerModel and queues a request on the shared
 * RequestHandler. TagManagerUtils registers the page under a fixed pane ID and shows it later by
 * that same ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using teltaVik.Login;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Syncfusion.XlsIO;
using Microsoft.Win32;

namespace teltaVik.TagManager
{
    public partial class TagManagerPage : System.Windows.Controls.Page, IDockablePaneProvider
    {
        /// <summary>
        /// The handler holds the pending request, and the event asks Revit to run it when API calls
        /// are allowed.
        /// </summary>
        private readonly RequestHandler m_Handler;
        private readonly ExternalEvent m_ExEvent;

        public TagManagerPage(ExternalEvent exEvent, RequestHandler handler)
        {
            InitializeComponent();
            m_Handler = handler;
            m_ExEvent = exEvent;
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            data.InitialState = new DockablePaneState();
            data.InitialState.DockPosition = DockPosition.Tabbed;
            // Docked as a tab behind the Project Browser.
            data.InitialState.TabBehind = DockablePanes.BuiltInDockablePanes.ProjectBrowser;
        }

        private void MakeRequest(RequestId request)
        {
            // The request must be stored before raising, because the handler reads it only when
            // Revit later executes the event.
            m_Handler.Request.Make(request);
            m_ExEvent.Raise();
        }

        public void WakeUp()
        {
            this.IsEnabled = true;
        }

        /// <summary>
        /// Disabling the page greys out all of its controls until WakeUp enables it again.
        /// </summary>
        public void DozeOff()
        {
            this.IsEnabled = false;
        }

        private void BtnLoadExcelToParameterManager_Click(object sender, RoutedEventArgs e)
        {
            if (!LoginManager.IsLoggedIn)
            {
                TaskDialog loginDialog = new TaskDialog("teltaVik - Zugriff verweigert");
                loginDialog.TitleAutoPrefix = false;
                loginDialog.MainContent = "Sie müssen sich anmelden, um teltaVik verwenden zu können.\n\nBitte melden Sie sich an und versuchen Sie es erneut.";
                loginDialog.Show();
                return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Excel Files|*.xls;*.xlsx;*.xlsm";
            openFileDialog.Title = "Excel Datei wählen";

            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                try
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(openFileDialog.FileName);
                    System.Data.DataTable dataTable = new System.Data.DataTable();

                    using (ExcelEngine excelEngine = new ExcelEngine())
                    {
                        IWorkbook workbook = excelEngine.Excel.Workbooks.Open(fileInfo.FullName);
                        IWorksheet sheet = workbook.Worksheets[0];

                        dataTable.Columns.Add("A");
                        dataTable.Columns.Add("B");
                        dataTable.Columns.Add("C");

                        // Only the first worksheet is read, starting at row 2 so row 1 is never
                        // copied, and the loop ends at the sheet's last used row.
                        for (int row = 2; row <= sheet.UsedRange.LastRow; row++)
                        {
                            // A row is kept if any of columns 1 to 3 has display text; a fully
                            // blank gap row between entries does not become an empty grid line.
                            if (sheet[row, 1, row, 3].Cells.Any(c => !string.IsNullOrEmpty(c.DisplayText)))
                            {
                                System.Data.DataRow dataRow = dataTable.Rows.Add();
                                for (int col = 1; col <= 3; col++)
                                {
                                    // DisplayText gives each cell as it is formatted on screen, so
                                    // numbers and dates arrive as their shown strings; sheet
                                    // columns 1 to 3 fill table columns A to C.
                                    dataRow[col - 1] = sheet[row, col].DisplayText;
                                }
                            }
                        }

                        dataGrid.ItemsSource = dataTable.DefaultView;
                        workbook.Close();
                    }
                }
                catch (System.IO.IOException)
                {
                    System.Windows.MessageBox.Show("Die Excel-Datei ist möglicherweise von einem anderen Programm geöffnet. Bitte schließen Sie die Datei und versuchen Sie es erneut.", "Fehler beim Öffnen der Datei", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (System.Exception ex)
                {
                    System.Windows.MessageBox.Show("Ein Fehler ist aufgetreten: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void BtnSetParameter_Click(object sender, RoutedEventArgs e)
        {
            if (!LoginManager.IsLoggedIn)
            {
                TaskDialog loginDialog = new TaskDialog("teltaVik - Zugriff verweigert");
                loginDialog.TitleAutoPrefix = false;
                loginDialog.MainContent = "Sie müssen sich anmelden, um teltaVik verwenden zu können.\n\nBitte melden Sie sich an und versuchen Sie es erneut.";
                loginDialog.Show();
                return;
            }

            // These static fields are set before the event is raised, because the request runs
            // later; false here and true in the window variant below are the only difference
            // between the two buttons.
            TagManagerModel.selectWindow = false;
            TagManagerModel._dataGrid = dataGrid;
            MakeRequest(RequestId.SetParameter);
        }

        private void BtnSetParameterWindow_Click(object sender, RoutedEventArgs e)
        {
            if (!LoginManager.IsLoggedIn)
            {
                TaskDialog loginDialog = new TaskDialog("teltaVik - Zugriff verweigert");
                loginDialog.TitleAutoPrefix = false;
                loginDialog.MainContent = "Sie müssen sich anmelden, um teltaVik verwenden zu können.\n\nBitte melden Sie sich an und versuchen Sie es erneut.";
                loginDialog.Show();
                return;
            }

            TagManagerModel.selectWindow = true;
            TagManagerModel._dataGrid = dataGrid;
            MakeRequest(RequestId.SetParameter);
        }

        private void CbInkrement_Checked(object sender, RoutedEventArgs e)
        {
            // The checkbox writes straight to a static TagManagerModel field, so the value holds
            // for every later request until it is toggled.
            TagManagerModel.inkrement = true;
        }

        private void CbInkrement_Unchecked(object sender, RoutedEventArgs e)
        {
            TagManagerModel.inkrement = false;
        }
    }

    public static class TagManagerUtils
    {
        public static void RegisterDockablePanel(UIControlledApplication app, ExternalEvent exEvent, RequestHandler handler)
        {
            TagManagerPage page = new TagManagerPage(exEvent, handler);
            // The same fixed pane ID must be used here and in ShowDockablePanel, or the pane
            // cannot be found again.
            DockablePaneId dpid = new DockablePaneId(new System.Guid("9999926B-8A48-4FEE-8CDA-642C84D260EF"));

            try
            {
                // Any exception from registration is swallowed, so a failed registration goes
                // unnoticed here.
                app.RegisterDockablePane(dpid, "teltaVik Kennzeichen", page);
            }
            catch (System.Exception)
            {
            }
        }

        public static void ShowDockablePanel(UIApplication app)
        {
            DockablePaneId dpid = new DockablePaneId(new System.Guid("9999926B-8A48-4FEE-8CDA-642C84D260EF"));
            DockablePane pane = app.GetDockablePane(dpid);

            // The pane is shown only when it is found and currently hidden; an already visible
            // pane is left as it is.
            if (pane != null && !pane.IsShown())
            {
                pane.Show();
            }
        }
    }
}
