using Xunit;

namespace ZenveRix.Tests {
	public class LocalizerTests {
		/// <summary>
		/// Каждый ключ, который надстройка и Module1 передают в Localizer.LOC, есть в lang.text
		/// </summary>
		[Fact]
		public void EveryKeyTheAddInUsesHasAText() {
			Assert.True(Localizer.Init());
			string[] nKeys = { "textmanager_title", "2", "TextManager", "Editor", "TextManager_editor_tooltip", "PDF_abbreviation", "TextManager_pdf_tooltip",
				"PDFPlus_abbreviation", "TextManager_pdfplus_tooltip", "Help", "TextManager_Help_tooltip", "TextManager_open_sheet",
				"35", "12", "13", "14", "15", "18", "19" };
			foreach (string nKey in nKeys) {
				Assert.False(string.IsNullOrWhiteSpace(Localizer.LOC(nKey)) || Localizer.LOC(nKey) == nKey, nKey);
			}
		}
	}
}
