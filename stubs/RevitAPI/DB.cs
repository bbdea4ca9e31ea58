// Stand-in for Revit's API (RevitAPI.dll, Autodesk): Revit is not on these machines and no registry serves its API.
// A plain in-memory document with only the types and members that the project's files call; see ../../README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Autodesk.Revit.DB {
	public enum ElementTypeGroup { TextNoteType }
	public enum BuiltInParameter { TEXT_SIZE, TEXT_FONT, TEXT_STYLE_BOLD }
	public enum HorizontalTextAlignment { Left }
	public enum BoxPlacement { TopLeft }
	public enum ParameterType { Number, Integer, MultilineText }

	public class ElementSet { }
	public class CategorySet { }

	public class ElementId {
		public static readonly ElementId InvalidElementId = new ElementId(-1);
		public ElementId(int _Value) { IntegerValue = _Value; }
		public int IntegerValue { get; }
		public override string ToString() => IntegerValue.ToString();
	}

	public class XYZ {
		/// <summary>
		/// This stub drops Z; Revit's XYZ keeps all three coordinates.
		/// </summary>
		public XYZ(double _X, double _Y, double _Z) { X = _X; Y = _Y; }
		public double X { get; }
		public double Y { get; }
	}

	public class Curve { }

	public class Line : Curve {
		private XYZ m_Start, m_End;
		public static Line CreateBound(XYZ _Start, XYZ _End) => new Line { m_Start = _Start, m_End = _End };
	}

	public class Document {
		internal List<Element> m_Elements = new List<Element>();
		internal Transaction m_Transaction;
		private int m_NextId = 1;
		private ElementId m_DefaultTextNoteTypeId;

		public Document(string _PathName) {
			PathName = _PathName;
			Create = new Creation.Document(this);
			var t = new Transaction(this, "Default types");
			t.Start();
			m_DefaultTextNoteTypeId = new TextNoteType(this) { Name = "2.5mm Arial" }.Id;
			t.Commit();
		}

		public string PathName { get; }
		public Creation.Document Create { get; }
		public PrintManager PrintManager { get; } = new PrintManager();
		public View ActiveView { get; internal set; }
		public bool IsModifiable => m_Transaction != null;

		public Element GetElement(ElementId _Id) => m_Elements.Find(e => e.Id.IntegerValue == _Id.IntegerValue);
		public ElementId GetDefaultElementTypeId(ElementTypeGroup _Group) => m_DefaultTextNoteTypeId;

		internal void CheckModifiable() {
			if (!IsModifiable) {
				throw new InvalidOperationException("Modification of the document outside of a transaction.");
			}
		}

		internal void Add(Element _Element) {
			CheckModifiable();
			_Element.Id = new ElementId(m_NextId++);
			m_Elements.Add(_Element);
		}
	}

	public class Transaction {
		private Document m_Doc;
		private int m_ElementsAtStart;
		public Transaction(Document _Doc, string _Name) { m_Doc = _Doc; }

		public void Start() {
			if (m_Doc.IsModifiable) {
				throw new InvalidOperationException("A transaction is already open.");
			}
			m_Doc.m_Transaction = this;
			m_ElementsAtStart = m_Doc.m_Elements.Count;
		}

		public void Commit() { m_Doc.m_Transaction = null; }

		/// <summary>
		/// RollBack here removes only elements added since Start and keeps changes to older ones;
		/// Revit undoes every change made in the transaction.
		/// </summary>
		public void RollBack() {
			m_Doc.m_Elements.RemoveRange(m_ElementsAtStart, m_Doc.m_Elements.Count - m_ElementsAtStart);
			m_Doc.m_Transaction = null;
		}
	}

	public class Element {
		private Dictionary<Guid, ExtensibleStorage.Entity> m_Entities = new Dictionary<Guid, ExtensibleStorage.Entity>();
		internal Dictionary<BuiltInParameter, object> m_Values = new Dictionary<BuiltInParameter, object>();
		private ElementId m_TypeId = ElementId.InvalidElementId;

		protected Element(Document _Doc) {
			Document = _Doc;
			_Doc.Add(this);
		}

		public Document Document { get; }
		public ElementId Id { get; internal set; }
		public string Name { get; set; } = string.Empty;
		public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;

		public ElementId GetTypeId() => m_TypeId;

		public void ChangeTypeId(ElementId _TypeId) {
			Document.CheckModifiable();
			m_TypeId = _TypeId;
		}

		/// <summary>
		/// This stub gives a Parameter for any BuiltInParameter; Revit returns null when the
		/// element has no such parameter.
		/// </summary>
		public Parameter get_Parameter(BuiltInParameter _Param) => new Parameter(this, _Param);

		public ExtensibleStorage.Entity GetEntity(ExtensibleStorage.Schema _Schema) =>
			m_Entities.TryGetValue(_Schema.GUID, out var nEntity) ? nEntity.Copy() : new ExtensibleStorage.Entity();

		public void SetEntity(ExtensibleStorage.Entity _Entity) {
			Document.CheckModifiable();
			m_Entities[_Entity.Schema.GUID] = _Entity.Copy();
		}

		internal Element CopyAs(string _Name) {
			var nCopy = (Element)MemberwiseClone();
			nCopy.Name = _Name;
			nCopy.m_Values = new Dictionary<BuiltInParameter, object>(m_Values);
			nCopy.m_Entities = new Dictionary<Guid, ExtensibleStorage.Entity>(m_Entities);
			Document.Add(nCopy);
			return nCopy;
		}
	}

	public class Parameter {
		private Element m_Element;
		private BuiltInParameter m_Param;
		internal Parameter(Element _Element, BuiltInParameter _Param) { m_Element = _Element; m_Param = _Param; }

		public bool Set(double _Value) => Store(_Value);
		public bool Set(string _Value) => Store(_Value);
		public bool Set(int _Value) => Store(_Value);

		private bool Store(object _Value) {
			m_Element.Document.CheckModifiable();
			m_Element.m_Values[m_Param] = _Value;
			return true;
		}
	}

	public class ElementType : Element {
		protected ElementType(Document _Doc) : base(_Doc) { }
		public ElementType Duplicate(string _Name) => (ElementType)CopyAs(_Name);
	}

	public class TextNoteType : ElementType {
		internal TextNoteType(Document _Doc) : base(_Doc) { }
	}

	public class View : Element {
		protected View(Document _Doc) : base(_Doc) { }
	}

	public class ViewSheet : View {
		private ViewSheet(Document _Doc) : base(_Doc) { }
		public string SheetNumber { get; set; }

		public static ViewSheet Create(Document _Doc, ElementId _TitleBlockTypeId) {
			var nSheet = new ViewSheet(_Doc);
			nSheet.SheetNumber = nSheet.Id.ToString();
			return nSheet;
		}
	}

	public class ViewSet : List<View> {
		public bool Insert(View _View) {
			Add(_View);
			return true;
		}
	}

	public class TextNoteOptions {
		public HorizontalTextAlignment HorizontalAlignment { get; set; }
		public ElementId TypeId { get; set; }
	}

	public class TextNote : Element {
		private TextNote(Document _Doc) : base(_Doc) { }
		public string Text { get; set; }
		public XYZ Coord { get; set; }
		public TextNoteType TextNoteType => (TextNoteType)Document.GetElement(GetTypeId());

		public static TextNote Create(Document _Doc, ElementId _ViewId, XYZ _Position, string _Text, TextNoteOptions _Options) {
			var nNote = new TextNote(_Doc) { Text = _Text, Coord = _Position, OwnerViewId = _ViewId };
			nNote.ChangeTypeId(_Options.TypeId);
			return nNote;
		}
	}

	public class DetailCurve : Element {
		internal DetailCurve(Document _Doc) : base(_Doc) { }
		public Curve GeometryCurve { get; internal set; }
	}

	public class ImageTypeOptions {
		public ImageTypeOptions(string _Path) { Path = _Path; }
		public string Path { get; }
	}

	public class ImageType : ElementType {
		private ImageType(Document _Doc) : base(_Doc) { }
		public int WidthInPixels { get; private set; }
		public int HeightInPixels { get; private set; }

		/// Размер изображения в пикселях читается из файла
		public static ImageType Create(Document _Doc, ImageTypeOptions _Options) {
			using (var nImage = System.Drawing.Image.FromFile(_Options.Path)) {
				return new ImageType(_Doc) { Name = Path.GetFileName(_Options.Path), WidthInPixels = nImage.Width, HeightInPixels = nImage.Height };
			}
		}
	}

	public class ImagePlacementOptions {
		public ImagePlacementOptions(XYZ _Location, BoxPlacement _PlacementPoint) { Location = _Location; PlacementPoint = _PlacementPoint; }
		public XYZ Location { get; }
		public BoxPlacement PlacementPoint { get; }
	}

	public class ImageInstance : Element {
		private ImageInstance(Document _Doc) : base(_Doc) { }
		public double Width { get; set; }
		public double Height { get; set; }
		public double WidthScale { get; set; } = 1.0;
		public double HeightScale { get; set; } = 1.0;
		public XYZ Location { get; private set; }

		/// Ширина и высота в футах: пиксели при 72 dpi
		public static ImageInstance Create(Document _Doc, View _View, ElementId _TypeId, ImagePlacementOptions _Options) {
			var nType = (ImageType)_Doc.GetElement(_TypeId);
			var nImage = new ImageInstance(_Doc) { OwnerViewId = _View.Id, Width = nType.WidthInPixels / 72.0 / 12.0, Height = nType.HeightInPixels / 72.0 / 12.0 };
			nImage.ChangeTypeId(_TypeId);
			nImage.SetLocation(_Options.Location, _Options.PlacementPoint);
			return nImage;
		}

		/// <summary>
		/// The placement point is ignored here; Revit puts the given corner of the image at _Point.
		/// </summary>
		public void SetLocation(XYZ _Point, BoxPlacement _BoxPlacement) { Location = _Point; }
	}

	public abstract class ParameterValue { }

	public class StringParameterValue : ParameterValue {
		public StringParameterValue(string _Value) { Value = _Value; }
		public string Value { get; set; }
	}

	public class IntegerParameterValue : ParameterValue {
		public IntegerParameterValue(int _Value) { Value = _Value; }
		public int Value { get; set; }
	}

	public class GlobalParameter : Element {
		private ParameterValue m_Value;
		private GlobalParameter(Document _Doc) : base(_Doc) { }
		/// <summary>
		/// _Type is ignored in this stub; Revit creates the parameter with that type.
		/// </summary>
		public static GlobalParameter Create(Document _Doc, string _Name, ParameterType _Type) => new GlobalParameter(_Doc) { Name = _Name };

		public void SetValue(ParameterValue _Value) {
			Document.CheckModifiable();
			m_Value = _Value;
		}
	}

	public static class GlobalParametersManager {
		/// <summary>
		/// Always true here; Revit returns false for family documents.
		/// </summary>
		public static bool AreGlobalParametersAllowed(Document _Doc) => true;

		public static ISet<ElementId> GetAllGlobalParameters(Document _Doc) =>
			new HashSet<ElementId>(new FilteredElementCollector(_Doc).OfClass(typeof(GlobalParameter)).Select(e => e.Id));

		public static ElementId FindByName(Document _Doc, string _Name) =>
			new FilteredElementCollector(_Doc).OfClass(typeof(GlobalParameter)).FirstOrDefault(e => e.Name == _Name)?.Id ?? ElementId.InvalidElementId;

		public static bool IsUniqueName(Document _Doc, string _Name) => FindByName(_Doc, _Name) == ElementId.InvalidElementId;
	}

	public class FilteredElementCollector : IEnumerable<Element>, IDisposable {
		private IEnumerable<Element> m_Elements;
		public FilteredElementCollector(Document _Doc) { m_Elements = _Doc.m_Elements.ToList(); }

		public FilteredElementCollector OfClass(Type _Type) => Where(_Type.IsInstanceOfType);
		public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);
		public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
		public IList<Element> ToElements() => m_Elements.ToList();
		public IEnumerator<Element> GetEnumerator() => m_Elements.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		public void Dispose() { }

		private FilteredElementCollector Where(Func<Element, bool> _Filter) {
			m_Elements = m_Elements.Where(_Filter);
			return this;
		}
	}

	public enum PrintRange { Current, Visible, Select }
	public enum ColorDepthType { BlackLine, GrayScale, Color }
	public enum HiddenLineViewsType { VectorProcessing, RasterProcessing }
	public enum RasterQualityType { Low, Dpi300 }
	public enum ZoomType { FitToPage, Zoom }

	public class PrintParameters {
		public ColorDepthType ColorDepth { get; set; }
		public HiddenLineViewsType HiddenLineViews { get; set; }
		public bool HideCropBoundaries { get; set; }
		public bool HideReforWorkPlanes { get; set; }
		public bool HideScopeBoxes { get; set; }
		public bool HideUnreferencedViewTags { get; set; }
		public RasterQualityType RasterQuality { get; set; }
		public ZoomType ZoomType { get; set; }
	}

	public interface IPrintSetting {
		PrintParameters PrintParameters { get; }
	}

	public class InSessionPrintSetting : IPrintSetting {
		public PrintParameters PrintParameters { get; } = new PrintParameters();
	}

	public class PrintSetup {
		public InSessionPrintSetting InSession { get; } = new InSessionPrintSetting();
		public IPrintSetting CurrentPrintSetting { get; set; }
	}

	public class ViewSheetSet {
		public ViewSet Views { get; set; } = new ViewSet();
	}

	public class ViewSheetSetting {
		public ViewSheetSet CurrentViewSheetSet { get; } = new ViewSheetSet();
		public bool SaveAs(string _Name) => true;
	}

	public class PrintManager {
		private const string m_Xps = "http://schemas.microsoft.com/xps/2005/06";
		public PrintRange PrintRange { get; set; }
		public string PrinterName { get; private set; }
		public bool PrintToFile { get; set; }
		public string PrintToFileName { get; set; }
		public PrintSetup PrintSetup { get; } = new PrintSetup();
		public ViewSheetSetting ViewSheetSetting { get; } = new ViewSheetSetting();

		public void Apply() { }
		public void SelectNewPrintDriver(string _PrinterName) { PrinterName = _PrinterName; }

		/// Вместо Revit и драйвера «Microsoft XPS Document Writer»: в PrintToFileName пишется XPS, по странице с рамкой листа на каждый вид
		public bool SubmitPrint() {
			var nViews = ViewSheetSetting.CurrentViewSheetSet.Views;
			using (var nZip = new ZipArchive(File.Create(PrintToFileName), ZipArchiveMode.Create)) {
				void Part(string _Name, string _Xml) {
					using (var nWriter = new StreamWriter(nZip.CreateEntry(_Name).Open())) {
						nWriter.Write(_Xml);
					}
				}
				Part("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
					+ "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
					+ "<Default Extension=\"fdseq\" ContentType=\"application/vnd.ms-package.xps-fixeddocumentsequence+xml\"/>"
					+ "<Default Extension=\"fdoc\" ContentType=\"application/vnd.ms-package.xps-fixeddocument+xml\"/>"
					+ "<Default Extension=\"fpage\" ContentType=\"application/vnd.ms-package.xps-fixedpage+xml\"/></Types>");
				Part("_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
					+ "<Relationship Id=\"R0\" Type=\"http://schemas.microsoft.com/xps/2005/06/fixedrepresentation\" Target=\"/Sheets.fdseq\"/></Relationships>");
				Part("Sheets.fdseq", $"<FixedDocumentSequence xmlns=\"{m_Xps}\"><DocumentReference Source=\"/Sheets.fdoc\"/></FixedDocumentSequence>");
				Part("Sheets.fdoc", $"<FixedDocument xmlns=\"{m_Xps}\">" + string.Concat(nViews.Select((v, i) => $"<PageContent Source=\"/{i}.fpage\"/>")) + "</FixedDocument>");
				for (int i = 0; i < nViews.Count; i++) {
					Part($"{i}.fpage", $"<FixedPage xmlns=\"{m_Xps}\" Width=\"1123\" Height=\"794\" xml:lang=\"ru-RU\">"
						+ "<Path Stroke=\"#FF000000\" StrokeThickness=\"2\" Data=\"M 20,20 L 1103,20 L 1103,774 L 20,774 Z\"/></FixedPage>");
				}
			}
			return true;
		}
	}
}

