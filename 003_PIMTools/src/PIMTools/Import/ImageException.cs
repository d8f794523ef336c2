/*
 * Image import error wrapping a message and inner exception.
 */
using System;

namespace de.BrileTia.PIM.Tools.Import
{
	class ImageException : Exception
    {
		public ImageException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
