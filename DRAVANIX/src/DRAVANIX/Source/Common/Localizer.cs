using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Локализация: тексты из файла lang.text рядом со сборкой, строки «ключ=текст» в UTF-8
/// </summary>
internal static class Localizer
{
	private static Dictionary<string, string> m_Texts = new Dictionary<string, string>();

	/// <summary>
	/// Чтение lang.text; false, если файла нет
	/// </summary>
	internal static bool Init()
	{
		string path = Path.Combine(Path.GetDirectoryName(typeof(Localizer).Assembly.Location), "lang.text");
		if (!File.Exists(path))
		{
			return false;
		}
		foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
		{
			int separator = line.IndexOf('=');
			// A line with no '=' or starting with '=' is skipped; a later line with the same key
			// overwrites the earlier one, and the text keeps any further '=' signs.
			if (separator > 0)
			{
				m_Texts[line.Substring(0, separator)] = line.Substring(separator + 1);
			}
		}
		return true;
	}

	/// <summary>
	/// Текст по ключу; ключ, если текста нет
	/// </summary>
	internal static string LOC(string _Key)
	{
		return m_Texts.TryGetValue(_Key, out string text) ? text : _Key;
	}
}
