/*
 * Import error for values seen before, built by two factory methods with German messages: one for
 * a field value repeated within one file, one for a GTIN already used on another variation.
 */
using System;

namespace de.BrileTia.PIM.Tools.Import
{
	class DuplicateException : Exception
    {
		private DuplicateException(string message, Exception innerException) : base(message, innerException)
		{
		}
		public static DuplicateException DuplicateField(string field,object value)
        {
			return new DuplicateException(string.Format("Der wert {0} des Feldes {1} wurde bereits aus dieser Datei importiert!", value, field), null);
        }
		public static DuplicateException DuplicateGTIN(long gtin, string sku, Exception innerException)
		{
			return new DuplicateException(string.Format("Die GTIN {0} wurde bereits für die Variation SKU={1} auf einem anderen Lieferanten verwendet. Diese Variation konnte nicht gelöscht werden!", gtin, sku), innerException);
		}
	}
}