namespace Autodesk.Revit.Creation {
	public class Document {
		private DB.Document m_Doc;
		internal Document(DB.Document _Doc) { m_Doc = _Doc; }

		public DB.DetailCurve NewDetailCurve(DB.View _View, DB.Curve _GeometryCurve) =>
			new DB.DetailCurve(m_Doc) { OwnerViewId = _View.Id, GeometryCurve = _GeometryCurve };
	}
}

namespace Autodesk.Revit.DB.ExtensibleStorage {
	public enum AccessLevel { Public, Vendor, Application }

	public class Schema {
		private static readonly Dictionary<Guid, Schema> s_Schemas = new Dictionary<Guid, Schema>();
		internal Dictionary<string, Type> m_Fields = new Dictionary<string, Type>();
		internal Schema(Guid _Guid) { GUID = _Guid; }
		public Guid GUID { get; }
		public static Schema Lookup(Guid _Guid) => s_Schemas.TryGetValue(_Guid, out var nSchema) ? nSchema : null;
		internal void Register() { s_Schemas[GUID] = this; }
	}

	public class SchemaBuilder {
		private Schema m_Schema;
		public SchemaBuilder(Guid _Guid) { m_Schema = new Schema(_Guid); }
		public void SetReadAccessLevel(AccessLevel _Level) { }
		public void SetWriteAccessLevel(AccessLevel _Level) { }
		public void SetVendorId(string _VendorId) { }
		public void SetSchemaName(string _Name) { }
		public void AddSimpleField(string _Name, Type _Type) { m_Schema.m_Fields.Add(_Name, _Type); }
		public void AddArrayField(string _Name, Type _Type) { m_Schema.m_Fields.Add(_Name, typeof(IList<>).MakeGenericType(_Type)); }

