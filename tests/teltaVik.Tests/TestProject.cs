/*
 * Builds one document with a single space, four family instances in different categories and one
 * power circuit fed from the socket. The socket lies inside the space's bounds and the switch
 * outside, so only the socket exports with room values. Every element except the smoke detector
 * gets string parameters E_01, E_02 and E_03; the smoke detector gets only E_01. The socket needs
 * an electrical connector before the circuit can be created from it inside a transaction.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using teltaVik.Common;

namespace teltaVik.Tests
{
    /// <summary>
    /// Testprojekt im Revit-Stand-in: Raum 1.01 "Büro" mit einer Steckdose, ein Lichtschalter außerhalb,
    /// ein Rauchmelder ohne vollständige teltaVik Parameter, ein Detailelement und ein Stromkreis.
    /// </summary>
    internal class TestProject
    {
        public Document Doc { get; }
        public FamilyInstance Socket { get; }
        public FamilyInstance Switch { get; }
        public FamilyInstance SmokeDetector { get; }
        public FamilyInstance Detail { get; }
        public ElectricalSystem Circuit { get; }

        /// <summary>
        /// The default title is "Projekt A". Passing another title yields a second, separate
        /// project for the cross-project test.
        /// </summary>
        public TestProject(string title = "Projekt A")
        {
            Doc = new Document(title);
            // The space spans (0,0,0) to (10,10,10), so points with every coordinate in that range
            // fall inside room 1.01.
            Doc.Add(new Space("1.01", "Büro", new XYZ(0, 0, 0), new XYZ(10, 10, 10)));

            // The socket at (5,5,1) lies inside the space.
            Socket = Place(BuiltInCategory.OST_ElectricalFixtures, "Steckdose", "Doppel", new XYZ(5, 5, 1));
            AddTeltaVikParameters(Socket, "SV", "-X1", "1");
            // The switch at x = 20 lies outside the space, so its row has no room number.
            Switch = Place(BuiltInCategory.OST_LightingDevices, "Schalter", "Serie", new XYZ(20, 5, 1));
            AddTeltaVikParameters(Switch, "SV", "-S1", "2");
            // With E_01 only, the import counts this element as lacking teltaVik parameters and
            // writes nothing to it.
            SmokeDetector = Place(BuiltInCategory.OST_FireAlarmDevices, "Rauchmelder", "Optisch", new XYZ(30, 5, 3));
            SmokeDetector.AddParameter(new Parameter(ParameterGuids.E_01_System, "E_01_System", StorageType.String, "BMA"));
            Detail = Place(BuiltInCategory.OST_DetailComponents, "Beschriftung", "Standard", new XYZ(5, 5, 0));
            AddTeltaVikParameters(Detail, "SV", "-D1", "3");

            // The connector uses the electrical domain and the PowerCircuit type to match the
            // system type requested below.
            Socket.MEPModel = new MEPModel();
            Socket.MEPModel.ConnectorManager.Connectors.Add(new Connector(Domain.DomainElectrical, ElectricalSystemType.PowerCircuit));
            // Creating the circuit happens inside a started and committed transaction.
            using (var transaction = new Transaction(Doc, "Stromkreis"))
            {
                transaction.Start();
                Circuit = ElectricalSystem.Create(Doc, new List<ElementId> { Socket.Id }, ElectricalSystemType.PowerCircuit);
                transaction.Commit();
            }
            // Parameters are added only after Create returns the circuit element.
            AddTeltaVikParameters(Circuit, "SV", "-F1", "4");
        }

        public static string Value(Element element, System.Guid guid) => element.get_Parameter(guid).AsString();

        /// <summary>
        /// Each placement adds its own Family and FamilySymbol to the document, then the instance
        /// of that symbol.
        /// </summary>
        private FamilyInstance Place(BuiltInCategory category, string family, string type, XYZ point)
        {
            var symbol = Doc.Add(new FamilySymbol(Doc.Add(new Family(family, category)), type));
            return Doc.Add(new FamilyInstance(symbol, point));
        }

        /// <summary>
        /// e01, e02 and e03 become E_01_System, E_02_Kennzeichen and E_03_Index, all stored as
        /// strings under their GUIDs.
        /// </summary>
        private static void AddTeltaVikParameters(Element element, string e01, string e02, string e03)
        {
            element.AddParameter(new Parameter(ParameterGuids.E_01_System, "E_01_System", StorageType.String, e01));
            element.AddParameter(new Parameter(ParameterGuids.E_02_Kennzeichen, "E_02_Kennzeichen", StorageType.String, e02));
            element.AddParameter(new Parameter(ParameterGuids.E_03_Index, "E_03_Index", StorageType.String, e03));
        }
    }
}
