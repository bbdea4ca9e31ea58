using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

// Все тесты пользуются временной папкой надстройки (Temp/RevitDocManager): параллельно не запускаются
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenveRix.Tests {
	/// <summary>
	/// Документ заглушки Revit с листами, открытый как активный, и данные внешней команды для него
	/// </summary>
	internal class TestDocument {
		public TestDocument(string _PathName, params string[] _SheetNumbers) {
			Localizer.Init();
			Doc = new Document(_PathName);
			var t = new Transaction(Doc, "Sheets");
			t.Start();
			Sheets = _SheetNumbers.Select(n => { var nSheet = ViewSheet.Create(Doc, ElementId.InvalidElementId); nSheet.SheetNumber = n; return nSheet; }).ToArray();
			t.Commit();
			var nUIApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application()) { ActiveUIDocument = new UIDocument(Doc) };
			// With no sheet numbers the active view is null.
			nUIApp.ActiveUIDocument.ActiveView = Sheets.FirstOrDefault();
			CommandData = new ExternalCommandData { Application = nUIApp };
		}

		public Document Doc { get; }
		public ViewSheet[] Sheets { get; }
		public ExternalCommandData CommandData { get; }

		/// <summary>
		/// Each call returns a new unique folder.
		/// </summary>
		public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ZenveRix.Tests", Guid.NewGuid().ToString())).FullName;

		/// <summary>
		/// Выполнение команды; текст окна сообщения, если оно было показано (окно закрывается таймером)
		/// </summary>
		public Result Run(IExternalCommand _Command, out string _MessageBoxText) {
			string nText = null;
			// A WinForms timer ticks only while a message loop runs, such as inside a modal
			// message box; each tick closes every open form. With several forms, the last one's
			// text wins, and a form without msgbox_text gives null.
			var nTimer = new Timer { Interval = 300 };
			nTimer.Tick += (s, e) => {
				foreach (Form nForm in Application.OpenForms.Cast<Form>().ToList()) {
					nText = (string)nForm.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(nForm);
					nForm.Close();
				}
			};
			nTimer.Start();
			string nMessage = string.Empty;
			Result nResult = _Command.Execute(CommandData, ref nMessage, new ElementSet());
			nTimer.Stop();
			_MessageBoxText = nText;
			return nResult;
		}

		/// <summary>
		/// Текст PDF (pdftotext из poppler-utils)
		/// </summary>
		public static string PdfText(string _PdfPath) {
			// pdftotext must be on PATH; the "-" argument sends text to standard output, read
			// fully before disposal.
			using (var nProcess = Process.Start(new ProcessStartInfo("pdftotext", $"\"{_PdfPath}\" -") { UseShellExecute = false, RedirectStandardOutput = true })) {
				return nProcess.StandardOutput.ReadToEnd();
			}
		}
	}
}
