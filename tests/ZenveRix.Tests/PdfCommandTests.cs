/*
 * Tests the PDF export command against stub Revit documents, each in a fresh temporary folder. The
 * first test saves a project with three sheets, embeds an ODT made from Russian text into one
 * sheet, and checks that one PDF named after the project holds three pages and that text. The
 * other two tests check failures: an unsaved document, and a PDF path that cannot be written. Each
 * failure must come back with a localized message, and the unsaved case must leave the folder
 * empty. TestDocument.Run captures that message from the message box it closes.
 */
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PdfSharp.Pdf.IO;
using Xunit;
using ZenveRix.TextManager;

namespace ZenveRix.Tests {
	public class PdfCommandTests {
		[Fact]
		public void OnePdfOfAllSheetsIsWrittenBesideTheSavedDocument() {
			string nFolder = TestDocument.NewFolder();
			string nProject = Path.Combine(nFolder, "Project.rvt");
			// Creating the empty project file makes the document count as saved. The second test
			// leaves this file out and expects failure.
			File.WriteAllText(nProject, string.Empty);
			var nTest = new TestDocument(nProject, "A102", "A101", "A103");
			File.WriteAllText(Path.Combine(nFolder, "text.txt"), "Пояснительная записка к проекту");
			// LibreOffice converts text.txt into text.odt in the same folder, giving a real ODT to
			// embed.
			Module1.RunLibreOffice($"--headless --convert-to odt --outdir \"{nFolder}\" \"{Path.Combine(nFolder, "text.txt")}\"");
			var t = new Transaction(nTest.Doc, "Embed");
			t.Start();
			// Sheets keep the order they were given in, so index 1 is sheet A101. Embedding must
			// happen inside the open transaction.
			RevitEmbeddedFilesManager.LoadFile(nTest.Sheets[1], Path.Combine(nFolder, "text.odt"));
			t.Commit();

			Assert.Equal(Result.Succeeded, nTest.Run(new Command_TextEditor_Pdf(), out string nMessageBox));

			string nPdf = Path.Combine(nFolder, "Project.pdf");
			// Three sheets in the project, so the PDF must have three pages in total.
			Assert.Equal(1 + 2, PdfReader.Open(nPdf, PdfDocumentOpenMode.Import).PageCount);
			Assert.Contains("Пояснительная записка к проекту", TestDocument.PdfText(nPdf));
			// Null means no message box appeared during the run.
			Assert.Null(nMessageBox);
		}

		[Fact]
		public void UnsavedDocumentFailsWithMessageAndWritesNoPdf() {
			string nFolder = TestDocument.NewFolder();
			var nTest = new TestDocument(Path.Combine(nFolder, "Project.rvt"), "A101");

			Assert.Equal(Result.Failed, nTest.Run(new Command_TextEditor_Pdf(), out string nMessageBox));

			Assert.Equal(Localizer.LOC("35"), nMessageBox);
			Assert.Empty(Directory.GetFiles(nFolder));
		}

		[Fact]
		public void PdfPathThatCannotBeWrittenFailsWithMessage() {
			string nFolder = TestDocument.NewFolder();
			File.WriteAllText(Path.Combine(nFolder, "Project.rvt"), string.Empty);
			// A directory named Project.pdf takes the output path, so the file cannot be created
			// there.
			string nPdf = Directory.CreateDirectory(Path.Combine(nFolder, "Project.pdf")).FullName;
			var nTest = new TestDocument(Path.Combine(nFolder, "Project.rvt"), "A101");

			Assert.Equal(Result.Failed, nTest.Run(new Command_TextEditor_Pdf(), out string nMessageBox));

			Assert.Equal($"{Localizer.LOC("14")}{nPdf} {Localizer.LOC("15")}", nMessageBox);
		}
	}
}
