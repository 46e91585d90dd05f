/*
 * Tests ElementService against the shared TestProject document. One test checks the category list.
 * The other loads the Elektroinstallation rows, changes a parameter through Revit after loading,
 * edits one field in a row and saves. It then checks that only the edited value was written back.
 * Load and save run inside RevitApiContext.Run, and the same context is passed in as the progress
 * sink, so any progress report made outside that synchronous call makes the test fail.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using teltaVik.Common;
using teltaVik.SheetEditor.Services;
using Xunit;

namespace teltaVik.Tests
{
    public class ElementServiceTests
    {
        private readonly TestProject _project = new TestProject();

        [Fact]
        public void ListsTheCategoriesPresent()
        {
            var categories = new ElementService(_project.Doc).GetAvailableCategories();

            Assert.Equal(new[] { "BMA", "Detailelemente", "Elektroinstallation" }, categories.OrderBy(c => c));
        }

        [Fact]
        public async Task LoadsRowsWithSpaceAndSavesOnlyChangedValues()
        {
            var service = new ElementService(_project.Doc);
            var context = new RevitApiContext();

            // Run marks the thread only until the lambda returns its Task. A progress report made
            // after the method's first real await therefore counts as outside, even when it comes
            // on the same thread, because _thread is already null.
            var rows = await context.Run(() => service.LoadElementsAsync("Elektroinstallation", context));

            // Beleuchtungsgeräte und elektrische Geräte zusammen, sortiert nach Raum (ohne Raum zuerst)
            Assert.Equal(new[] { _project.Switch.Id.Value, _project.Socket.Id.Value }, rows.Select(r => r.ElementId));
            Assert.Equal(("1.01", "Büro", "Steckdose", "Doppel"), (rows[1].MEPRaumNummer, rows[1].MEPRaumName, rows[1].Familie, rows[1].Typ));

            // Nach dem Laden in Revit geändert: darf nicht mit dem alten Zeilenwert überschrieben werden
            using (var transaction = new Autodesk.Revit.DB.Transaction(_project.Doc, "Fremdänderung"))
            {
                transaction.Start();
                _project.Socket.get_Parameter(ParameterGuids.E_01_System).Set("AV");
                transaction.Commit();
            }
            rows[1].E_02_Kennzeichen = "-X9";

            var (success, failed) = await context.Run(() => service.SaveChangesAsync(rows, context));

            // Only rows[1] was edited, while rows[0] (the switch) keeps its loaded values.
            Assert.Equal((1, 0), (success, failed));
            Assert.Equal("-X9", TestProject.Value(_project.Socket, ParameterGuids.E_02_Kennzeichen));
            Assert.Equal("AV", TestProject.Value(_project.Socket, ParameterGuids.E_01_System));
            Assert.Equal(0, context.ReportsOutside);
        }

        /// <summary>
        /// Revit-API-Kontext wie in einem ExternalEvent: nur im Thread des Aufrufs und bis er zurückkehrt.
        /// Zählt Fortschrittsmeldungen, die außerhalb davon kommen (z.B. aus einem Hintergrund-Thread).
        /// </summary>
        private sealed class RevitApiContext : IProgress<int>
        {
            private int? _thread;

            public int ReportsOutside { get; private set; }

            public T Run<T>(Func<T> call)
            {
                // Set before the call and cleared in finally, so the mark holds even if the call
                // throws. A nested Run would clear it early for the outer call.
                _thread = Environment.CurrentManagedThreadId;
                try { return call(); }
                finally { _thread = null; }
            }

            public void Report(int value)
            {
                // While no Run is active, _thread is null and never equals a thread id, so every
                // report counts as outside.
                if (_thread != Environment.CurrentManagedThreadId)
                    ReportsOutside++;
            }
        }
    }
}
