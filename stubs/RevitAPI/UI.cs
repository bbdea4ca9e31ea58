// Stand-in for Revit's API (RevitAPIUI.dll, Autodesk): the UI and attribute types that the add-in and stubs/RevitHost call.
// The ribbon only keeps what is put on it; see ../../README.md.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI {
	public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

	public interface IExternalApplication {
		Result OnStartup(UIControlledApplication application);
		Result OnShutdown(UIControlledApplication application);
	}

	public interface IExternalCommand {
		Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
	}

	public interface IExternalCommandAvailability {
		bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
	}

	public class ExternalCommandData {
		public UIApplication Application { get; set; }
	}

	public class UIApplication {
		public UIApplication(ApplicationServices.Application _Application) { Application = _Application; }
		public ApplicationServices.Application Application { get; }
		public UIDocument ActiveUIDocument { get; set; }
	}

	public class UIDocument {
		public UIDocument(Document _Doc) { Document = _Doc; }
		public Document Document { get; }

		public View ActiveView {
			get => Document.ActiveView;
			set => Document.ActiveView = value;
		}
	}

	public class UIControlledApplication {
		private Dictionary<string, List<RibbonPanel>> m_Tabs = new Dictionary<string, List<RibbonPanel>>();

		/// Вкладка с таким именем уже есть: ArgumentException
		public void CreateRibbonTab(string _TabName) { m_Tabs.Add(_TabName, new List<RibbonPanel>()); }
		public List<RibbonPanel> GetRibbonPanels(string _TabName) => m_Tabs[_TabName];

		public RibbonPanel CreateRibbonPanel(string _TabName, string _PanelName) {
			var nPanel = new RibbonPanel(_PanelName);
			m_Tabs[_TabName].Add(nPanel);
			return nPanel;
		}
	}

	public class RibbonPanel {
		private List<PushButtonData> m_Items = new List<PushButtonData>();
		internal RibbonPanel(string _Name) { Name = _Name; }
		public string Name { get; }
		public void AddItem(PushButtonData _ItemData) { m_Items.Add(_ItemData); }
	}

	public class PushButtonData {
		public PushButtonData(string _Name, string _Text, string _AssemblyName, string _ClassName) {
			Name = _Name;
			Text = _Text;
			AssemblyName = _AssemblyName;
			ClassName = _ClassName;
		}

		public string Name { get; }
		public string Text { get; }
		public string AssemblyName { get; }
		public string ClassName { get; }
		public ImageSource Image { get; set; }
		public ImageSource LargeImage { get; set; }
		public string ToolTip { get; set; }
		public string AvailabilityClassName { get; set; }
	}
}

namespace Autodesk.Revit.Attributes {
	public enum TransactionMode { Manual, ReadOnly }
	public enum RegenerationOption { Manual }

	public class TransactionAttribute : Attribute {
		public TransactionAttribute(TransactionMode _Mode) { Mode = _Mode; }
		public TransactionMode Mode { get; }
	}

	public class RegenerationAttribute : Attribute {
		public RegenerationAttribute(RegenerationOption _Option) { Option = _Option; }
		public RegenerationOption Option { get; }
	}
}
