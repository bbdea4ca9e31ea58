using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;
using ZenveRix.TextManager;

namespace ZenveRix.Tests {
	public class EditorCommandTests {
		private static readonly string s_Path = Environment.GetEnvironmentVariable("PATH");

		/// <summary>
		/// Первым в PATH ставится soffice, играющий пользователя: он пишет в документ данный текст
		/// </summary>
		private static void UserWrites(string _Text) {
			string nTextFile = Path.Combine(TestDocument.NewFolder(), "user.txt");
			File.WriteAllText(nTextFile, _Text);
			Environment.SetEnvironmentVariable("ZENVERIX_USER_TEXT", nTextFile);
			Environment.SetEnvironmentVariable("PATH", AppDomain.CurrentDomain.BaseDirectory + ":" + s_Path);
		}

		private static Element[] OnSheet(TestDocument _Test, Type _Type) =>
			new FilteredElementCollector(_Test.Doc).OfClass(_Type).Where(e => e.OwnerViewId.IntegerValue == _Test.Sheets[0].Id.IntegerValue).ToArray();

		[Fact]
		public void TextOfTheUserIsEmbeddedInTheSheetAndItsPageIsPlacedOnIt() {
			UserWrites("Текст, написанный пользователем");
			var nTest = new TestDocument(string.Empty, "A101");

			Assert.Equal(Result.Succeeded, nTest.Run(new Command_TextEditor_Editor(), out _));

			string nSaved = Path.Combine(TestDocument.NewFolder(), "saved.odt");
			RevitEmbeddedFilesManager.SaveFile(nTest.Sheets[0], nSaved);
			Module1.RunLibreOffice($"--headless --convert-to pdf --outdir \"{Path.GetDirectoryName(nSaved)}\" \"{nSaved}\"");
			Assert.Contains("Текст, написанный пользователем", TestDocument.PdfText(Path.ChangeExtension(nSaved, ".pdf")));
			Assert.Equal(new[] { Localizer.LOC("18") + "\r\n" + Localizer.LOC("19") }, OnSheet(nTest, typeof(TextNote)).Cast<TextNote>().Select(n => n.Text));
			Assert.Single(OnSheet(nTest, typeof(ImageInstance)));
		}

		[Fact]
		public void LongTextPlacesFivePagesAndTheCountOfTheRestOfItsPages() {
			UserWrites(string.Join("\n", Enumerable.Range(1, 500).Select(i => $"Строка {i}")));
			var nTest = new TestDocument(string.Empty, "A101");

			Assert.Equal(Result.Succeeded, nTest.Run(new Command_TextEditor_Editor(), out _));

			Assert.Equal(5, OnSheet(nTest, typeof(ImageInstance)).Length);
			int nPages = PdfSharp.Pdf.IO.PdfReader.Open(Path.Combine(Module1.GetTempFolder(), "text.pdf"), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount;
			Assert.Contains(OnSheet(nTest, typeof(TextNote)).Cast<TextNote>(), n => n.Text == $"+{nPages - 5}");
		}

		[Fact]
		public void ActiveViewThatIsNotASheetIsCancelled() {
			var nTest = new TestDocument(string.Empty, "A101");
			nTest.CommandData.Application.ActiveUIDocument.ActiveView = null;

			Assert.Equal(Result.Cancelled, nTest.Run(new Command_TextEditor_Editor(), out string nMessageBox));

			Assert.Equal(Localizer.LOC("TextManager_open_sheet"), nMessageBox);
			Assert.False(RevitEmbeddedFilesManager.HasEmbeddedFile(nTest.Sheets[0]));
		}
	}
}
