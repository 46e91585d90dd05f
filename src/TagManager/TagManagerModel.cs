/*
 * Writes columns A, B and C of the selected row of the tag panel's DataGrid into the three
 * teltaVik shared parameters of elements the user picks. The panel must set _dataGrid first.
 * selectWindow chooses between rectangle and click picking. With inkrement, each picked element
 * takes the next row instead of all of them sharing one. The method runs from the external event
 * handler, so it can open its own transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using teltaVik.Common;

namespace teltaVik.TagManager
{
    public static class TagManagerModel
    {
        // Auswahl per Fenster statt per Klick
        public static bool selectWindow = false;

        // Pro Element eine Zeile weiter
        public static bool inkrement = false;

        // Tabelle des Kennzeichen-Panels (Spalten A, B, C)
        public static DataGrid _dataGrid = null;

        /// <summary>
        /// Setzt die Werte der gewählten Zeile (A -> E_01_System, B -> E_02_Kennzeichen, C -> E_03_Index)
        /// auf die gewählten Elemente.
        /// </summary>
        public static void SetParameter(UIDocument uiDoc, Document doc)
        {
            // SelectedIndex is -1 when no row is chosen.
            if (_dataGrid == null || _dataGrid.SelectedIndex < 0)
            {
                TaskDialog.Show("Fehler", "Bitte wählen Sie eine Zeile aus.");
                return;
            }

            // ESC while picking throws OperationCanceledException, which ends quietly before any
            // transaction starts. Other errors show a dialog, and the using block rolls back a
            // transaction that was not committed.
            try
            {
                // Benutzer wählt Elemente aus (ESC = Abbrechen)
                IList<Element> elements = selectWindow
                    ? uiDoc.Selection.PickElementsByRectangle("Elemente per Fenster wählen")
                    : uiDoc.Selection.PickObjects(ObjectType.Element, "Elemente wählen").Select(doc.GetElement).ToList();

                int index = _dataGrid.SelectedIndex;

                // One transaction for all elements, so a single undo reverts the whole batch.
                using (Transaction transaction = new Transaction(doc, "teltaVik: Kennzeichen setzen"))
                {
                    transaction.Start();

                    foreach (Element element in elements)
                    {
                        // Running past the last row stops the loop, and the remaining picked
                        // elements stay unchanged. Example with inkrement: 3 rows, row 1 selected,
                        // 4 elements picked; elements one and two get rows 1 and 2, then index 3
                        // ends the loop.
                        if (index >= _dataGrid.Items.Count || _dataGrid.Items[index] is not DataRowView row)
                            break;

                        // get_Parameter gives null on elements without the shared parameter, and
                        // ?. then skips that value.
                        element.get_Parameter(ParameterGuids.E_01_System)?.Set(row["A"].ToString());
                        element.get_Parameter(ParameterGuids.E_02_Kennzeichen)?.Set(row["B"].ToString());
                        element.get_Parameter(ParameterGuids.E_03_Index)?.Set(row["C"].ToString());

                        if (inkrement)
                            index++;
                    }

                    transaction.Commit();
                }

                // Auswahl hinter die zuletzt verwendete Zeile schieben
                if (inkrement)
                    _dataGrid.SelectedIndex = index < _dataGrid.Items.Count ? index : -1;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Fehler", "Die Parameter konnten nicht gesetzt werden: " + ex.Message);
            }
        }
    }
}
