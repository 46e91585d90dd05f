// Stand-in für RevitAPI.dll (Autodesk.Revit.DB und Unter-Namensräume): Revit ist das Host-Programm,
// läuft nur unter Windows und wird nicht nachgebaut. Hier stehen nur die Typen und Member, die teltaVik
// aufruft, und das Wenigste, das ein Test braucht, um Elemente, Typen, Parameter und Räume in ein
// Dokument zu legen. Elemente liegen im Speicher nach Id; Member mit dem Vermerk "Stand-in" gibt es in Revit nicht.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Electrical;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }
    public enum RegenerationOption { Manual }
    public enum JournalingMode { UsingCommandData, NoCommandData }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode) { Mode = mode; }
        public JournalingMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    /// <summary>Wird geworfen, wenn der Benutzer eine Auswahl mit ESC abbricht.</summary>
    public class OperationCanceledException : Exception
    {
        public OperationCanceledException() : base("Der Vorgang wurde abgebrochen.") { }
    }
}

namespace Autodesk.Revit.DB.Events
{
    // Nur benannt (using), nichts daraus wird aufgerufen
    public class DocumentChangedEventArgs : EventArgs { }
}

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    // Nur benannt (using), nichts daraus wird aufgerufen
    public class Entity { }
}

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_ElectricalEquipment = -2001040,
        OST_ElectricalFixtures = -2001060,
        OST_LightingDevices = -2008087,
        OST_LightingFixtures = -2001120,
        OST_DataDevices = -2008083,
        OST_FireAlarmDevices = -2008085,
        OST_SecurityDevices = -2008079,
        OST_CommunicationDevices = -2008081,
        OST_MechanicalControlDevices = -2008293,
        OST_DetailComponents = -2002000,
        OST_MEPSpaces = -2003600,
        OST_IOSModelGroups = -2000095,
        OST_IOSDetailGroups = -2000096,
        OST_ElectricalCircuit = -2008037,
        OST_SwitchSystem = -2008110
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        RBS_ELEC_PANEL_NAME,
        RBS_ELEC_CIRCUIT_NAME,
        RBS_ELEC_CIRCUIT_PANEL_PARAM,
        RBS_ELEC_CIRCUIT_NUMBER,
        RBS_ELEC_CIRCUIT_TYPE,
        RBS_ELEC_CIRCUIT_RATING_PARAM,
        RBS_ELEC_CIRCUIT_FRAME_PARAM,
        RBS_ELEC_CIRCUIT_NOTES_PARAM,
        ALL_MODEL_INSTANCE_COMMENTS,
        FAMILY_LEVEL_PARAM,
        ELEM_PARTITION_PARAM,
        ROOM_NAME
    }

    public enum StorageType { None, Integer, Double, String, ElementId }
    public enum Domain { DomainUndefined, DomainHvac, DomainElectrical, DomainPiping, DomainCableTrayConduit }
    public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, DraftingView, Section, Detail }
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error }

    public class ElementId : IEquatable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1L);

        public ElementId(long id) { Value = id; }
        public ElementId(BuiltInCategory category) { Value = (long)category; }

        public long Value { get; }

        public bool Equals(ElementId other) => other is not null && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class Category
    {
        /// <summary>
        /// Name is the enum name here, such as "OST_MEPSpaces", unlike Revit, which gives the
        /// localized display name, and the document argument is ignored.
        /// </summary>
        private Category(BuiltInCategory category) { Id = new ElementId(category); Name = category.ToString(); }

        public ElementId Id { get; }
        public string Name { get; }

        public static Category GetCategory(Document document, BuiltInCategory categoryId) => new Category(categoryId);
    }

    public class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public static readonly XYZ BasisZ = new XYZ(0, 0, 1);

        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public XYZ Normalize() { double l = GetLength(); return l == 0 ? Zero : this * (1 / l); }
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ a, double f) => new XYZ(a.X * f, a.Y * f, a.Z * f);
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
    }

    public abstract class Curve
    {
        protected Curve(XYZ start, XYZ end) { Start = start; End = end; }
        internal XYZ Start { get; }
        internal XYZ End { get; }

        /// <summary>Punkt auf der Kurve; normalisiert: 0 = Anfang, 1 = Ende.</summary>
        public XYZ Evaluate(double parameter, bool normalized)
        {
            double t = normalized ? parameter : parameter / (End - Start).GetLength();
            return Start + (End - Start) * t;
        }
    }

    public class Line : Curve
    {
        private Line(XYZ start, XYZ end) : base(start, end) { }
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => new Line(endpoint1, endpoint2);
    }

    public abstract class Location { }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point) { Point = point; } // Stand-in
        public XYZ Point { get; set; }
        public double Rotation { get; internal set; }
    }

    public class LocationCurve : Location
    {
        public Curve Curve { get; set; }
    }

    public class ForgeTypeId
    {
        public ForgeTypeId(string typeId) { TypeId = typeId; }
        public string TypeId { get; }

        public override bool Equals(object obj) => obj is ForgeTypeId other && other.TypeId == TypeId;
        public override int GetHashCode() => TypeId.GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("spec:length");
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Meters { get; } = new ForgeTypeId("unit:meters");
        public static ForgeTypeId Centimeters { get; } = new ForgeTypeId("unit:centimeters");
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("unit:millimeters");
        public static ForgeTypeId Feet { get; } = new ForgeTypeId("unit:feet");
        public static ForgeTypeId FeetFractionalInches { get; } = new ForgeTypeId("unit:feetFractionalInches");
        public static ForgeTypeId Inches { get; } = new ForgeTypeId("unit:inches");
    }

    public static class UnitUtils
    {
        /// <summary>Rechnet in die interne Einheit (Fuß) um.</summary>
        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId)
        {
            // Only these four units are converted and any other passes through unchanged, unlike
            // Revit, which converts every unit it supports.
            if (unitTypeId == UnitTypeId.Meters) return value / 0.3048;
            if (unitTypeId == UnitTypeId.Centimeters) return value / 30.48;
            if (unitTypeId == UnitTypeId.Millimeters) return value / 304.8;
            if (unitTypeId == UnitTypeId.Inches) return value / 12;
            return value;
        }
    }

    public class FormatOptions
    {
        private readonly ForgeTypeId _unitTypeId;
        public FormatOptions(ForgeTypeId unitTypeId) { _unitTypeId = unitTypeId; }
        public ForgeTypeId GetUnitTypeId() => _unitTypeId;
    }

    public class Units
    {
        private readonly Dictionary<ForgeTypeId, FormatOptions> _options = new();
        /// <summary>
        /// A spec that was never set throws KeyNotFoundException in this stub; only Length is set,
        /// in the Document constructor, whereas Revit has format options for every spec.
        /// </summary>
        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) => _options[specTypeId];
        internal void SetFormatOptions(ForgeTypeId specTypeId, FormatOptions options) { _options[specTypeId] = options; }
    }

    public class Parameter
    {
        private object _value;

        /// <summary>Stand-in: eingebauter Parameter mit Anfangswert.</summary>
        public Parameter(BuiltInParameter builtInParameter, StorageType storageType, object value = null)
        {
            BuiltInParameter = builtInParameter;
            StorageType = storageType;
            _value = value;
        }

        /// <summary>Stand-in: gemeinsam genutzter Parameter (Shared Parameter) mit Anfangswert.</summary>
        public Parameter(Guid guid, string name, StorageType storageType, object value = null)
            : this(BuiltInParameter.INVALID, storageType, value)
        {
            IsShared = true;
            GUID = guid;
            Name = name;
        }

        internal BuiltInParameter BuiltInParameter { get; }
        internal string Name { get; }
        internal Element Element { get; set; }

        public StorageType StorageType { get; }
        public bool IsShared { get; }
        public Guid GUID { get; }
        public bool IsReadOnly { get; set; }
        public bool HasValue => _value != null;

        public string AsString() => StorageType == StorageType.String ? (string)_value : null;
        public int AsInteger() => _value is int i ? i : 0;
        public double AsDouble() => _value is double d ? d : 0;
        public ElementId AsElementId() => _value as ElementId ?? ElementId.InvalidElementId;

        public string AsValueString()
        {
            // The value is given raw, with doubles in invariant culture, unlike Revit, which
            // formats with the project's units and precision.
            if (_value is ElementId id)
                return Element?.Document?.GetElement(id)?.Name;
            return _value is double d ? d.ToString(System.Globalization.CultureInfo.InvariantCulture) : _value?.ToString();
        }

        public bool Set(string value) => SetValue(StorageType.String, value);
        public bool Set(int value) => SetValue(StorageType.Integer, value);
        public bool Set(double value) => SetValue(StorageType.Double, value);

        // Stand-in: liest den Wert so, wie AsValueString ihn schreibt (ohne Einheiten)
        public bool SetValueString(string valueString) =>
            double.TryParse(valueString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d)
            && SetValue(StorageType.Double, d);

        private bool SetValue(StorageType type, object value)
        {
            if (Element?.Document != null && !Element.Document.IsModifiable)
                throw new InvalidOperationException("Das Dokument kann außerhalb einer Transaktion nicht geändert werden.");
            if (IsReadOnly || type != StorageType)
                return false;
            _value = value;
            return true;
        }
    }

    public class Element
    {
        private readonly List<Parameter> _parameters = new();

        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string UniqueId { get; } = Guid.NewGuid().ToString();
        public string Name { get; set; } = "";
        public Category Category { get; set; }
        public Location Location { get; set; }
        public IEnumerable<Parameter> Parameters => _parameters;

        /// <summary>Stand-in: hängt einen Parameter an das Element.</summary>
        public Parameter AddParameter(Parameter parameter)
        {
            parameter.Element = this;
            _parameters.Add(parameter);
            return parameter;
        }

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            _parameters.FirstOrDefault(p => !p.IsShared && p.BuiltInParameter == parameterId);

        public Parameter get_Parameter(Guid guid) => _parameters.FirstOrDefault(p => p.IsShared && p.GUID == guid);

        public Parameter LookupParameter(string name) => _parameters.FirstOrDefault(p => p.Name == name);

        public virtual ElementId GetTypeId() => ElementId.InvalidElementId;

        /// <summary>
        /// Always null in this stub, whereas Revit gives the box of model elements.
        /// </summary>
        public virtual BoundingBoxXYZ get_BoundingBox(View view) => null;

        /// <summary>
        /// Always empty in this stub, unlike Revit, which lists the dependent elements.
        /// </summary>
        public IList<ElementId> GetDependentElements(ElementFilter filter) => new List<ElementId>();
    }

    public class ProjectInfo : Element { }

    public class ElementType : Element
    {
        public string FamilyName { get; set; } = "";
    }

    public class Family : Element
    {
        private readonly List<FamilySymbol> _symbols = new();

        /// <summary>Stand-in: Familie einer Kategorie.</summary>
        public Family(string name, BuiltInCategory category)
        {
            Name = name;
            FamilyCategory = Category.GetCategory(null, category);
        }

        public Category FamilyCategory { get; }
        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(_symbols.Select(s => s.Id));
        internal void AddSymbol(FamilySymbol symbol) { _symbols.Add(symbol); }
    }

    public class FamilySymbol : ElementType
    {
        /// <summary>Stand-in: Typ einer Familie.</summary>
        public FamilySymbol(Family family, string name)
        {
            Family = family;
            Name = name;
            FamilyName = family.Name;
            Category = family.FamilyCategory;
            family.AddSymbol(this);
        }

        public Family Family { get; }
        public bool IsActive { get; private set; }
        public void Activate() { IsActive = true; }
    }

    public class FamilyInstance : Element
    {
        /// <summary>Stand-in: Exemplar eines Typs an einem Punkt.</summary>
        public FamilyInstance(FamilySymbol symbol, XYZ point)
        {
            Symbol = symbol;
            Name = symbol.Name;
            Category = symbol.Category;
            Location = new LocationPoint(point);
        }

        public FamilySymbol Symbol { get; }
        public MEPModel MEPModel { get; set; }
        public override ElementId GetTypeId() => Symbol.Id;
    }

    public class MEPModel
    {
        public ConnectorManager ConnectorManager { get; } = new ConnectorManager();
    }

    public class ConnectorManager
    {
        public List<Connector> Connectors { get; } = new();
    }

    public class Connector
    {
        /// <summary>Stand-in: Anschluss eines Bereichs und Systemtyps.</summary>
        public Connector(Domain domain, ElectricalSystemType systemType)
        {
            Domain = domain;
            ElectricalSystemType = systemType;
        }

        public Domain Domain { get; }
        public ElectricalSystemType ElectricalSystemType { get; }
        public bool IsConnected { get; internal set; }
    }

    public class GroupType : ElementType
    {
        public GroupType(string name, BuiltInCategory category) // Stand-in
        {
            Name = name;
            Category = Category.GetCategory(null, category);
        }

        public GroupSet Groups => new GroupSet(Document.Elements.OfType<Group>().Where(g => g.GroupType == this));
    }

    public class GroupSet : IEnumerable
    {
        private readonly List<Group> _groups;
        internal GroupSet(IEnumerable<Group> groups) { _groups = groups.ToList(); }
        public int Size => _groups.Count;
        public IEnumerator GetEnumerator() => _groups.GetEnumerator();
    }

    public class Group : Element
    {
        internal Group(GroupType groupType)
        {
            GroupType = groupType;
            Name = groupType.Name;
            Category = groupType.Category;
        }

        public GroupType GroupType { get; }

        /// <summary>Löst die Gruppe auf: die Gruppe verschwindet (ihre Elemente führt der Stand-in nicht).</summary>
        public ICollection<ElementId> UngroupMembers()
        {
            Document.Delete(Id);
            return new List<ElementId>();
        }
    }

    public class SketchPlane : Element { }

    // Nur per using-Alias benannt (SchemaModel), nichts daraus wird aufgerufen
    public class Grid : Element { }

    public class View : Element
    {
        public ViewType ViewType { get; set; }
        public SketchPlane SketchPlane { get; set; }
    }

    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; }
    }

    public class ElementSet { }

    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId _categoryId;
        public ElementCategoryFilter(BuiltInCategory category) { _categoryId = new ElementId(category); }
        public override bool PassesFilter(Element element) => element.Category?.Id == _categoryId;
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        private readonly ICollection<ElementId> _categoryIds;
        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds) { _categoryIds = categoryIds; }
        public override bool PassesFilter(Element element) => element.Category != null && _categoryIds.Contains(element.Category.Id);
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly IList<ElementFilter> _filters;
        public LogicalOrFilter(IList<ElementFilter> filters) { _filters = filters; }
        public override bool PassesFilter(Element element) => _filters.Any(f => f.PassesFilter(element));
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _elements;

        /// <summary>
        /// Iterating without any filter works here, unlike Revit, where a collector with no filter
        /// throws.
        /// </summary>
        public FilteredElementCollector(Document document) { _elements = document.Elements; }

        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => e is not ElementType);
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);

        private FilteredElementCollector Where(Func<Element, bool> predicate)
        {
            _elements = _elements.Where(predicate);
            return this;
        }

        public IEnumerator<Element> GetEnumerator() => _elements.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Transaction : IDisposable
    {
        private readonly Document _document;
        private TransactionStatus _status = TransactionStatus.Uninitialized;

        /// <summary>
        /// The name is ignored here, while Revit refuses to start a transaction without a name.
        /// </summary>
        public Transaction(Document document, string name) { _document = document; }
        public TransactionStatus GetStatus() => _status;

        public TransactionStatus Start()
        {
            if (_document.OpenTransaction != null)
                throw new InvalidOperationException("Es ist bereits eine Transaktion geöffnet.");
            _document.OpenTransaction = this;
            return _status = TransactionStatus.Started;
        }

        public TransactionStatus Commit() => End(TransactionStatus.Committed);
        public TransactionStatus RollBack() => End(TransactionStatus.RolledBack);

        private TransactionStatus End(TransactionStatus status)
        {
            if (_status != TransactionStatus.Started)
                throw new InvalidOperationException("Die Transaktion wurde nicht gestartet.");
            _document.OpenTransaction = null;
            return _status = status;
        }

        public void Dispose()
        {
            if (_status == TransactionStatus.Started)
                RollBack();
        }
    }

    public static class ElementTransformUtils
    {
        /// <summary>Dreht ein Element mit Punktposition um die Achse (Winkel in Radiant).</summary>
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle)
        {
            // Only the Rotation value changes and the axis is ignored, unlike Revit, which also
            // moves the point when the axis does not pass through it.
            if (document.GetElement(elementId)?.Location is LocationPoint point)
                point.Rotation += angle;
        }
    }

    public class Document
    {
        private readonly SortedDictionary<long, Element> _elements = new();
        private readonly Units _units = new();
        private long _nextId = 1000;

        /// <summary>Stand-in: leeres Projekt mit Titel; Längen in Millimetern.</summary>
        public Document(string title)
        {
            Title = title;
            ProjectInformation = new ProjectInfo();
            Create = new Creation.Document(this);
            _units.SetFormatOptions(SpecTypeId.Length, new FormatOptions(UnitTypeId.Millimeters));
        }

        public string Title { get; }
        public string PathName { get; set; } = "";
        public ProjectInfo ProjectInformation { get; }
        public View ActiveView { get; set; }
        public Creation.Document Create { get; }
        public bool IsModifiable => OpenTransaction != null;

        internal Transaction OpenTransaction { get; set; }
        internal IEnumerable<Element> Elements => _elements.Values;

        /// <summary>Stand-in: legt ein Element mit neuer Id in das Dokument.</summary>
        public T Add<T>(T element) where T : Element
        {
            element.Id = new ElementId(_nextId++);
            element.Document = this;
            _elements[element.Id.Value] = element;
            return element;
        }

        public Element GetElement(ElementId id) => id != null && _elements.TryGetValue(id.Value, out var e) ? e : null;
        public Element GetElement(Reference reference) => GetElement(reference.ElementId);

        /// <summary>
        /// No open transaction is required and no dependent elements are deleted, unlike Revit.
        /// </summary>
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            return _elements.Remove(elementId.Value) ? new List<ElementId> { elementId } : new List<ElementId>();
        }

        public Units GetUnits() => _units;
        /// <summary>
        /// Does nothing in this stub, whereas Revit updates geometry and parameters.
        /// </summary>
        public void Regenerate() { }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class Document
    {
        private readonly DB.Document _document;
        internal Document(DB.Document document) { _document = document; }

        public Group PlaceGroup(XYZ location, GroupType groupType)
        {
            // Works without an open transaction, unlike Revit, which throws.
            return _document.Add(new Group(groupType) { Location = new LocationPoint(location) });
        }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, View specView)
        {
            // The check on an inactive symbol matches Revit, but no open transaction is required
            // here and specView is ignored.
            if (!symbol.IsActive)
                throw new InvalidOperationException("Der Typ ist nicht aktiviert.");
            return _document.Add(new FamilyInstance(symbol, location));
        }
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public enum ElectricalSystemType { UndefinedSystemType, Data, PowerCircuit, Telephone, Security, FireAlarm, NurseCall, Controls, Communication }
    public enum ElectricalCircuitPathMode { FarthestDevice, AllDevices, Custom }

    public class WireType : ElementType { }

    public class ElectricalSystem : Element
    {
        private ElectricalSystem()
        {
            Category = Category.GetCategory(null, BuiltInCategory.OST_ElectricalCircuit);
            AddParameter(new Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_NAME, StorageType.String, ""));
            AddParameter(new Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_PANEL_PARAM, StorageType.String, ""));
        }

        public WireType WireType { get; set; }
        public ElectricalCircuitPathMode CircuitPathMode { get; set; }

        /// <summary>Legt einen Stromkreis an; jedes Gerät belegt einen freien elektrischen Anschluss.</summary>
        public static ElectricalSystem Create(Document document, IList<ElementId> electricalComponents, ElectricalSystemType systemType)
        {
            if (!document.IsModifiable)
                throw new InvalidOperationException("Das Dokument kann außerhalb einer Transaktion nicht geändert werden.");
            foreach (var id in electricalComponents)
            {
                var connector = (document.GetElement(id) as FamilyInstance)?.MEPModel?.ConnectorManager.Connectors
                    .FirstOrDefault(c => c.Domain == Domain.DomainElectrical && !c.IsConnected)
                    ?? throw new InvalidOperationException("Kein freier elektrischer Anschluss.");
                connector.IsConnected = true;
            }
            return document.Add(new ElectricalSystem());
        }

        public void SelectPanel(FamilyInstance panel)
        {
            get_Parameter(BuiltInParameter.RBS_ELEC_CIRCUIT_PANEL_PARAM)
                .Set(panel.get_Parameter(BuiltInParameter.RBS_ELEC_PANEL_NAME)?.AsString() ?? "");
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : Element
    {
        private readonly XYZ _min, _max;

        /// <summary>Stand-in: MEP-Raum als achsparalleler Quader.</summary>
        public Space(string number, string name, XYZ min, XYZ max)
        {
            Number = number;
            Name = name;
            _min = min;
            _max = max;
            Category = Category.GetCategory(null, BuiltInCategory.OST_MEPSpaces);
            AddParameter(new Parameter(BuiltInParameter.ROOM_NAME, StorageType.String, name));
        }

        public string Number { get; set; }

        public bool IsPointInSpace(XYZ point) =>
            point.X >= _min.X && point.X <= _max.X &&
            point.Y >= _min.Y && point.Y <= _max.Y &&
            point.Z >= _min.Z && point.Z <= _max.Z;
    }
}
