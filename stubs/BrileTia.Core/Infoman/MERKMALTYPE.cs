// Stand-in for de.BrileTia.Infoman.DBA.MERKMALTYPE (the maker's framework, not available):
// the feature kinds of the Infoman system. Spellings from different versions are aliases of one value
// (MERKMAL1..8 are the numbered slots of the import formats: MM1 Hauptgruppe .. MM7 Groesse, MM8 Saison).
namespace de.BrileTia.Infoman.DBA
{
    public enum MERKMALTYPE
    {
        None = 0,
        HAUPTGRUPPE = 1, Hauptgruppe = HAUPTGRUPPE, Hauptgruppen = HAUPTGRUPPE, HG = HAUPTGRUPPE, Artikelgruppen = HAUPTGRUPPE,
        WARENGRUPPE = 2, Warengruppe = WARENGRUPPE, Produktgruppe = WARENGRUPPE, WG = WARENGRUPPE, WARENGRUPPENSCHLUESSEL = WARENGRUPPE,
        SERIE = 3, Serie = SERIE, SERIEN = SERIE, SerienNr = SERIE, MERKMALTYPE_SERIENMERKMAL = SERIE,
        LABEL = 4, Label = LABEL, LB = LABEL, LL = LABEL, MERKMALTYPE_LABEL = LABEL,
        MATERIAL = 5, MT = MATERIAL,
        FARBE = 6, Farbe = FARBE, FA = FARBE, COLOR = FARBE,
        GROESSE = 7, Groesse = GROESSE, GR = GROESSE, GROESSENSCHLUESSEL = GROESSE,
        SAISON = 8, Saison = SAISON,
        LIEFERANTFARBE = 9,
        AUSPRAEGUNG = 10, VARIATIONSMERKMAL = AUSPRAEGUNG, VARIATIONSMERKMALE = AUSPRAEGUNG,
        BESONDERHEIT = 11,
        MERKMAL1 = HAUPTGRUPPE, Merkmal1 = MERKMAL1,
        MERKMAL2 = WARENGRUPPE, Merkmal2 = MERKMAL2,
        MERKMAL3 = SERIE, Merkmal3 = MERKMAL3,
        MERKMAL4 = LABEL, Merkmal4 = MERKMAL4,
        MERKMAL5 = MATERIAL, Merkmal5 = MERKMAL5,
        MERKMAL6 = FARBE, Merkmal6 = MERKMAL6,
        MERKMAL7 = GROESSE, Merkmal7 = MERKMAL7,
        MERKMAL8 = SAISON, Merkmal8 = MERKMAL8,
        MERKMAL9 = 29, Merkmal9 = MERKMAL9,
        Merkmal10 = 30,
        Merkmal11 = 31,
        ARTIKELHAUPTGRUPPE = 41,
        ARTIKELWARENGRUPPE = 42,
        ARTIKELSERIE = 43,
        ARTIKELLABEL = 44,
        ARTIKELMATERIAL = 45,
        ARTIKELFARBE = 46,
        ARTIKELGROESSE = 47,
        Alphanummerisch = 101,
        Strings = 102,
        Zahl = 103,
        Ja_Nein = 104,
        _3_wertiger_Schalter = 105,
        Liste = 106,
        LongNummerisch = 107,
    }
}
