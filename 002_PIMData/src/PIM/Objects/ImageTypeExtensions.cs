/*
 * Maps between file names, the ImageType enum and its strings: a file-dialog filter, the extension
 * and the MIME type. Only JPEG is known; other enum values throw ArgumentOutOfRangeException.
 */
using System;
using System.IO;

namespace de.BrileTia.PIM.Objects
{
    public static class ImageTypeExtensions
    {
        /// <summary>Filter für Datei-Dialoge mit allen Bildtypen.</summary>
        public static string FileDialogFilter()
        {
            // Uses the label|patterns form with ; between patterns, listing both .jpg and .jpeg.
            return "Bilder|*.jpg;*.jpeg";
        }

        /// <summary>Der Bildtyp einer Datei nach ihrer Endung, null wenn kein bekannter.</summary>
        public static ImageType? FindType(this string path)
        {
            // The extension includes the dot, and the case-insensitive match makes photo.JPEG give
            // JPEG while photo.png gives null.
            var ext = Path.GetExtension(path);
            if (string.Equals(ext, ".jpg", StringComparison.OrdinalIgnoreCase) || string.Equals(ext, ".jpeg", StringComparison.OrdinalIgnoreCase))
            {
                return ImageType.JPEG;
            }
            return null;
        }

        /// <summary>Die Dateiendung mit Punkt (".jpg").</summary>
        public static string GetFileExtension(this ImageType type)
        {
            switch (type)
            {
                case ImageType.JPEG:
                    // A file recognised by .jpeg still maps back to .jpg here.
                    return ".jpg";
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public static string GetMimeType(this ImageType type)
        {
            switch (type)
            {
                case ImageType.JPEG:
                    return "image/jpeg";
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
