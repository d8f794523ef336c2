/*
 * Exception thrown when an article variation cannot be created because no article was given or
 * found; its fixed German message says exactly that.
 */
using System;

namespace de.BrileTia.PIM.Tools.Import
{
    internal class ArtikelVariationCanNotBeCreatedWithoutProductException : Exception
    {
        public ArtikelVariationCanNotBeCreatedWithoutProductException()
            : base("Es kann keine Artikelvariation erstellt werden, da kein Artikel angegeben oder gefunden wurde!")
        {
        }
    }
}
