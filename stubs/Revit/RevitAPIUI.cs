// Stand-in für RevitAPIUI.dll (Autodesk.Revit.UI): Revit ist das Host-Programm und wird nicht nachgebaut.
// Nur die Typen und Member, die teltaVik aufruft. TaskDialog schreibt, was er zeigt, auf die Konsole und
// in eine Liste; Auswahlen (PickPoint, PickObjects, ...) kommen aus einer Warteschlange, eine leere
// Warteschlange wirft wie ESC die OperationCanceledException von Revit.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI.Events
{
    // Nur benannt (using), nichts daraus wird aufgerufen
    public class ViewActivatedEventArgs : EventArgs { }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        /// <summary>Stand-in: die nächsten Benutzereingaben (XYZ oder eine Liste von Elementen).</summary>
        public Queue<object> Picks { get; } = new();

        /// <summary>
        /// Revit shows no prompt here and waits for no user; the next queued object is cast to XYZ,
        /// so a queued element list throws InvalidCastException instead.
        /// </summary>
        public XYZ PickPoint(string statusPrompt) => (XYZ)Next();

        public IList<Reference> PickObjects(ObjectType objectType, string statusPrompt) =>
            PickObjects(objectType, null, statusPrompt);

        /// <summary>
        /// objectType is ignored and only AllowElement is asked, never AllowReference. Revit would
        /// let the user pick edges, faces or points according to objectType.
        /// </summary>
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) =>
            NextElements(selectionFilter).Select(e => new Reference(e)).ToList();

        public IList<Element> PickElementsByRectangle(string statusPrompt) => NextElements(null);

        private List<Element> NextElements(ISelectionFilter selectionFilter) =>
            ((IEnumerable<Element>)Next()).Where(e => selectionFilter == null || selectionFilter.AllowElement(e)).ToList();

        private object Next()
        {
            if (Picks.Count == 0)
                throw new Autodesk.Revit.Exceptions.OperationCanceledException();
            return Picks.Dequeue();
        }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }
    public enum TaskDialogResult { None, Ok, Cancel, Close }
    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }
    public enum DockPosition { Top, Left, Right, Bottom, Tabbed, Floating }

    public class TaskDialog
    {
        public TaskDialog(string title) { Title = title; }

        /// <summary>Stand-in: alles, was gezeigt wurde, als "Titel: Inhalt".</summary>
        public static List<string> Shown { get; } = new();

        public string Title { get; }
        public bool TitleAutoPrefix { get; set; } = true;
        public string MainContent { get; set; } = "";

        public TaskDialogResult Show() => Show(Title, MainContent);

        /// <summary>
        /// Unlike Revit, no dialog opens and no button can be pressed, so every call returns Close.
        /// TitleAutoPrefix is also ignored by the instance Show.
        /// </summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            string text = title + ": " + mainInstruction;
            Console.WriteLine(text);
            Shown.Add(text);
            return TaskDialogResult.Close;
        }
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalEvent
    {
        private ExternalEvent() { }

        /// <summary>
        /// The handler is dropped, so unlike Revit nothing ever calls its Execute after Raise.
        /// </summary>
        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent();

        /// <summary>Revit ruft den Handler später im API-Kontext auf; der Stand-in nimmt die Anfrage nur an.</summary>
        public ExternalEventRequest Raise() => ExternalEventRequest.Accepted;
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIView
    {
        public UIView(ElementId viewId) { ViewId = viewId; } // Stand-in
        public ElementId ViewId { get; }
        /// <summary>
        /// Empty body: Revit would zoom the view to the rectangle, while this stub leaves nothing
        /// to observe.
        /// </summary>
        public void ZoomAndCenterRectangle(XYZ viewCorner1, XYZ viewCorner2) { }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; } // Stand-in

        public Document Document { get; }
        public Selection.Selection Selection { get; } = new();
        public View ActiveView => Document.ActiveView;

        /// <summary>
        /// Revit lists every open view; this stub returns at most one, built from the active view.
        /// </summary>
        public IList<UIView> GetOpenUIViews() =>
            Document.ActiveView == null ? new List<UIView>() : new List<UIView> { new UIView(Document.ActiveView.Id) };
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
    }

    public class DockablePanes
    {
        public class BuiltInDockablePanes
        {
            public static DockablePaneId ProjectBrowser { get; } = new DockablePaneId(new Guid("b2f3c5f0-1d2a-4e6a-9a51-000000000001"));
        }
    }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; }
        public DockablePaneId TabBehind { get; set; }
    }

    public class DockablePaneProviderData
    {
        public System.Windows.FrameworkElement FrameworkElement { get; set; }
        public DockablePaneState InitialState { get; set; }
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePane
    {
        internal static readonly Dictionary<Guid, DockablePane> Registered = new();
        private bool _shown;

        public bool IsShown() => _shown;
        public void Show() { _shown = true; }
    }

    public class UIControlledApplication
    {
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            if (DockablePane.Registered.ContainsKey(id.Guid))
                throw new ArgumentException("Das Panel ist bereits registriert.");
            provider.SetupDockablePane(new DockablePaneProviderData());
            DockablePane.Registered[id.Guid] = new DockablePane();
        }
    }

    public class UIApplication
    {
        public UIApplication(UIDocument activeUIDocument) { ActiveUIDocument = activeUIDocument; } // Stand-in

        public UIDocument ActiveUIDocument { get; }

        public DockablePane GetDockablePane(DockablePaneId id) =>
            DockablePane.Registered.TryGetValue(id.Guid, out var pane) ? pane : throw new ArgumentException("Unbekanntes Panel.");
    }
}
