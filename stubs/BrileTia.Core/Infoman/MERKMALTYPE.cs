// Stand-in for de.BrileTia.Infoman.DBA.MERKMALTYPE (the maker's framework, not available):
// the feature kinds of the Infoman system. Spellings from different versions are aliases of one value
// (MERKMAL1..11 are the numbered slots of the import formats: MM1 Hauptgruppe .. MM7 Groesse, MM8 Saison, MM9 ..;
// the Infoman value kinds Alphanummerisch..LongNummerisch take the values 0..6). All values lie in 0..11, as MerkmalTypeMap indexes them.
namespace de.BrileTia.Infoman.DBA
{
    public enum MERKMALTYPE
    {
        None = 0,
        HAUPTGRUPPE = 1, Hauptgruppe = HAUPTGRUPPE, Hauptgruppen = HAUPTGRUPPE, HG = HAUPTGRUPPE, Artikelgruppen = HAUPTGRUPPE,
        WARENGRUPPE = 2, Warengruppe = WARENGRUPPE, Produktgruppe = WARENGRUPPE, WG = WARENGRUPPE, WARENGRUPPENSCHLUESSEL = WARENGRUPPE,
        SERIE = 3, Serie = SERIE, LB = SERIE, SERIEN = SERIE, SerienNr = SERIE, MERKMALTYPE_SERIENMERKMAL = SERIE,
        LABEL = 4, Label = LABEL, LL = LABEL, MERKMALTYPE_LABEL = LABEL,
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
        MERKMAL9 = LIEFERANTFARBE, Merkmal9 = MERKMAL9,
        Merkmal10 = AUSPRAEGUNG,
        Merkmal11 = BESONDERHEIT,
        ARTIKELHAUPTGRUPPE = HAUPTGRUPPE,
        ARTIKELWARENGRUPPE = WARENGRUPPE,
        ARTIKELSERIE = SERIE,
        ARTIKELLABEL = LABEL,
        ARTIKELMATERIAL = MATERIAL,
        ARTIKELFARBE = FARBE,
        ARTIKELGROESSE = GROESSE,
        Alphanummerisch = 0,
        Strings = 1,
        Zahl = 2,
        Ja_Nein = 3,
        _3_wertiger_Schalter = 4,
        Liste = 5,
        LongNummerisch = 6,
    }
}
