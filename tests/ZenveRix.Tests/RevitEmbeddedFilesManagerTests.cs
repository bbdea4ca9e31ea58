/*
 * Checks the embedding round trip on one sheet. LoadFile stores a file on the sheet inside a
 * transaction, and the sheet then reports the source path, the size and the exact bytes. SaveFile
 * writes those bytes back out to an identical file.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;

namespace ZenveRix.Tests {
	public class RevitEmbeddedFilesManagerTests {
		[Fact]
		public void LoadFileEmbedsTheWholeFileAndSaveFileWritesItBack() {
			// An empty path gives an unsaved document, which is enough for embedding.
			var nTest = new TestDocument(string.Empty, "A101");
			ViewSheet nSheet = nTest.Sheets[0];
			string nFolder = TestDocument.NewFolder();
			string nSource = Path.Combine(nFolder, "text.odt");
			// Here i * 7 wraps modulo 256, so i = 37 gives 259, which becomes 3. Because 7 is odd,
			// the 3000 bytes cover every byte value.
			byte[] nData = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
			File.WriteAllBytes(nSource, nData);

			var t = new Transaction(nTest.Doc, "Embed");
			t.Start();
			Assert.False(RevitEmbeddedFilesManager.HasEmbeddedFile(nSheet));
			Assert.True(RevitEmbeddedFilesManager.LoadFile(nSheet, nSource));
			// A missing file returns false and leaves the earlier embedding in place, as the
			// asserts below confirm.
			Assert.False(RevitEmbeddedFilesManager.LoadFile(nSheet, Path.Combine(nFolder, "missing.odt")));
			t.Commit();

			Assert.True(RevitEmbeddedFilesManager.HasEmbeddedFile(nSheet));
			Assert.Equal(nSource, RevitEmbeddedFilesManager.GetSourceFile(nSheet));
			Assert.Equal(nData.Length, RevitEmbeddedFilesManager.GetFileSize(nSheet));
			Assert.Equal(nData, RevitEmbeddedFilesManager.GetFileData(nSheet));
			string nCopy = Path.Combine(nFolder, "copy.odt");
			Assert.True(RevitEmbeddedFilesManager.SaveFile(nSheet, nCopy));
			Assert.Equal(nData, File.ReadAllBytes(nCopy));
		}
	}
}
