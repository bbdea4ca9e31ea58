// Stand-in for Spire.PDF (e-iceblue), which NuGet does not serve here: only the members the add-in calls.
// It hands the work on: `mutool convert` (mupdf-tools) turns XPS into PDF, `mutool draw` renders a page, PDFsharp counts pages.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using PdfSharp.Pdf.IO;

namespace Spire.Pdf {
	public class PdfDocument {
		private string m_FileName;
		private bool m_Temporary;

		public PdfPageCollection Pages { get; private set; }

		public void LoadFromFile(string _FileName) {
			m_FileName = _FileName;
			Pages = new PdfPageCollection(PdfReader.Open(_FileName, PdfDocumentOpenMode.Import).PageCount);
		}

		public void LoadFromXPS(string _FileName) {
			string nPdf = TempFile(".pdf");
			Mutool($"convert -o \"{nPdf}\" \"{_FileName}\"");
			LoadFromFile(nPdf);
			m_Temporary = true;
		}

		public void SaveToFile(string _FileName) { File.Copy(m_FileName, _FileName, true); }

		public Image SaveAsImage(int _PageIndex, Graphics.PdfImageType _Type) {
			string nPng = TempFile(".png");
			Mutool($"draw -o \"{nPng}\" \"{m_FileName}\" {_PageIndex + 1}");
			Bitmap nBitmap;
			using (var nImage = Image.FromFile(nPng)) {
				nBitmap = new Bitmap(nImage);
			}
			File.Delete(nPng);
			return nBitmap;
		}

		public void Close() {
			if (m_Temporary) {
				File.Delete(m_FileName);
			}
		}

		private static string TempFile(string _Extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + _Extension);

		private static void Mutool(string _Arguments) {
			using (var nProcess = Process.Start(new ProcessStartInfo("mutool", _Arguments) { UseShellExecute = false })) {
				nProcess.WaitForExit();
				if (nProcess.ExitCode != 0) {
					throw new IOException($"mutool {_Arguments} failed");
				}
			}
		}
	}

	public class PdfPageCollection {
		internal PdfPageCollection(int _Count) { Count = _Count; }
		public int Count { get; }
	}
}

namespace Spire.Pdf.Graphics {
	public enum PdfImageType { Bitmap, Metafile }
}
