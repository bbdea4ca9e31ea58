// Stand-in for Revit, the host program (Autodesk), which is not on these machines: a console program that plays Revit's part
// for the add-in and no more. It reads the .addin manifest, loads the assembly it names, calls OnStartup, opens the document,
// creates its sheets, runs each named command as a pressed button does, and prints the sheets.
// RevitHost <manifest.addin> <document> <sheet numbers, comma-separated> [command class …]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ZenveRix;

internal static class Program {
	private static void Main(string[] _Args) {
		XElement nAddIn = XDocument.Load(_Args[0]).Root.Element("AddIn");
		Assembly nAssembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_Args[0])), (string)nAddIn.Element("Assembly")));
		Report("OnStartup", () => ((IExternalApplication)nAssembly.CreateInstance((string)nAddIn.Element("FullClassName"))).OnStartup(new UIControlledApplication()));

		var nApp = new Autodesk.Revit.ApplicationServices.Application();
		Document nDoc = nApp.OpenDocumentFile(_Args[1]);
		var t = new Transaction(nDoc, "Sheets");
		t.Start();
		ViewSheet[] nSheets = _Args[2].Split(',').Select(n => { var nSheet = ViewSheet.Create(nDoc, ElementId.InvalidElementId); nSheet.SheetNumber = n; return nSheet; }).ToArray();
		t.Commit();
		var nUIApp = new UIApplication(nApp) { ActiveUIDocument = new UIDocument(nDoc) { ActiveView = nSheets[0] } };

		foreach (string nClassName in _Args.Skip(3)) {
			Report(nClassName, () => {
				string nMessage = string.Empty;
				Result nResult = ((IExternalCommand)nAssembly.CreateInstance(nClassName)).Execute(new ExternalCommandData { Application = nUIApp }, ref nMessage, new ElementSet());
				return $"{nResult} {nMessage}";
			});
		}

		foreach (ViewSheet nSheet in nSheets) {
			Console.WriteLine($"Sheet {nSheet.SheetNumber}: " + (RevitEmbeddedFilesManager.HasEmbeddedFile(nSheet)
				? $"embedded {RevitEmbeddedFilesManager.GetSourceFile(nSheet)} ({RevitEmbeddedFilesManager.GetFileSize(nSheet)} bytes)" : "no embedded file"));
			foreach (Element nElement in new FilteredElementCollector(nDoc).Where(e => e.OwnerViewId.IntegerValue == nSheet.Id.IntegerValue)) {
				if (nElement is TextNote nNote) {
					Console.WriteLine($"  text note: {nNote.Text.Replace("\r\n", " / ")}");
				} else if (nElement is ImageInstance nImage) {
					Console.WriteLine($"  image: {nDoc.GetElement(nImage.GetTypeId()).Name}, {nImage.Width:0.00} x {nImage.Height:0.00} ft");
				}
			}
		}
	}

	/// Revit сообщает о надстройке, которая не запустилась, и продолжает работу
	private static void Report(string _What, Func<object> _Call) {
		try {
			Console.WriteLine($"{_What}: {_Call()}");
		} catch (Exception ex) {
			Console.WriteLine($"{_What}: {ex.GetBaseException().GetType().Name}: {ex.GetBaseException().Message}");
		}
	}
}
