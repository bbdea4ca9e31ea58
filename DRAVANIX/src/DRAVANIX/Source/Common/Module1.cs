/*
 * Revit add-in helpers that build text note types, lay out page images in a framed grid on a
 * sheet, split a PDF and render its pages to PNG files, merge PDFs, and read or write global
 * parameters. PdfToImages, CombinePDF and GetTempFolder all work under the same RevitDocManager
 * folder in the system temp path. PdfToImages fills its img subfolder and reports the total page
 * count; AddImages draws the image files it finds in a given folder. The text helpers reuse or
 * create a note type named after font, size and weight. The global parameter helpers start their
 * own transactions, so they must run while no transaction is open.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

internal partial class Module1
{
	/// <summary>
	/// Set to true only by SKPSoftEnableAutoActivation in this code; no code here ever resets it.
	/// </summary>
	internal static bool mAutoActivationEnabled;

	/// <summary>
	/// Проверка редакции Mini: ничего не проверяет
	/// </summary>
	internal static bool DummyCheck()
	{
		return true;
	}

	/// <summary>
	/// XOR with a fixed constant is its own inverse, so passing the result back in returns the
	/// original device code.
	/// </summary>
	internal static uint GetDeviceCodeKey(uint device_code)
	{
		return device_code ^ 1730350149u;
	}

	/// <summary>
	/// Works the same way as SetTextFontAndSize: it finds or creates the type, then switches the
	/// note to it.
	/// </summary>
	internal static void EnsureTextNoteType(Document doc, TextNote textNote, string strFont, double dSize, bool fBold)
	{
		// The type name encodes font, rounded size and weight, for example "TB-Arial-0.9-Bold", so
		// a later call with the same arguments finds and reuses that type.
		string typeName = "TB-" + strFont + "-" + Math.Round(dSize, 2).ToString();
		if (fBold)
		{
			typeName += "-Bold";
		}
		TextNoteType textNoteType = null;
		using (System.Collections.Generic.IEnumerator<Element> enumerator = new FilteredElementCollector(doc).OfClass(typeof(TextNoteType)).WhereElementIsElementType().GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				Element current = enumerator.Current;
				if (typeName != current.Name)
				{
					continue;
				}
				textNoteType = (TextNoteType)current;
				break;
			}
		}
		// A new type is made only when no type has the name; an existing match keeps its stored
		// size, font and bold values untouched.
		if (textNoteType == null)
		{
			textNoteType = (TextNoteType)textNote.TextNoteType.Duplicate(typeName);
			// Size is stored as the reciprocal of dSize times 3/32 in internal units: dSize 0.9
			// gives about 0.104, and dSize 0.3 gives 0.3125, so a smaller dSize gives larger text.
			textNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(1.0 / dSize * (3.0 / 32.0));
			textNoteType.get_Parameter(BuiltInParameter.TEXT_FONT).Set(strFont);
			Parameter parameter = textNoteType.get_Parameter(BuiltInParameter.TEXT_STYLE_BOLD);
			if (fBold)
			{
				parameter.Set(1);
			}
			else
			{
				parameter.Set(0);
			}
		}
		textNote.ChangeTypeId(textNoteType.Id);
	}

	internal static void SetTextFontAndSize(Document doc, TextNote textNote, string strFont, double dSize, bool fBold)
	{
		string typeName = "TB-" + strFont + "-" + Math.Round(dSize, 2).ToString();
		if (fBold)
		{
			typeName += "-Bold";
		}
		TextNoteType textNoteType = null;
		using (System.Collections.Generic.IEnumerator<Element> enumerator = new FilteredElementCollector(doc).OfClass(typeof(TextNoteType)).WhereElementIsElementType().GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				Element current = enumerator.Current;
				if (typeName != current.Name)
				{
					continue;
				}
				textNoteType = (TextNoteType)current;
				break;
			}
		}
		if (textNoteType == null)
		{
			textNoteType = (TextNoteType)textNote.TextNoteType.Duplicate(typeName);
			textNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(1.0 / dSize * (3.0 / 32.0));
			textNoteType.get_Parameter(BuiltInParameter.TEXT_FONT).Set(strFont);
			Parameter parameter = textNoteType.get_Parameter(BuiltInParameter.TEXT_STYLE_BOLD);
			if (fBold)
			{
				parameter.Set(1);
			}
			else
			{
				parameter.Set(0);
			}
		}
		textNote.ChangeTypeId(textNoteType.Id);
	}

	/// <summary>
	/// Puts a two-line bold heading on the sheet, then places each file in the folder in a
	/// row-major grid of _Columns by _Rows cells. Each image gets a rectangle of detail lines
	/// around it. The last cell holds a "+N" note instead of an image.
	/// </summary>
	internal static void AddImages(Document _Doc, ViewSheet _Sheet, string _ImagesFolder, int _Columns, int _Rows, int _Pages)
	{
		// These are the fallback cell sizes, and each image that reports a real size overwrites
		// them.
		double imageWidth = 0.9;
		double imageHeight = 1.3;
		TextNoteOptions textNoteOptions = new TextNoteOptions();
		textNoteOptions.HorizontalAlignment = HorizontalTextAlignment.Left;
		textNoteOptions.TypeId = _Doc.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);
		XYZ position = new XYZ(0.0, -0.2, 0.0);
		string headingText = Localizer.LOC("18") + "\r\n" + Localizer.LOC("19");
		TextNote textNote = TextNote.Create(_Doc, _Sheet.Id, new XYZ(0.0, 0.4, 0.0), headingText, textNoteOptions);
		SetTextFontAndSize(_Doc, textNote, "Arial", 0.9, true);
		if (!string.IsNullOrEmpty(_ImagesFolder))
		{
			int column = 0;
			int row = 0;
			// Start at int.MaxValue so the first frame sets the minimum for both the left edge and
			// the bottom edge.
			double left = int.MaxValue;
			double bottom = int.MaxValue;
			using (System.Collections.Generic.IEnumerator<string> enumerator = System.IO.Directory.EnumerateFiles(_ImagesFolder).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string current = enumerator.Current;
					// The last cell is kept for the count of pages left over. For example, with 3
					// columns, 2 rows and 10 pages, five images are drawn and the sixth cell shows
					// "+5", since 10 − 6 + 1 = 5.
					if (row == _Rows - 1 && column == _Columns - 1)
					{
						string text = $"+{_Pages - _Columns * _Rows + 1}";
						TextNote textNote2 = TextNote.Create(_Doc, _Sheet.Id, position, text, textNoteOptions);
						SetTextFontAndSize(_Doc, textNote2, "Arial", 0.3, true);
						break;
					}
					ImageType imageType = ImageType.Create(_Doc, new ImageTypeOptions(current));
					ImagePlacementOptions options = new ImagePlacementOptions(position, BoxPlacement.TopLeft);
					ImageInstance imageInstance = ImageInstance.Create(_Doc, _Sheet, imageType.Id, options);
					double width = imageInstance.Width;
					double height = imageInstance.Height;
					// An image that reports no size is forced to the previous image's size, or to
					// 0.9 by 1.3 if none came before, so the frame and grid spacing still work.
					if (width > 0.0 && height > 0.0)
					{
						imageWidth = width;
						imageHeight = height;
					}
					else
					{
						imageInstance.WidthScale = 1.0;
						imageInstance.HeightScale = 1.0;
						imageInstance.Width = imageWidth;
						imageInstance.Height = imageHeight;
					}
					XYZ topLeft = new XYZ(position.X, position.Y, 0.0);
					if (topLeft.X < left)
					{
						left = topLeft.X;
					}
					// The frame is 0.1 larger than the image in each direction. Moving the image
					// 0.05 right and down below centers it inside the frame.
					XYZ topRight = new XYZ(topLeft.X + imageWidth + 0.1, topLeft.Y, 0.0);
					XYZ bottomLeft = new XYZ(topLeft.X, topLeft.Y - 0.1 - imageHeight, 0.0);
					XYZ bottomRight = new XYZ(topRight.X, bottomLeft.Y, 0.0);
					if (bottomRight.Y < bottom)
					{
						bottom = bottomRight.Y;
					}
					_Doc.Create.NewDetailCurve(_Sheet, Line.CreateBound(topLeft, topRight));
					_Doc.Create.NewDetailCurve(_Sheet, Line.CreateBound(topLeft, bottomLeft));
					_Doc.Create.NewDetailCurve(_Sheet, Line.CreateBound(bottomRight, bottomLeft));
					_Doc.Create.NewDetailCurve(_Sheet, Line.CreateBound(bottomRight, topRight));
					column++;
					imageInstance.SetLocation(new XYZ(topLeft.X + 0.05, topLeft.Y - 0.05, 0.0), BoxPlacement.TopLeft);
					// A new row starts at the leftmost X seen so far and 0.1 below the lowest
					// frame bottom. Otherwise the next cell starts 0.1 to the right of this frame.
					if (column == _Columns)
					{
						column = 0;
						row++;
						position = new XYZ(left, bottom - 0.1, 0.0);
					}
					else
					{
						position = new XYZ(topRight.X + 0.1, topLeft.Y, 0.0);
					}
				}
			}
		}
	}

	/// <summary>
	/// Splits the PDF into three-page parts in pdf_parts, then renders pages from those parts to
	/// PNG files in img. It writes the total page count through the pointer.
	/// </summary>
	internal unsafe static string PdfToImages(string _PdfPath, int _PagesOnSheet, int* _PagesCount)
	{
		string path = Path.Combine(Path.GetTempPath(), "RevitDocManager");
		string path2 = Path.Combine(path, "pdf_parts");
		if (!Directory.Exists(path2))
		{
			Directory.CreateDirectory(path2);
		}
		// Import mode is needed so that PdfSharp can copy these pages into the other documents
		// with AddPage.
		PdfDocument pdfDocument = PdfSharp.Pdf.IO.PdfReader.Open(_PdfPath, PdfDocumentOpenMode.Import);
		int num = 0;
		int num2 = 0;
		PdfDocument pdfDocument2 = new PdfDocument();
		pdfDocument2.Version = pdfDocument.Version;
		System.Collections.Generic.IEnumerator<PdfPage> enumerator = pdfDocument.Pages.GetEnumerator();
		if (enumerator.MoveNext())
		{
			while (enumerator.Current != null)
			{
				pdfDocument2.AddPage(enumerator.Current);
				// num2 counts pages already in the part before this one. The part is saved when it
				// reaches three pages, so 7 pages give 001.pdf (pages 1–3), 002.pdf (pages 4–6),
				// and 003.pdf (page 7) from the block below.
				if (num2 == 2)
				{
					num++;
					string text = string.Empty;
					if (num < 10)
					{
						text = $"00{num}.pdf";
					}
					else if (num < 100)
					{
						text = $"0{num}.pdf";
					}
					else if (num < 1000)
					{
						text = $"{num}.pdf";
					}
					string outputDocumentName = Path.Combine(path2, text);
					pdfDocument2.Save(outputDocumentName);
					pdfDocument2 = new PdfDocument();
					pdfDocument2.Version = pdfDocument.Version;
					num2 = 0;
				}
				else
				{
					num2++;
				}
				if (!enumerator.MoveNext())
				{
					break;
				}
			}
			// Saves the remaining one or two pages as a final part.
			if (num2 != 0)
			{
				num++;
				string text2 = string.Empty;
				if (num < 10)
				{
					text2 = $"00{num}.pdf";
				}
				else if (num < 100)
				{
					text2 = $"0{num}.pdf";
				}
				else if (num < 1000)
				{
					text2 = $"{num}.pdf";
				}
				string outputDocumentName2 = Path.Combine(path2, text2);
				pdfDocument2.Save(outputDocumentName2);
			}
		}
		string imagesFolder = Path.Combine(path, "img");
		if (!Directory.Exists(imagesFolder))
		{
			Directory.CreateDirectory(imagesFolder);
		}
		// num3 counts every page in every part, including pages that are not rendered, so the
		// count written out is the full page count.
		int num3 = 0;
		using (System.Collections.Generic.IEnumerator<string> enumerator2 = Directory.EnumerateFiles(path2).GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				string current = enumerator2.Current;
				Spire.Pdf.PdfDocument pdfDocument3 = new Spire.Pdf.PdfDocument();
				pdfDocument3.LoadFromFile(current);
				int num4 = 0;
				while (num4 < pdfDocument3.Pages.Count)
				{
					num3++;
					// Only pages numbered below _PagesOnSheet become PNG files. With _PagesOnSheet
					// = 6 and 10 pages, the files 001.png to 005.png are written and the count is
					// 10, which matches the cells AddImages fills before its "+N" cell.
					if (num3 >= _PagesOnSheet)
					{
						num4++;
						continue;
					}
					string text4 = string.Empty;
					if (num3 < 10)
					{
						text4 = $"00{num3}.png";
					}
					else if (num3 < 100)
					{
						text4 = $"0{num3}.png";
					}
					else if (num3 < 1000)
					{
						text4 = $"{num3}.png";
					}
					string filename = Path.Combine(imagesFolder, text4);
					pdfDocument3.SaveAsImage(num4, Spire.Pdf.Graphics.PdfImageType.Bitmap).Save(filename, System.Drawing.Imaging.ImageFormat.Png);
					num4++;
				}
			}
		}
		*_PagesCount = num3;
		// Returns the img folder path; the count has already been written through the pointer.
		return imagesFolder;
	}

	/// <summary>
	/// Returns null when the document does not allow global parameters or when no parameter has
	/// this name.
	/// </summary>
	internal static GlobalParameter FindGlobalParameter(Document doc, string name)
	{
		if (GlobalParametersManager.AreGlobalParametersAllowed(doc))
		{
			GlobalParametersManager.GetAllGlobalParameters(doc);
			ElementId elementId = GlobalParametersManager.FindByName(doc, name);
			if (elementId != ElementId.InvalidElementId)
			{
				return (GlobalParameter)doc.GetElement(elementId);
			}
		}
		return null;
	}

	/// <summary>
	/// Returns null if global parameters are not allowed. It returns an existing parameter with the
	/// name, or creates one inside its own transaction.
	/// </summary>
	internal static GlobalParameter GetOrCreateGlobalParameter(Document doc, string name, ParameterType type)
	{
		if (!GlobalParametersManager.AreGlobalParametersAllowed(doc))
		{
			return null;
		}
		// A name that is not unique already belongs to a parameter, so that parameter is returned
		// instead of creating a duplicate.
		if (!GlobalParametersManager.IsUniqueName(doc, name))
		{
			ElementId id = GlobalParametersManager.FindByName(doc, name);
			return (GlobalParameter)doc.GetElement(id);
		}
		Transaction transaction = new Transaction(doc, "Create Global Parameter");
		transaction.Start();
		GlobalParameter result = GlobalParameter.Create(doc, name, type);
		transaction.Commit();
		return result;
	}

	/// <summary>
	/// Creates the parameter when it is missing, typed from the value, and then sets the value in a
	/// separate transaction.
	/// </summary>
	internal static void SetGlobalParameterValue(Document doc, string name, ParameterValue value)
	{
		GlobalParameter globalParameter = FindGlobalParameter(doc, name);
		if (globalParameter == null)
		{
			// The exact runtime type decides the parameter type: string maps to multiline text,
			// integer maps to Integer, and any other value type maps to Number.
			if (value.GetType() == typeof(StringParameterValue))
			{
				globalParameter = GetOrCreateGlobalParameter(doc, name, ParameterType.MultilineText);
			}
			else if (value.GetType() == typeof(IntegerParameterValue))
			{
				globalParameter = GetOrCreateGlobalParameter(doc, name, ParameterType.Integer);
			}
			else
			{
				globalParameter = GetOrCreateGlobalParameter(doc, name, ParameterType.Number);
			}
		}
		if (globalParameter == null)
		{
			return;
		}
		Transaction transaction = new Transaction(doc, "Set Global Parameter Value");
		transaction.Start();
		globalParameter.SetValue(value);
		transaction.Commit();
	}

	internal static string GetTempFolder()
	{
		string path = Path.Combine(Path.GetTempPath(), "RevitDocManager");
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}
		return path;
	}

	/// <summary>
	/// Временная папка, очищенная от файлов прошлого запуска
	/// </summary>
	internal static string GetEmptyTempFolder()
	{
		// GetTempFolder is called first so the folder exists, and Delete therefore does not fail
		// on a missing path. The second call recreates it empty.
		Directory.Delete(GetTempFolder(), true);
		return GetTempFolder();
	}

	/// <summary>
	/// Запуск LibreOffice (soffice из PATH) с ожиданием его завершения
	/// </summary>
	internal static void RunLibreOffice(string _Arguments)
	{
		// Blocks the calling thread until the soffice process exits.
		using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("soffice", _Arguments) { UseShellExecute = false }))
		{
			process.WaitForExit();
		}
	}

	/// <summary>
	/// Appends every page of every PDF under the temp pdf folder and its subfolders into one file.
	/// If that folder is missing, nothing is written.
	/// </summary>
	internal static void CombinePDF(string _OutputPath)
	{
		string pdfFolder = Path.Combine(Path.GetTempPath(), "RevitDocManager", "pdf");
		if (!Directory.Exists(pdfFolder))
		{
			return;
		}
		PdfDocument combinedDocument = new PdfDocument();
		using (System.Collections.Generic.IEnumerator<string> enumerator = Directory.EnumerateFiles(pdfFolder, "*.pdf", SearchOption.AllDirectories).GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				PdfDocument partDocument = PdfSharp.Pdf.IO.PdfReader.Open(enumerator.Current, PdfDocumentOpenMode.Import);
				// The output ends up with the PDF version of the last file read.
				combinedDocument.Version = partDocument.Version;
				System.Collections.Generic.IEnumerator<PdfPage> enumerator2 = partDocument.Pages.GetEnumerator();
				while (enumerator2.MoveNext() && enumerator2.Current != null)
				{
					combinedDocument.AddPage(enumerator2.Current);
				}
			}
		}
		combinedDocument.Save(_OutputPath);
	}

	internal static int GetProgramCode365()
	{
		return 15;
	}

	internal static int GetProgramCode30()
	{
		return 16;
	}

	/// <summary>
	/// Loads the image from a file stream opened on _IconPath.
	/// </summary>
	internal static BitmapImage GetIcon(string _IconPath)
	{
		BitmapImage bitmapImage = new BitmapImage();
		bitmapImage.BeginInit();
		bitmapImage.StreamSource = File.OpenRead(_IconPath);
		bitmapImage.EndInit();
		return bitmapImage;
	}

	internal static void SKPSoftEnableAutoActivation()
	{
		mAutoActivationEnabled = true;
	}
}
