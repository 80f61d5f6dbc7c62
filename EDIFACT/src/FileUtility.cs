using System.IO;

namespace EDIFACT
{
	public class FileUtility
	{
		/// <summary>
		/// Appends ".xml" when the file name has no extension, or when what follows its last dot
		/// holds a %...% macro: "orders.edi%I%" becomes "orders.edi%I%.xml".
		/// </summary>
		public static void CheckExt(ref string fileName)
		{
			string ext = Path.GetExtension(fileName);
			if (ext.Length == 0 || ext.IndexOf('%') < ext.LastIndexOf('%'))
			{
				fileName += ".xml";
			}
		}
	}
}
