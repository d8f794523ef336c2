/*
 * Turns description placeholders into text-producing blocks by looking up their type in a table of
 * callbacks that each read one article and return a string. The first read of Actions fills the
 * table through AddFunctions and stores a read-only copy with upper-cased keys. GetBlock
 * upper-cases the placeholder type before looking it up, so letter case in placeholder names does
 * not matter. Most callbacks return an article property. The feature and supplier callbacks query
 * the database and format a short and a long text according to a format option taken from the
 * placeholder parameters.
 */
using de.BrileTia.Core;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI.Controls;
using de.BrileTia.UI.WPF;
using de.BrileTia.UI.WPF.Objects;
using de.BrileTia.UI;
using BaseDB = de.BrileTia.Data.MySqlConnector.MySqlHandler;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;



namespace de.BrileTia.PIM.Editor.Beschreibung
{
    static class BeschreibungsFunctionFieldBlockFunctionLUT
    {
        /// <summary>
        /// Null until Actions is first read; after that the same dictionary is returned on every
        /// read.
        /// </summary>
        private static ReadOnlyDictionary<string, Element> _Actions;
        public static ReadOnlyDictionary<string, Element> Actions
        {
            get
            {
                if (_Actions == null)
                {
                    var dic = new Dictionary<string, Element>();
                    AddFunctions(dic);
                    // Keys are upper-cased here because GetBlock looks up the upper-cased type, so
                    // "Breite" is stored as "BREITE" and matches "breite" or "BREITE".
                    _Actions = ToReadOnlyDicAndUpperKeys(dic);
                }
                return _Actions;
            }
        }

