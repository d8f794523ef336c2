namespace de.BrileTia.PIM.Objects
{
    /// <summary>Wofür ein <see cref="Lieferantenkontakt"/> zuständig ist.</summary>
    public enum Kontaktkategorie
    {
        Allgemein = 0,

        /// <summary>Ansprechpartner nach der Produktsicherheitsverordnung (GPSR).</summary>
        GPSR = 1,
    }
}