		public Schema Finish() {
			m_Schema.Register();
			return m_Schema;
		}
	}

	public class Entity {
		private Dictionary<string, object> m_Values = new Dictionary<string, object>();
		public Entity() { }
		public Entity(Schema _Schema) { Schema = _Schema; }
		public Schema Schema { get; }
		public bool IsValid() => Schema != null;

		public T Get<T>(string _FieldName) {
			CheckField<T>(_FieldName);
			return m_Values.TryGetValue(_FieldName, out var nValue) ? (T)nValue : default(T);
		}

		public void Set<T>(string _FieldName, T _Value) {
			CheckField<T>(_FieldName);
			m_Values[_FieldName] = _Value;
		}

		internal Entity Copy() => new Entity(Schema) { m_Values = new Dictionary<string, object>(m_Values) };

		private void CheckField<T>(string _FieldName) {
			if (Schema == null || !Schema.m_Fields.TryGetValue(_FieldName, out Type nType) || nType != typeof(T)) {
				throw new ArgumentException($"No field {_FieldName} of type {typeof(T)} in the schema.");
			}
		}
	}
}

namespace Autodesk.Revit.ApplicationServices {
	public class Application {
		/// Документ для существующего файла (содержимое .rvt не читается)
		public DB.Document OpenDocumentFile(string _FileName) {
			if (!File.Exists(_FileName)) {
				throw new FileNotFoundException("The document file does not exist.", _FileName);
			}
			return new DB.Document(_FileName);
		}
	}
}