        /// <summary>
        /// The block gets the placeholder's own parameter strings, not Element.Parameters, which
        /// only list the allowed choices. An unknown type throws KeyNotFoundException with a
        /// localized message.
        /// </summary>
        public static BeschreibungsFunctionFieldBlock GetBlock(DescriptionGeneratorTextPlaceholderElement element)
        {
            string type = element.Type.ToUpper();

            if (Actions.TryGetValue(type, out Element foundElement))
            {
                return new BeschreibungsFunctionFieldBlock(foundElement.Callback, element.Parameters);
            }
            else
            {
                throw new KeyNotFoundException(AppEx.AppFindString("typeXnotFound", type));
            }
        }
        /// <summary>
        /// Simple entries ignore the parameter list and the id. Nullable values pass through ?. and
        /// come back as null when unset. Dictionary.Add throws on a repeated key, and so does the
        /// upper-casing copy if two keys differ only in case.
        /// </summary>
        private static void AddFunctions(Dictionary<string, Element> dic)
        {
            dic.Add("Abmessungen", new Element((Artikel a, List<String> l, Int64? p) => { return a.Abmessungen; }));
            dic.Add("AlternativName", new Element((Artikel a, List<String> l, Int64? p) => { return a.AlternativName; }));
            dic.Add("Artikelkennung", new Element((Artikel a, List<String> l, Int64? p) => { return a.Artikelkennung; }));
            dic.Add("Breite", new Element((Artikel a, List<String> l, Int64? p) => { return a.Breite?.ToString(); }));
            dic.Add("EK", new Element((Artikel a, List<String> l, Int64? p) => { return a.EK.ToString(); }));
            dic.Add("EKDouble", new Element((Artikel a, List<String> l, Int64? p) => { return a.EKDouble.ToString(); }));
            dic.Add("Gewicht", new Element((Artikel a, List<String> l, Int64? p) => { return a.Gewicht?.ToString(); }));
            dic.Add("GroesseLaptopFach", new Element((Artikel a, List<String> l, Int64? p) => { return a.GroesseLaptopFach; }));
            dic.Add("Hoehe", new Element((Artikel a, List<String> l, Int64? p) => { return a.Hoehe?.ToString(); }));
            dic.Add("Name", new Element((Artikel a, List<String> l, Int64? p) => { return a.Name; }));
            dic.Add("Tiefe", new Element((Artikel a, List<String> l, Int64? p) => { return a.Tiefe?.ToString(); }));
            dic.Add("Tiefe2", new Element((Artikel a, List<String> l, Int64? p) => { return a.Tiefe2?.ToString(); }));
            dic.Add("VK", new Element((Artikel a, List<String> l, Int64? p) => { return a.VK.ToString(); }));
            dic.Add("VKDouble", new Element((Artikel a, List<String> l, Int64? p) => { return a.VKDouble.ToString(); }));
            dic.Add("Volumen", new Element((Artikel a, List<String> l, Int64? p) => { return a.Volumen?.ToString(); }));
            dic.Add("Volumen2", new Element((Artikel a, List<String> l, Int64? p) => { return a.Volumen2?.ToString(); }));
            dic.Add("Zusatztext", new Element((Artikel a, List<String> l, Int64? p) => { return a.Zusatztext; }));

            // The key is a localized resource string, so the placeholder name depends on the
            // resource text. The two parameter collections describe slots 0 (feature type) and 1
            // (format) that MerkmalFunc reads.
            dic.Add(AppEx.AppFindString("productFeature"), new Element(MerkmalFunc,
                GetParamCollectionMERKMALTYPE(),
                ParamCollection.FromEnum<MMToStringOptions>("Format")));

            // Declares only the format slot, which LieferantFunc reads at index 0.
            dic.Add(AppEx.AppFindString("supplier"), new Element(LieferantFunc,
                 ParamCollection.FromEnum<MMToStringOptions>("Format")));
        }
        /// <summary>
        /// For a required parameter: a missing slot throws here, and an unparsable value already
        /// throws inside TryGetEnum.
        /// </summary>
        private static T GetEnum<T>(List<string> strs, int index)
            where T : struct
        {
            if(!TryGetEnum<T>(strs, index, out T result))
                throw new Exception(AppEx.AppFindString("canNoConvertXPossibleValuesY", index, String.Join(" | ", Enum.GetNames(typeof(T)))));

            return result;
        }
        /// <summary>
        /// A missing slot yields defaultValue, but a present value that cannot be parsed still
        /// throws from TryGetEnum.
        /// </summary>
        private static T GetEnumOrDefault<T>(List<string> strs, int index, T defaultValue = default)
            where T : struct
        {
            if (TryGetEnum(strs, index, out T value))
                return value;
            return defaultValue;
        }
        private static ParamCollection GetParamCollectionMERKMALTYPE()
        {
            return 
                ParamCollection.FromValues(AppEx.AppFindString("type"),
                 MERKMALTYPE.Merkmal1,
                 MERKMALTYPE.Merkmal2,
                 MERKMALTYPE.Merkmal3,
                 MERKMALTYPE.Merkmal4,
                 MERKMALTYPE.Merkmal5,
                 MERKMALTYPE.Merkmal6,
                 MERKMALTYPE.Merkmal7,
                 MERKMALTYPE.Merkmal8,
                 MERKMALTYPE.Merkmal9,
                 MERKMALTYPE.Merkmal10,
                 MERKMALTYPE.Merkmal11);
        }
        /// <summary>
        /// Ignores landID and looks up the supplier whose ID equals the article's LieferantID. It
        /// returns null when no supplier row maps. With no parameters the format defaults to
        /// KurztextLangtext, giving the shortcut and the description joined by a space.
        /// </summary>
        private static string LieferantFunc(Artikel artikel, List<string> parameter, Int64? landID)
        {
            var mmOptions = GetEnumOrDefault(parameter, 0, MMToStringOptions.KurztextLangtext);

            var lieferant = BaseDB.SqlExecuteMapSingle<Lieferant>(
                new SelectBuilder
                {
                    Fields = TableName.FromMappableObject<Lieferant>(),
                    From = TableName.FromMappableObject<Lieferant>(),
                    Where = FieldValueComparer.FromMappableObject<Lieferant>(
                        nameof(Lieferant.ID), Operator.Equal, artikel.LieferantID)
                });

            if (lieferant == null)
                return null;

            return MMToString(mmOptions, lieferant.ShortCutIM32, lieferant.Description);
        }
        /// <summary>
        /// Parameter 0 is required and names the feature slot, for example "Merkmal3". The settings
        /// map that slot to a feature type ID, and an unmapped slot throws.
        /// </summary>
        private static string MerkmalFunc(Artikel art, List<String> param, Int64? land)
        {
            var merkmalType = GetEnum<MERKMALTYPE>(param, 0);
            MMToStringOptions mmOptions = GetEnumOrDefault(param, 1, MMToStringOptions.KurztextLangtext);

            var merkmalZuweisung = App.CurrentSettings.GetMerkmalZuweisung(merkmalType);

            if (merkmalZuweisung?.TypeID == null)
            {
                throw new Exception(AppEx.AppFindString("productFeatureXNotAssigned", merkmalType));
            }

            // An inner join of article features to features, filtered in the following AndWhere by
            // the mapped type ID and the article ID, returns that article's feature of that type.
            var query = new SelectBuilder
            {
                Fields = TableName.FromMappableObject<Merkmal>(),
                From = JoinBuilder.FromMappableRelation<ArtikelMerkmal, Merkmal>(Join.Inner)
            };
            query.Where = new AndWhere
            {
                FieldValueComparer.FromMappableObject<Merkmal>(
                        nameof(Merkmal.MerkmalTypeID), Operator.Equal, merkmalZuweisung.TypeID),
            FieldValueComparer.FromMappableObject<ArtikelMerkmal>(
                        nameof(ArtikelMerkmal.ForeignKey), Operator.Equal, art.ID),
            };

            // The name string is added to the query through AddPimStringSelect together with the
            // land id. A missing row yields null rather than an exception.
            var merkmal = BaseDB.SqlExecuteMapSingle<Merkmal>(
                query.AddPimStringSelect<Merkmal>(
                    nameof(Merkmal.StringSetID), nameof(Merkmal.NameString), land));

            if (merkmal == null)
                return null;

            return MMToString(mmOptions, merkmal.ShortCutIM32, merkmal.NameString);
        }
        /// <summary>
        /// Example with kurztext "AB" and langtext "Alpha": Kurztext gives "AB", KurztextLangtext
        /// gives "AB Alpha", and LangtextKlammerKurztext gives "Alpha (AB)". A null part
        /// concatenates as empty, so a null kurztext gives " Alpha".
        /// </summary>
        private static string MMToString(MMToStringOptions options, string kurztext, string langtext)
        {
            switch (options)
            {
                case MMToStringOptions.Kurztext:
                    return kurztext;
                case MMToStringOptions.Langtext:
                    return langtext;
                case MMToStringOptions.KurztextLangtext:
                    return kurztext + " " + langtext;
                case MMToStringOptions.LangtextKlammerKurztext:
                    return langtext + " (" + kurztext + ")";
                default:
                    // Reached only by numeric values outside the four names, which Enum.TryParse
                    // accepts, for example "7".
                    throw new InvalidOperationException(options.ToString());
            }
        }
        private static ReadOnlyDictionary<string, Element> ToReadOnlyDicAndUpperKeys(Dictionary<string, Element> dic)
        {
            var newDic = new Dictionary<string, Element>();

            foreach (var item in dic)
                newDic.Add(item.Key.ToUpper(), item.Value);

            return new ReadOnlyDictionary<string, Element>(newDic);
        }
        /// <summary>
        /// Returns false with default when TryGet yields no string at index, and throws when a
        /// string exists but does not parse. Enum.TryParse here is case-sensitive, so "kurztext"
        /// throws while "Kurztext" parses.
        /// </summary>
        private static bool TryGetEnum<T>(List<string> strs, int index, out T value)
            where T : struct
        {
            if (!strs.TryGet(index, out string str))
            {
                value = default;
                return false;
            }

            if (!Enum.TryParse(str, out value))
            {
                throw new Exception(AppEx.AppFindString("ValueXInvalidPossibleValuesY", str, String.Join(" | ", Enum.GetNames(typeof(T)))));
            }
            return true;
        }

