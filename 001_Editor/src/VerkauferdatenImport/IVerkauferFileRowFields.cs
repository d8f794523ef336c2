namespace de.BrileTia.PIM.Editor.VerkauferdatenImport
{
    /// <summary>
    /// The fields of a seller file row: as strings (<see cref="DB.VerkauferFileRow"/>) or grouped per GTIN (<see cref="VerkauferGTINVariations"/>).
    /// </summary>
    interface IVerkauferFileRowFields<T>
    {
        T ArtikelName { get; }
        T Lieferantenfarbe { get; }
        T MM1KT { get; }
        T MM1LT { get; }
        T MM2KT { get; }
        T MM2LT { get; }
        T MM3KT { get; }
        T MM3LT { get; }
        T MM4KT { get; }
        T MM4LT { get; }
        T MM5KT { get; }
        T MM5LT { get; }
        T MM6KT { get; }
        T MM6LT { get; }
        T MM7KT { get; }
        T MM7LT { get; }
        T MM8KT { get; }
        T MM8LT { get; }
        T MM9KT { get; }
        T MM9LT { get; }
        T Zusatztext { get; }
    }
}
