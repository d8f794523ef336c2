/*
 * Import error whose German message names the empty field.
 */
using System;

namespace de.BrileTia.PIM.Tools.Import
{
	class FieldEmptyException : Exception
	{
		public FieldEmptyException(string fieldname) : base("Feld " + fieldname +" ist leer! Kann neuen Antrag nicht anlegen!")
		{
		}
	}
}