        /// <summary>
        /// Pairs a callback with the parameter slots it offers. Through the single-argument
        /// constructor Parameters stays null, as it does for all the simple property entries.
        /// </summary>
        public class Element
        {
            public Element(BeschreibungsFunctionFieldBlock.Callback callback)
                : this(callback, null)
            {
            }
            public Element(BeschreibungsFunctionFieldBlock.Callback callback, params ParamCollection[] param)
            {
                this.Callback = callback;
                if (param != null)
                {
                    this.Parameters = new List<ParamCollection>(param);
                }
            }

            public BeschreibungsFunctionFieldBlock.Callback Callback { get; }
            public List<ParamCollection> Parameters { get; }
        }
        /// <summary>
        /// A named list of allowed values for one parameter slot, stored as strings.
        /// </summary>
        public class ParamCollection : Collection<string>
        {
            public ParamCollection(string name)
            {
                Name = name;
            }

            public string Name { get; }
            public static ParamCollection FromEnum<T>(string name)
                where T : struct
            {
                var paramCollection = new ParamCollection(name);
                // Enum.GetValues returns members ordered by their underlying values, so the list
                // follows the declaration order here.
                foreach (var item in Enum.GetValues(typeof(T)))
                {
                    paramCollection.Add(item.ToString());
                }
                return paramCollection;
            }
            public static ParamCollection FromValues(string name, params object[] param)
            {
                var paramCollection = new ParamCollection(name);
                foreach (var item in param)
                {
                    paramCollection.Add(item.ToString());
                }
                return paramCollection;
            }

        }
        /// <summary>
        /// Declaration order also fixes the numeric values 0 to 3, which Enum.TryParse accepts in
        /// place of the names.
        /// </summary>
        public enum MMToStringOptions
        {
            Kurztext,
            Langtext,
            KurztextLangtext,
            LangtextKlammerKurztext,
        }
    }
}
