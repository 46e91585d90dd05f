namespace teltaVik.SheetEditor.Models
{
    /// <summary>
    /// Zeile eines Elements im Tabellen Editor. Die Changed-Flags zeigen, ob ein teltaVik Parameter
    /// seit dem letzten AcceptChanges() geändert wurde.
    /// </summary>
    public class ElementRowData
    {
        private string _originalE01 = "";
        private string _originalE02 = "";
        private string _originalE03 = "";

        public long ElementId { get; set; }
        public string Kategorie { get; set; } = "";
        public string Familie { get; set; } = "";
        public string Typ { get; set; } = "";
        public string MEPRaumNummer { get; set; } = "";
        public string MEPRaumName { get; set; } = "";

        // teltaVik Shared-Parameter (editierbar)
        public string E_01_System { get; set; } = "";
        public string E_02_Kennzeichen { get; set; } = "";
        public string E_03_Index { get; set; } = "";

        public bool HasMissingParameters { get; set; }

        public bool E01Changed => E_01_System != _originalE01;
        public bool E02Changed => E_02_Kennzeichen != _originalE02;
        public bool E03Changed => E_03_Index != _originalE03;

        /// <summary>
        /// Übernimmt die aktuellen Werte als Ausgangswerte
        /// </summary>
        public void AcceptChanges()
        {
            _originalE01 = E_01_System;
            _originalE02 = E_02_Kennzeichen;
            _originalE03 = E_03_Index;
        }
    }
}
