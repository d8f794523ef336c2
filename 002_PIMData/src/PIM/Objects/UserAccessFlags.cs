/*
 * Bit values for User.EditorAccessFlags. Each Description attribute gives its flag a readable
 * label, and the value 3 sets both flags.
 */
using System;
using System.ComponentModel;

namespace de.BrileTia.PIM.Objects
{
    [Flags]
    public enum UserAccessFlags
    {
        [Description("Lieferanten, Serien und Produkte anlegen")]
        EditorSupplierSerieProduct = 1,

        [Description("Geschützte Bilder ansehen")]
        CanViewSecuredImages = 2,
    }
}
