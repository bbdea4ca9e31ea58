/*
 * Adds a Revit ribbon panel whose buttons launch an editor command, a PDF export command and a
 * help command, plus an availability class that keeps every button enabled. The PDF command works
 * only on a saved document, checks that a PDF can be written beside the document file, and
 * collects sheets sorted by sheet number. Each sheet's output becomes a numbered file such as
 * 000.pdf in a temp "pdf" folder, which then goes to Module1.CombinePDF with the target path. The
 * first sheet carrying an embedded file is saved as ODT and converted by LibreOffice, and the
 * other sheets are printed to XPS and converted with Spire.Pdf. The embedded-file PDF is numbered
 * first because m_FilesCounter is shared by both steps and that step runs first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Spire.Pdf;
using System.Linq;

namespace ZenveRix.TextManager {
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public partial class Command_TextEditor_Pdf : IExternalCommand {
		/// <summary>
		/// Упрощение доступа к данным внешней команды
		/// </summary>
		private ExternalCommandData __revit__ = null;

		/// <summary>
		/// Упрощение доступа к объекту Application
		/// </summary>
		private Autodesk.Revit.ApplicationServices.Application __app__ = null;

		/// <summary>
		/// Упрощение доступа к объекту Document
		/// </summary>
		private Document __doc__ = null;

		/// <summary>
		/// Root folder from Module1.GetEmptyTempFolder; the "xps", "odt" and "pdf" subfolders are
		/// created under it.
		/// </summary>
		private string m_TempFolder;
		/// <summary>
		/// Number of the next PDF file, shared by ODTtoPDF and XPStoPDF, so it fixes the order of
		/// the numbered PDFs.
		/// </summary>
		private int m_FilesCounter;

		/// <summary>
		/// Sheets keyed by sheet number. The default string comparer sorts "A-10" before "A-2",
		/// because '1' precedes '2'.
		/// </summary>
		private SortedList<string, ViewSheet> m_SortedSheetList;

		/// <summary>
		/// Полная спецификация класса
		/// </summary>
		public static string FullClassName => $"{typeof(Command_TextEditor_Pdf).Namespace}.{typeof(Command_TextEditor_Pdf).Name}";

		/// <summary>
		/// Конструктор
		/// </summary>
		public Command_TextEditor_Pdf() {
			__revit__ = null;
			__app__ = null;
			__doc__ = null;
			m_TempFolder = string.Empty;
			m_FilesCounter = 0;
			m_SortedSheetList = null;
		}

		/// <summary>
		/// Проверяем наличие сохранённого файла. Если файл отсутствует, пользователю выводиться сообщение о необходимости сохранить файл.
		///		Если проверка проходит успешно, значит файл сохранён.
		/// </summary>
		private bool DocumentFileExistingCheck() {
			// Revit reports an empty PathName for a document that was never saved. The extra
			// File.Exists check also rejects a saved path whose file has since been removed.
			if (!String.IsNullOrEmpty(__doc__.PathName) && File.Exists(__doc__.PathName)) {
				return true;
			}
			string caption = Localizer.LOC("textmanager_title");
			MessageBox.Show(Localizer.LOC("35"), caption);
			return false;
		}

		/// <summary>
		/// Probes the target path by writing an empty file and deleting it, so any existing PDF at
		/// that path is overwritten and removed. Only IOException and UnauthorizedAccessException
		/// are turned into a message and false; other exceptions propagate.
		/// </summary>
		private bool PDFCanBeWritedToGivenPath(string _Path) {
			try {
				File.WriteAllText(_Path, "");
				File.Delete(_Path);
			} catch (IOException) {
				string caption = Localizer.LOC("textmanager_title");
				string message = Localizer.LOC("13");
				MessageBox.Show($"{Localizer.LOC("12")}{_Path}{message}", caption);
				return false;
			} catch (UnauthorizedAccessException) {
				string caption = Localizer.LOC("textmanager_title");
				string message = Localizer.LOC("15");
				MessageBox.Show($"{Localizer.LOC("14")}{_Path} {message}", caption);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Turns every *.xps under the "xps" folder, subfolders included, into a numbered PDF in
		/// the "pdf" folder. The numbering follows the order in which the files are enumerated.
		/// </summary>
		private void XPStoPDF() {
			string nTargetFolder = Path.Combine(m_TempFolder, "xps");
			if (Directory.Exists(nTargetFolder)) {
				string nPDFFolder = Path.Combine(m_TempFolder, "pdf");
				if (!Directory.Exists(nPDFFolder)) {
					Directory.CreateDirectory(nPDFFolder);
				}
				foreach (var nFile in Directory.EnumerateFiles(nTargetFolder, "*.xps", SearchOption.AllDirectories)) {
					PdfDocument xPdfExtract = new PdfDocument();
					xPdfExtract.LoadFromXPS(nFile);
					// The three-digit format gives names such as "003.pdf" for a counter of 3.
					xPdfExtract.SaveToFile(Path.Combine(nPDFFolder, $"{m_FilesCounter:000}.pdf"));
					xPdfExtract.Close();
					// Stops once the shared counter reaches 5. If ODTtoPDF has already produced
					// 000.pdf, the counter starts at 1 here, so only 001 to 004 come from XPS
					// files.
					if (++m_FilesCounter == 5) { break; }
				}
			}
		}

		/// <summary>
		/// Collects all sheet instances (not types) and keys them by sheet number. SortedList.Add
		/// throws ArgumentException if two sheets share a number.
		/// </summary>
		private void CreateSortedSheetsList() {
			m_SortedSheetList = new SortedList<string, ViewSheet>();
			IList<Element> nElements;
			using (FilteredElementCollector xCollector = new FilteredElementCollector(__doc__)) {
				nElements = xCollector.WhereElementIsNotElementType().OfClass(typeof(ViewSheet)).ToElements();
			}
			foreach (ViewSheet nSheet in nElements.Cast<ViewSheet>()) {
				m_SortedSheetList.Add(nSheet.SheetNumber, nSheet);
			}
		}

		/// <summary>
		/// Prints each sheet without an embedded file to "&lt;sheet number&gt;.xps" through the XPS
		/// printer, and then calls XPStoPDF.
		/// </summary>
		private void ConvertRegularSheets() {
			string nXPSFolder = Path.Combine(m_TempFolder, "xps");
			if (!Directory.Exists(nXPSFolder)) {
				Directory.CreateDirectory(nXPSFolder);
			}
			// Print settings and saved sheet sets change the document, so they are made inside
			// this transaction and undone by the rollback at the end.
			Transaction t = new Transaction(__doc__, "Save Printer Settings");

			t.Start();
			PrintManager xPrintManager = __doc__.PrintManager;
			// Select makes the printer use the current ViewSheetSet, which is replaced for each
			// sheet below.
			xPrintManager.PrintRange = PrintRange.Select;
			xPrintManager.Apply();
			// The driver name must match an installed printer. Apply is called after each change
			// so the next setting acts on the applied state.
			xPrintManager.SelectNewPrintDriver("Microsoft XPS Document Writer");
			xPrintManager.Apply();
			xPrintManager.PrintToFile = true;
			xPrintManager.Apply();
			xPrintManager.PrintSetup.InSession.PrintParameters.ColorDepth = ColorDepthType.GrayScale;
			xPrintManager.PrintSetup.InSession.PrintParameters.HiddenLineViews = HiddenLineViewsType.VectorProcessing;
			xPrintManager.PrintSetup.InSession.PrintParameters.HideCropBoundaries = true;
			xPrintManager.PrintSetup.InSession.PrintParameters.HideReforWorkPlanes = true;
			xPrintManager.PrintSetup.InSession.PrintParameters.HideScopeBoxes = true;
			xPrintManager.PrintSetup.InSession.PrintParameters.HideUnreferencedViewTags = false;
			xPrintManager.PrintSetup.InSession.PrintParameters.RasterQuality = RasterQualityType.Dpi300;
			xPrintManager.PrintSetup.InSession.PrintParameters.ZoomType = ZoomType.FitToPage;
			// Makes the in-session settings configured above the ones used for printing.
			xPrintManager.PrintSetup.CurrentPrintSetting = __doc__.PrintManager.PrintSetup.InSession as IPrintSetting;
			xPrintManager.Apply();

			// Counts only printed sheets, which gives each saved sheet set a new name.
			var nSheetCount = 1;
			foreach (var nPair in m_SortedSheetList) {
				// Пропускаем листы, на которые встроен файл
				if (RevitEmbeddedFilesManager.HasEmbeddedFile(nPair.Value)) {
					continue;
				}
				// A one-sheet view set produces one XPS file per sheet.
				var nViewSet = new ViewSet();
				nViewSet.Insert(nPair.Value);
				var nViewSheetSetting = xPrintManager.ViewSheetSetting;
				nViewSheetSetting.CurrentViewSheetSet.Views = nViewSet;
				nViewSheetSetting.SaveAs($"zenveRixPDF_Creator_{nSheetCount}");
				xPrintManager.Apply();
				var nSheetNumber = nPair.Key;
				var nPath = $"{nSheetNumber}.xps";
				var nPrintFileName = Path.Combine(nXPSFolder, nPath);
				xPrintManager.PrintToFileName = nPrintFileName;
				xPrintManager.Apply();
				// SubmitPrint runs inside the transaction, so the XPS files exist before the
				// settings are rolled back.
				xPrintManager.SubmitPrint();
				nSheetCount++;
			}
			// Rolling back removes the saved "zenveRixPDF_Creator_N" sets and the changed print
			// settings from the document.
			t.RollBack();
			XPStoPDF();
		}

		/// <summary>
		/// Saves only the first sheet, in sort order, that has an embedded file, as "000.odt".
		/// ODTtoPDF runs even when no such sheet exists, and then finds nothing to convert.
		/// </summary>
		private void ConvertSheetsWithEmbeddedFiles() {
			// Убеждаемся, что директория есть, если нет, то создаем
			string nODTFolder = Path.Combine(m_TempFolder, "odt");
			if (!Directory.Exists(nODTFolder)) {
				Directory.CreateDirectory(nODTFolder);
			}
			foreach (var xPair in m_SortedSheetList) {
				if (RevitEmbeddedFilesManager.HasEmbeddedFile(xPair.Value)) {
					var nPath = Path.Combine(nODTFolder, "000.odt");
					RevitEmbeddedFilesManager.SaveFile(xPair.Value, nPath);
					break;
				}
			}
			ODTtoPDF();
		}

		/// <summary>
		/// Преобразование документов ODT из папки odt в PDF средствами LibreOffice
		/// </summary>
		private void ODTtoPDF() {
			string nODTFolder = Path.Combine(m_TempFolder, "odt");
			string nPDFFolder = Path.Combine(m_TempFolder, "pdf");
			if (!Directory.Exists(nPDFFolder)) {
				Directory.CreateDirectory(nPDFFolder);
			}
			// LibreOffice writes the PDF next to the ODT with the same base name. File.Move needs
			// that file to exist when RunLibreOffice returns, and it throws if the numbered target
			// already exists.
			foreach (var nFile in Directory.EnumerateFiles(nODTFolder, "*.odt")) {
				Module1.RunLibreOffice($"--headless --convert-to pdf --outdir \"{nODTFolder}\" \"{nFile}\"");
				File.Move(Path.ChangeExtension(nFile, ".pdf"), Path.Combine(nPDFFolder, $"{m_FilesCounter:000}.pdf"));
				m_FilesCounter++;
			}
		}

		/// <summary>
		/// Один PDF из всех листов документа рядом с сохранённым файлом
		/// </summary>
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
			// The call order matters. The file checks come before any temp work, and the sheet
			// list must exist before both conversions. The embedded sheets run before the regular
			// ones so that their PDF takes number 000.
			__revit__ = commandData;
			__app__ = commandData.Application.Application;
			__doc__ = commandData.Application.ActiveUIDocument.Document;
			if (!DocumentFileExistingCheck()) {
				return Result.Failed;
			}
			// "C:\p\model.rvt" becomes "C:\p\model.pdf".
			string nPdfPath = Path.ChangeExtension(__doc__.PathName, ".pdf");
			if (!PDFCanBeWritedToGivenPath(nPdfPath)) {
				return Result.Failed;
			}
			m_TempFolder = Module1.GetEmptyTempFolder();
			CreateSortedSheetsList();
			ConvertSheetsWithEmbeddedFiles();
			ConvertRegularSheets();
			Module1.CombinePDF(nPdfPath);
			return Result.Succeeded;
		}

	}
}
namespace ZenveRix.TextManager {
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class Command_TextEditor_Help : IExternalCommand {
		/// <summary>
		/// Полная спецификация класса
		/// </summary>
		public static string FullClassName => $"{typeof(Command_TextEditor_Help).Namespace}.{typeof(Command_TextEditor_Help).Name}";

		/// <summary>
		/// Opens the first PDF found anywhere under the "Doc" folder beside the assembly and
		/// returns at once. A message is shown only when the folder is missing or holds no PDF.
		/// </summary>
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
			// Получение пути до папки с текущей сборкой
			string assemblyPath = typeof(Command_TextEditor_Help).Assembly.Location;

			string assemblyDirectory = Path.GetDirectoryName(assemblyPath);

			if (Directory.Exists(Path.Combine(assemblyDirectory, "Doc"))) {
				var target_directory = $@"{assemblyDirectory}\Doc";
				foreach (var item in Directory.EnumerateFiles(target_directory, "*.pdf", SearchOption.AllDirectories)) {
					Process.Start(item);

					return Result.Succeeded;
				}
			}

			string caption = Localizer.LOC("textmanager_title");
			MessageBox.Show("Файл документации не найден.", caption);

			return Result.Failed;
		}
	}
}
namespace ZenveRix.TextManager {
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public partial class Plugin_TextManager_Mini : IExternalApplication {
		/// <summary>
		/// Имя приложения для локализации
		/// </summary>
		private string m_AppName = String.Empty;

		/// <summary>
		/// Имя группы кнопок на ленте
		/// </summary>
		private string m_RibbonGroup = String.Empty;
		/// <summary>
		/// Set by BuildRibbonPanel and used by AddButton, so buttons can be added only after the
		/// panel exists.
		/// </summary>
		private RibbonPanel m_RibbonPanel = null;

		/// <summary>
		/// Путь до текущей сборки
		/// </summary>
		private String m_AssemblyPath = Assembly.GetExecutingAssembly().Location;

		/// <summary>
		/// Путь до папки с текущей сборкой
		/// </summary>
		private String m_AssemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);


		// Кнопки
		private string m_EditorButtonCode = "1";
		/// <summary>
		/// Titles and tooltips stay empty until OnStartup fills them from Localizer. Icon paths are
		/// relative to the assembly folder.
		/// </summary>
		private string m_EditorButtonTitle = String.Empty;
		private string m_EditorButtonTooltip = String.Empty;
		private string m_EditorButtonIcoS = @"Ico\edit-S.png";
		private string m_EditorButtonIcoL = @"Ico\edit-L.png";

		/// <summary>
		/// The codes make each PushButtonData name unique within the panel.
		/// </summary>
		private string m_PdfButtonCode = "2";
		private string m_PdfButtonTitle = String.Empty;
		private string m_PdfButtonTooltip = String.Empty;
		private string m_PdfButtonIcoS = @"Ico\pdf-S.png";
		private string m_PdfButtonIcoL = @"Ico\pdf-L.png";

		private string m_PdfPlusButtonCode = "3";
		private string m_PdfPlusButtonTitle = String.Empty;
		private string m_PdfPlusButtonTooltip = String.Empty;
		private string m_PdfPlusButtonIcoS = @"Ico\pdfplus-S.png";
		private string m_PdfPlusButtonIcoL = @"Ico\pdfplus-L.png";

		private string m_HelpButtonCode = "4";
		private string m_HelpButtonTitle = String.Empty;
		private string m_HelpButtonTooltip = String.Empty;
		private string m_HelpButtonIcoS = @"Ico\help-S.png";
		private string m_HelpButtonIcoL = @"Ico\help-L.png";

		
		/// <summary>
		/// Holds the UIControlledApplication passed to OnStartup. It is static, so it is shared by
		/// all instances.
		/// </summary>
		private static UIControlledApplication m_ControlledApp = null;

		
		/// <summary>
		/// Localizer.Init must succeed before any LOC call. The localized texts are read before
		/// BuildRibbonPanel because AddButton uses them.
		/// </summary>
		public Result OnStartup(UIControlledApplication application) {
			
			// Инициализация локализации
			if (!Localizer.Init()) {
				// This message is not localized, because the localizer failed to load.
				MessageBox.Show("Can't find lang.text file. ALVIRIA:Solaris model was not loaded.", "ALVIRIA:Solaris model");
				return Result.Failed;
			}
			// Установка экземпляра UIControlledApplication
			m_ControlledApp = application;
			// Проверка Module1.DummyCheck
			if (!Module1.DummyCheck()) {
				// When Module1.DummyCheck fails, the add-in stops before any ribbon item is
				// created.
				return Result.Failed;
			}
			// Имя приложения для локализации
			m_AppName = Localizer.LOC("2");

			// Инициализация локалезованных текстов
			// Имя группы кнопок на ленте
			m_RibbonGroup = Localizer.LOC("TextManager");

			// Кнопка Редактор
			m_EditorButtonTitle = Localizer.LOC("Editor");
			m_EditorButtonTooltip = Localizer.LOC("TextManager_editor_tooltip");
			// Кнопка ПДФ
			m_PdfButtonTitle = Localizer.LOC("PDF_abbreviation");
			m_PdfButtonTooltip = Localizer.LOC("TextManager_pdf_tooltip");
			// Кнопка ПДФ+
			m_PdfPlusButtonTitle = Localizer.LOC("PDFPlus_abbreviation");
			m_PdfPlusButtonTooltip = Localizer.LOC("TextManager_pdfplus_tooltip");
			// Кнопка Help
			m_HelpButtonTitle = Localizer.LOC("Help");
			m_HelpButtonTooltip = Localizer.LOC("TextManager_Help_tooltip");

			// Построение панели и кнопок на ленте
			BuildRibbonPanel(application);

			return Result.Succeeded;
		}

		/// <summary>
		/// Выгрузка приложения
		/// </summary>
		/// <param name="application"></param>
		/// <returns></returns>
		public Result OnShutdown(UIControlledApplication application) {
			return Result.Succeeded;
		}

		/// <summary>
		/// Добавить кнопку на ленту
		/// </summary>
		private void AddButton(string _Code, string _Title, string _Tooltip, string _SmallIconPath, string _LargeIconPath, string _CommandName) {
			// Создание информации о кнопке
			PushButtonData buttonData = new PushButtonData(
				$"{typeof(Plugin_TextManager_Mini).Name}.PushButtonData.{_Code}",
				_Title,
				m_AssemblyPath,
				_CommandName)
			{
				Image = Module1.GetIcon(Path.Combine(m_AssemblyDirectory, _SmallIconPath)),
				LargeImage = Module1.GetIcon(Path.Combine(m_AssemblyDirectory, _LargeIconPath)),
			};

			// CommandAvail returns true for every query, so the button is never disabled by
			// selection or context.
			buttonData.AvailabilityClassName = CommandAvail.FullClassName;


			// Добавляем ToolTip к кнопке
			buttonData.ToolTip = _Tooltip;
			m_RibbonPanel.AddItem(buttonData);
		}

		/// <summary>
		/// Панель m_RibbonGroup на вкладке m_AppName (вкладка и панель создаются, если их ещё нет)
		/// </summary>
		private RibbonPanel GetOrCreateRibbonPanel(UIControlledApplication application) {
			// CreateRibbonTab throws when the tab already exists. Any exception is ignored here,
			// and the search below reuses an existing panel of the same name.
			try {
				application.CreateRibbonTab(m_AppName);
			} catch (Exception) {
				// Вкладка уже есть
			}
			foreach (RibbonPanel nPanel in application.GetRibbonPanels(m_AppName)) {
				if (nPanel.Name == m_RibbonGroup) {
					return nPanel;
				}
			}
			return application.CreateRibbonPanel(m_AppName, m_RibbonGroup);
		}

		/// <summary>
		/// Построение панели и кнопок на ленте
		/// </summary>
		/// <param name="application">Экземпляр UIControlledApplication</param>
		private void BuildRibbonPanel(UIControlledApplication application) {
			// Only three buttons are added: Editor, PDF and Help, with codes 1, 2 and 4.
			m_RibbonPanel = GetOrCreateRibbonPanel(application);
			if (m_RibbonPanel != null) {

				// Первая кнопка - Редактор
				string cmdClassName = Command_TextEditor_Editor.FullClassName;
				AddButton(m_EditorButtonCode, m_EditorButtonTitle, m_EditorButtonTooltip, m_EditorButtonIcoS, m_EditorButtonIcoL, cmdClassName);

				// Вторая кнопка - ПДФ
				cmdClassName = Command_TextEditor_Pdf.FullClassName;
				AddButton(m_PdfButtonCode, m_PdfButtonTitle, m_PdfButtonTooltip, m_PdfButtonIcoS, m_PdfButtonIcoL, cmdClassName);

				// Четвертая кнопка - Help
				cmdClassName = Command_TextEditor_Help.FullClassName;
				AddButton(m_HelpButtonCode, m_HelpButtonTitle, m_HelpButtonTooltip, m_HelpButtonIcoS, m_HelpButtonIcoL, cmdClassName);
			}
		}
	}
}
namespace ZenveRix.TextManager {
    /// <summary>
    /// Класс, определяющий доступность команды на кнопке.
    /// </summary>
    public class CommandAvail : IExternalCommandAvailability {
        /// <summary>
        /// Полная спецификация класса
        /// </summary>
        public static string FullClassName => $"{typeof(CommandAvail).Namespace}.{typeof(CommandAvail).Name}";

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public CommandAvail() { }

        /// <summary>
        /// Проверка доступности элемента управления
        /// </summary>
        /// <param name="uiApp">Контекст приложения. Из него можно извлечь ссылки на такие объекты, как UIApplication и Application</param>
        /// <param name="selectedCategories">Список категорий, которые содержат выбранные в данный момент компоненты (Не пусто, только если IsElementAvailability = False)</param>
        public bool IsCommandAvailable(UIApplication uiApp, CategorySet selectedCategories) { return true; }
    }
}
