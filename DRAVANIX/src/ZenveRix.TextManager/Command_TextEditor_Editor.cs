using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ZenveRix.TextManager {
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class Command_TextEditor_Editor : IExternalCommand {
		/// <summary>
		/// Число столбцов и строк изображений страниц на листе
		/// </summary>
		private const int m_Columns = 3;
		private const int m_Rows = 2;

		/// <summary>
		/// Полная спецификация класса
		/// </summary>
		public static string FullClassName => $"{typeof(Command_TextEditor_Editor).Namespace}.{typeof(Command_TextEditor_Editor).Name}";

		/// <summary>
		/// Текст листа правится в LibreOffice Writer, встраивается в лист, а его страницы размещаются на листе изображениями
		/// </summary>
		public unsafe Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
			UIDocument nUIDoc = commandData.Application.ActiveUIDocument;
			// Only a sheet can carry the text; any other view cancels the command.
			if (!(nUIDoc.ActiveView is ViewSheet nSheet)) {
				MessageBox.Show(Localizer.LOC("TextManager_open_sheet"), Localizer.LOC("textmanager_title"));
				return Result.Cancelled;
			}
			// The folder is emptied first, so PdfToImages finds only this run's parts.
			string nTempFolder = Module1.GetEmptyTempFolder();
			string nODTPath = Path.Combine(nTempFolder, "text.odt");
			if (RevitEmbeddedFilesManager.HasEmbeddedFile(nSheet)) {
				RevitEmbeddedFilesManager.SaveFile(nSheet, nODTPath);
			} else {
				// Without an embedded file, an empty text file is converted to text.odt, so Writer
				// opens a blank document.
				string nTextPath = Path.ChangeExtension(nODTPath, ".txt");
				File.WriteAllText(nTextPath, string.Empty);
				Module1.RunLibreOffice($"--headless --convert-to odt --outdir \"{nTempFolder}\" \"{nTextPath}\"");
			}
			// Waits until the user closes Writer; the saved text.odt is then embedded.
			Module1.RunLibreOffice($"\"{nODTPath}\"");

			Transaction t = new Transaction(nUIDoc.Document, "Text Manager Editor");
			t.Start();
			RevitEmbeddedFilesManager.LoadFile(nSheet, nODTPath);
			Module1.RunLibreOffice($"--headless --convert-to pdf --outdir \"{nTempFolder}\" \"{nODTPath}\"");
			int nPages = 0;
			// 3 × 2 + 1 = 7, so at most pages 1 to 6 become images.
			string nImagesFolder = Module1.PdfToImages(Path.ChangeExtension(nODTPath, ".pdf"), m_Columns * m_Rows + 1, &nPages);
			Module1.AddImages(nUIDoc.Document, nSheet, nImagesFolder, m_Columns, m_Rows, nPages);
			t.Commit();
			return Result.Succeeded;
		}
	}
}
