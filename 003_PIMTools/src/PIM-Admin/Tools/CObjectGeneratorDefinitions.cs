/*
 * Defines the static tables that drive generation of C and C++ code from .NET types: type-name
 * mappings, extra include file names, the model types to emit and descriptions of REST endpoints
 * with their query parameters. TypeMap is the single source for the two lookups. The static
 * constructor turns TypeMap into CTypeMap, which skips entries flagged as C++-only, and
 * CPPTypeMap, which keeps every entry. When a .NET type appears twice, the later entry wins in
 * whichever lookup includes it. UrlGenerators builds each controller description with a collection
 * initializer and exposes the list sorted by controller name.
 */
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Objects.Rest;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace de.BrileTia.PIM.Tools.CObjectGenerator
{
    static class CObjectGeneratorDefinitions
    {
        public sealed class ReadOnlyTypeMapEntryCollection : ReadOnlyCollection<TypeMapEntry>
        {
            public ReadOnlyTypeMapEntryCollection(IList<TypeMapEntry> list) : base(list)
            {
            }

            /// <summary>
            /// Builds a fresh dictionary on each call and wraps it. For a repeated .NET type the
            /// last qualifying entry wins. For example, bool maps to "BOOL" when includeCPPTypes is
            /// false, but to "bool" when it is true, because the later C++ entry overwrites the
            /// earlier one.
            /// </summary>
            public ReadOnlyDictionary<Type, string> ToLookup(bool includeCPPTypes)
            {
                Dictionary<Type, string> d = new Dictionary<Type, string>();
                foreach (TypeMapEntry e in this)
                {
                    if (includeCPPTypes || !e.IsCppType)
                    {
                        // The update branch is what gives last-entry-wins behaviour; calling Add
                        // alone would throw on the second bool or string entry.
                        if (!d.ContainsKey(e.DotNetType))
                            d.Add(e.DotNetType, e.CCPPType);
                        else
                            d[e.DotNetType] = e.CCPPType;
                    }
                }

                return new ReadOnlyDictionary<Type, string>(d);
            }
        }

        /// <summary>
        /// Flag values are distinct powers of two, so the combined members and any OR of flags can
        /// be tested one at a time with HasFlag in RestApiControllerInfo.
        /// </summary>
        [Flags]
        public enum RestApiGlobalParams
        {
            None = 0,
            StringSearch = 2,
            LangSearch = 4,
            ExtendedStringSearch = StringSearch | LangSearch,
            Page = 8,
            PageSize = 16,
            PageAndPageSize = Page | PageSize,
            Rating = 32,
        }

        /// <summary>
        /// Implementing IEnumerable together with a public Add method is what lets UrlGenerators
        /// append endpoint-specific parameters with collection initializer braces.
        /// </summary>
        [DebuggerDisplay("{ControllerName,nq}; {Type?.Name}; {Params}")]
        public class RestApiControllerInfo : IEnumerable<RestApiParamInfo>
        {
            public RestApiControllerInfo(string controllerName, Type type, RestApiGlobalParams globalParams = RestApiGlobalParams.None, string comment = null)
            {
                ControllerName = controllerName;
                Type = type;
                // Each global parameter is inserted at index 0, so the checks run in reverse of
                // the final order. With all flags set, the list becomes page, pageSize, search,
                // lang, rating. Initializer entries are added only after the constructor returns,
                // so they always follow these.
                Params = new List<RestApiParamInfo>();
                {
                    if (globalParams.HasFlag(RestApiGlobalParams.Rating))
                        Params.Insert(0, new RestApiParamInfo("rating", null, "Legt die minimale Bewertung für das Ergebnis fest."));

                    if (globalParams.HasFlag(RestApiGlobalParams.LangSearch))
                        Params.Insert(0, new RestApiParamInfo("lang", null, "Suche in dieser Sprache ausführen."));

                    if (globalParams.HasFlag(RestApiGlobalParams.StringSearch))
                        Params.Insert(0, new RestApiParamInfo("search", null, "String, nach welchem gesucht werden soll."));

                    if (globalParams.HasFlag(RestApiGlobalParams.PageSize))
                        Params.Insert(0, new RestApiParamInfo("pageSize", typeof(int), "Maximale Anzahl an Items für eine Seite."));

                    if (globalParams.HasFlag(RestApiGlobalParams.Page))
                        Params.Insert(0, new RestApiParamInfo("page", typeof(int), "Offset für die abzurufende Seite."));
                }

                Comment = comment;
            }

            public string Comment { get; }
            public string ControllerName { get; }
            public List<RestApiParamInfo> Params { get; }
            public Type Type { get; }
            /// <summary>
            /// The whole controller name is lower-cased, including any path part; for example,
            /// "Pictures/Detailed" becomes "api/v1/pictures/detailed". A null controller name
            /// throws here, not in the constructor.
            /// </summary>
            public string URL => "api/v1/" + ControllerName.ToLower();

            public void Add(RestApiParamInfo param)
            {
                Params.Add(param);
            }

            public IEnumerator<RestApiParamInfo> GetEnumerator()
            {
                return Params.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return Params.GetEnumerator();
            }
        }

        [DebuggerDisplay("{Name,nq} {Type} {Comment}")]
        public class RestApiParamInfo
        {
            /// <summary>
            /// Name is mandatory. A missing type falls back to string, so parameters given only by
            /// name are treated as string values.
            /// </summary>
            public RestApiParamInfo(string name, Type type = null, string comment = null)
            {
                Name = name ?? throw new ArgumentNullException(nameof(name));
                Type = type ?? typeof(string);
                Comment = comment;
            }

            public string Comment { get; }
            public string Name { get; }
            public Type Type { get; }

            /// <summary>
            /// Lets a bare string literal in a controller's initializer stand for a string-typed
            /// parameter with no comment, as with "manufacturer" in GetProduct.
            /// </summary>
            public static implicit operator RestApiParamInfo(string str)
            {
                return new RestApiParamInfo(str, null, null);
            }
        }

        /// <summary>
        /// IsCppType marks an entry that belongs only in the C++ lookup; entries with false appear
        /// in both lookups.
        /// </summary>
        [DebuggerDisplay("{DotNetType.Name} => {CCPPType} (C++: {IsCppType})")]
        public sealed class TypeMapEntry
        {
            public TypeMapEntry(Type dotNetType, string cCppType, bool isCppType)
            {
                DotNetType = dotNetType;
                CCPPType = cCppType;
                IsCppType = isCppType;
            }

            public string CCPPType { get; }

            public Type DotNetType { get; }

            public bool IsCppType { get; }
        }

        public sealed class TypeMapEntryCollection : Collection<TypeMapEntry>
        {
            /// <summary>
            /// This three-argument Add overload is what the { type, name, flag } triples in
            /// TypeMap's initializer bind to.
            /// </summary>
            public void Add(Type dotNetType, string cCppType, bool isCppType) => Add(new TypeMapEntry(dotNetType, cCppType, isCppType));
            /// <summary>
            /// The read-only wrapper is a view over this same collection, not a copy.
            /// </summary>
            public ReadOnlyTypeMapEntryCollection AsReadOnly() => new ReadOnlyTypeMapEntryCollection(this);
        }

        public static readonly IEnumerable<string> AdditionalLocalIncludeFiles = new string[]
                {
                    "WebReceiver.hpp",
                    "SerializationHelper.hpp",
                    "URLGeneratorHelper.hpp",
                    "AnreicherungStructsHelper.hpp",
                    "Json.hpp"
                };

        /// <summary>
        /// Assigned only by the static constructor, once TypeMap is available.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<Type, string> CPPTypeMap;

        public static readonly System.Collections.ObjectModel.ReadOnlyDictionary<Type, string> CTypeMap;

        public static readonly IEnumerable<Type> GetResponseAdditionalTypesToGenerate = new Type[] { typeof(string) };

        /// <summary>
        /// Entry order matters, because ToLookup keeps the last match per type. The C++-only bool
        /// and string entries come last, so they replace "BOOL" and "char" only in CPPTypeMap.
        /// Several .NET types (char, string, byte) map to the same "char" name.
        /// </summary>
        public static readonly ReadOnlyTypeMapEntryCollection TypeMap = new TypeMapEntryCollection
                {
                    { typeof(int), "__int32", false },
                    { typeof(long), "__int64", false },
                    { typeof(short), "__int16", false },
                    { typeof(uint), "unsigned __int32", false },
                    { typeof(ulong), "unsigned __int64", false },
                    { typeof(ushort), "unsigned __int16", false },
                    { typeof(double), "double", false },
                    { typeof(float), "float", false },
                    { typeof(char), "char", false },
                    { typeof(bool), "BOOL", false },
                    { typeof(string), "char", false },
                    { typeof(byte), "char", false },
                    { typeof(DateTime), "SYSTEMTIME", false },
                    { typeof(bool), "bool", true },
                    { typeof(string), "std::string", true },
                }.AsReadOnly();

        public static readonly IEnumerable<Type> Types = new Type[]
                {
                    // Regular Objects
                    typeof(ServerArtikel),
                    typeof(ServerArtikelVariation),
                    typeof(Land),
                    typeof(MerkmalBase),
                    typeof(MerkmalTypeBase),
                    typeof(ServerLieferant),
                    typeof(User),
                    typeof(Lieferantenkontakt),
                    typeof(GLN),

                    // REST API Objects
                    typeof(DetailedPicture),
                };

        /// <summary>
        /// OrderBy sorts by ControllerName with the default culture-aware string comparison, so the
        /// declaration order below does not determine the output order. Entries with a null Type,
        /// such as Picture and GTINPicture, have no response object type.
        /// </summary>
        public static readonly IEnumerable<RestApiControllerInfo> UrlGenerators = new List<RestApiControllerInfo>
                {
                    new RestApiControllerInfo("Countries", typeof(Land), comment: "Abrufen aller verfügbaren Länder"),
                    new RestApiControllerInfo("GetMaingroups", typeof(Merkmal), RestApiGlobalParams.ExtendedStringSearch, "Abrufen der Hauptgruppen"),
                    new RestApiControllerInfo("GetProduct", typeof(ServerArtikel), RestApiGlobalParams.StringSearch | RestApiGlobalParams.LangSearch | RestApiGlobalParams.PageAndPageSize | RestApiGlobalParams.Rating, "Abrufen von Produkten")
                    {
                        "manufacturer",
                        "groupFilter",
                        "price",
                        new RestApiParamInfo("gtin", typeof(long)),
                        new RestApiParamInfo("id", typeof(long)),
                        "changedat",
                        "maingroup",
                        "productgroup",
                        "series",
                        "label",
                        new RestApiParamInfo("loadVariations", typeof(bool)),
                    },
                    new RestApiControllerInfo("GetProductgroups", typeof(Merkmal), RestApiGlobalParams.ExtendedStringSearch, "Abrufen der Warengruppen")
                    {
                        new RestApiParamInfo("manufacturer", typeof(long)),
                        new RestApiParamInfo("maingroup", typeof(long))
                    },
                    new RestApiControllerInfo("GetSeries", typeof(Merkmal), RestApiGlobalParams.ExtendedStringSearch, "Abrufen der Serien")
                    {
                        new RestApiParamInfo("manufacturer", typeof(long)),
                        new RestApiParamInfo("maingroup", typeof(long)),
                        new RestApiParamInfo("productgroup", typeof(long))
                    },
                    new RestApiControllerInfo("GetVariations", typeof(ArtikelVariation), RestApiGlobalParams.PageAndPageSize | RestApiGlobalParams.Rating, "Abrufen der Variationen fur ein Produkt")
                    {
                        new RestApiParamInfo("productid", typeof(long)),
                        new RestApiParamInfo("id", typeof(long)),
                        "ean",
                        "sku",
                        "changedat",
                        new RestApiParamInfo("manufacturer", typeof(long)),
                    },
                    new RestApiControllerInfo("Manufacturer", typeof(Lieferant), RestApiGlobalParams.StringSearch, "Lieferanten abrufen")
                    {
                        new RestApiParamInfo("maingroup", typeof(long)),
                        new RestApiParamInfo("productgroup", typeof(long)),
                        new RestApiParamInfo("id", typeof(long)),
                        new RestApiParamInfo("gln", typeof(long)),
                    },

                    new RestApiControllerInfo("Merkmale", typeof(Merkmal), RestApiGlobalParams.ExtendedStringSearch, "Merkmale abrufen")
                    {
                        "kurztext",
                        new RestApiParamInfo("mmtypeid", typeof(long)),
                    },
                    new RestApiControllerInfo("MerkmalTypes", typeof(MerkmalType), RestApiGlobalParams.ExtendedStringSearch, "Abrufen aller Merkmaltypen"),
                    new RestApiControllerInfo("Users", typeof(User))
                    {
                        new RestApiParamInfo("id", typeof(long)),
                    },
                    new RestApiControllerInfo("Logos", typeof(string), comment: "Logos eines Lieferanten abrufen")
                    {
                        new RestApiParamInfo("lieferant", typeof(long))
                    },
                    new RestApiControllerInfo("Pictures", typeof(string), comment: "Bilder für eine Variation auflisten")
                    {
                        new RestApiParamInfo("gtin", typeof(long)),
                        new RestApiParamInfo("variation", typeof(long)),
                        new RestApiParamInfo("size", typeof(ImageSize))
                    },
                    new RestApiControllerInfo("Pictures/Detailed", typeof(DetailedPicture), comment: "Bilder für eine Variation mit weiteren Bilderdetails abrufen.")
                    {
                        new RestApiParamInfo("gtin", typeof(long)),
                        new RestApiParamInfo("variation", typeof(long)),
                        new RestApiParamInfo("size", typeof(ImageSize))
                    },
                    new RestApiControllerInfo("Picture", null, comment: "Daten eines Bilds abrufen")
                    {
                        new RestApiParamInfo("file", typeof(string)),
                        new RestApiParamInfo("size", typeof(ImageSize))
                    },
                    new RestApiControllerInfo("GTINPictures", typeof(string), comment: "Bilder für eine GTIN auflisten")
                    {
                        new RestApiParamInfo("gtin", typeof(long), comment: "GTIN."),
                    },
                    new RestApiControllerInfo("GTINPicture", null, comment: "Daten eines GTIN-Bilds abrufen")
                    {
                        new RestApiParamInfo("file", typeof(string), comment: "Dateiname (Bspw.: 'GTIN.jpg', 'GTIN_H.jpg')."),
                    },
                }.OrderBy(i => i.ControllerName).ToList().AsReadOnly();

        /// <summary>
        /// Static field initializers run in textual order before this body, so TypeMap is already
        /// populated when both lookups are built from it.
        /// </summary>
        static CObjectGeneratorDefinitions()
        {
            CTypeMap = TypeMap.ToLookup(false);
            CPPTypeMap = TypeMap.ToLookup(true);
        }
    }
}
