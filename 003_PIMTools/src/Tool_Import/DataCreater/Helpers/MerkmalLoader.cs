/*
 * Resolves or creates a Merkmal from a type and a short text, and caches it per loader instance. A
 * two-level cache is used: dictLock guards only the map from type to a (lock object, dictionary)
 * pair, and the slower database work is then locked per type, so different types do not block each
 * other. On a miss it queries by type ID and short text. It then either creates the StringSet, the
 * Merkmal and the name in one transaction, or fills in a missing name on an existing Merkmal. For
 * Serie and Label, the name is stored unlocalized.
 */
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using System;
using System.Collections.Generic;
using static de.BrileTia.Data.ConnectionHandler;

namespace de.BrileTia.PIM.Tools.Import
{
    class MerkmalLoader
    {
        readonly object dictLock = new object();
        Dictionary<MERKMALTYPE, Tuple<object, Dictionary<string, Merkmal>>> dict = new Dictionary<MERKMALTYPE, Tuple<object, Dictionary<string, Merkmal>>>();
        public Merkmal GetMerkmal(MERKMALTYPE type, string kurztext, string langtext, string bteCode = null, string modeCode = null, string easCode = null, string dtbCode = null, string fedasCode = null, List<string> importLogMessages = null)
        {
            // A null log list is replaced, so the logging calls below need no null checks; those
            // messages are then dropped.
            importLogMessages ??= new List<string>();
            if (kurztext == null && langtext == null)
            {
                importLogMessages.Add($"MM {type}: KT und LT leer oder nicht zugewiesen.");
                return null;
            }

            Tuple<object, Dictionary<string, Merkmal>> typedict;
            lock (dictLock)
            {
                if (dict.ContainsKey(type) == false)
                {
                    typedict = new Tuple<object, Dictionary<string, Merkmal>>(new object(), new Dictionary<string, Merkmal>());
                    dict.Add(type, typedict);
                }
                else
                {
                    typedict = dict[type];
                }
            }

            // A long text without a short text throws. When both are blank, both become "-", so
            // every blank input of one type resolves to the same "-" Merkmal.
            if (string.IsNullOrWhiteSpace(kurztext))
            {
                importLogMessages.Add($"MM {type}: KT leer");
                if (string.IsNullOrWhiteSpace(langtext) == false)
                {
                    importLogMessages.Add($"MM {type}: LT nicht leer aber KT leer!");
                    throw new MissingMerkmalKurztextException(type.ToString());
                }

                kurztext = "-";
                langtext = "-";
            }

            // Example: short text "ABC" with type Serie gives the key "ABCSerie".
            var key = kurztext + type.ToString();
            importLogMessages.Add($"MM {type}: Key='{key}'");
            // The type's own lock is held across the query, the insert and the cache update, so
            // one short text cannot be created twice for that type.
            lock (typedict.Item1)
            {
                if (typedict.Item2.ContainsKey(key) == false)
                {
                    importLogMessages.Add($"MM {type}; {key}: nicht im cache!");
                    var mer = SqlExecuteMapSingle<Merkmal>(new SelectBuilder()
                    {
                        Fields = TableName.FromMappableObject<Merkmal>(),
                        From = TableName.FromMappableObject<Merkmal>(),
                        Where = new AndWhere()
                        {
                            FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equal, MerkmalTypeMap.GetTypeID(type)),
                            FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.ShortCutIM32), Operator.Equal, kurztext)
                        }
                    });

                    var typseIsSerieOrLabel = type == MERKMALTYPE.Serie || type == MERKMALTYPE.Label;

                    //Bei Serie oder Label den Teil bis zum ersten '_' im Langtext entfernen
                    if (typseIsSerieOrLabel && string.IsNullOrWhiteSpace(langtext) == false)
                    {
                        int idx;
                        // idx > 0 leaves a leading underscore alone. For example, "ABC_Sommer"
                        // becomes "Sommer", while "_Sommer" stays unchanged. The stripped text is
                        // used both for creating and for filling in a name.
                        if ((idx = langtext.IndexOf('_')) > 0)
                        {
                            importLogMessages.Add($"MM {type}; MM ist Serie oder Label. Entferne '{langtext.Substring(0, idx)}' im Langtext.");
                            langtext = langtext.Substring(idx + 1);
                        }
                    }

                    if (mer == null)
                    {
                        importLogMessages.Add($"MM {type}; MM KT={kurztext}; LT={langtext}; nicht in der Datenbank gefunden! Anlegen...");
                        SqlUseTransaction((ctpair) =>
                        {
                            // This check runs inside the transaction before any insert, so a
                            // missing long text leaves nothing behind.
                            if (string.IsNullOrWhiteSpace(langtext))
                            {
                                throw new MissingMerkmalLangtextException(type.ToString());
                            }

                            var stringset = new StringSet();
                            stringset.ID = ctpair.ExecuteNonQuery(stringset.ToInsertBuilder());
                            mer = new Merkmal()
                            {
                                MerkmalTypeID = MerkmalTypeMap.GetTypeID(type),
                                ShortCutIM32 = kurztext,
                                StringSetID = stringset.ID,
                                BTECode = bteCode,
                                ModeCode = modeCode,
                                EASCode = easCode,
                                DTBCode = dtbCode,
                                FEDASCode = fedasCode
                            };

                            //Wenn Serie oder Label immer den Langtext unlokalisiert speichern
                            if (typseIsSerieOrLabel)
                            {
                                mer.NonLocalizedName = langtext;
                            }
                            //Ansonsten den Langtext in der aktuellen Sprache abspeichern
                            else
                            {
                                // For other types, the long text becomes a string row for
                                // LandHelper.Current, linked through the StringSet created above.
                                var strtb = new PIMStringBase()
                                {
                                    IDLand = LandHelper.Current,
                                    IDStringSet = stringset.ID,
                                    Value = langtext
                                };
                                ctpair.ExecuteNonQuery(strtb.ToInsertBuilder(true));
                            }


                            ToolHelper.SetAddedInfo(mer);

                            mer.ID = (int)ctpair.ExecuteNonQuery(mer.ToVerifiedInsertBuilder());
                        });


                        // When creation yields no Merkmal or ID 0, null is returned and nothing is
                        // cached, so the next call tries again.
                        if (mer == null || mer.ID == 0)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        
                        // An existing Merkmal with no LocalizedName gets the current long text. It
                        // is stored as NonLocalizedName for Serie and Label, and otherwise as an
                        // insert-ignore string row for the current Land.
                        if(string.IsNullOrWhiteSpace(mer.LocalizedName) && string.IsNullOrWhiteSpace(langtext)==false)
                        {
                            if (typseIsSerieOrLabel)
                            {
                                mer.NonLocalizedName = langtext;
                                SqlExecuteNonQuery(mer.ToUpdateBuilder(true));
                            }
                            else
                            {
                                SqlExecuteNonQuery(new PIMStringBase()
                                {
                                    IDStringSet = mer.StringSetID,
                                    IDLand = LandHelper.Current,
                                    Value = langtext

                                }.ToInsertIgnoreBuilder(true));
                            }
                        }
                    }

                    typedict.Item2.Add(key, mer);

                    importLogMessages.Add($"MM {type}; {key}: aus Datenbank abgerufen {nameof(mer.ID)}={mer.ID}; {nameof(mer.ShortCutIM32)}={mer.ShortCutIM32}; {nameof(mer.ShortCutIM64)}={mer.ShortCutIM64}");
                    return mer;
                }

                var ret = typedict.Item2[key];
                importLogMessages.Add($"MM {type}; {key}: im cache {nameof(ret.ID)}={ret.ID}; {nameof(ret.ShortCutIM32)}={ret.ShortCutIM32}; {nameof(ret.ShortCutIM64)}={ret.ShortCutIM64}");
                return ret;
            }
        }
    }

    /// <summary>
    /// Thrown by GetMerkmal when the long text is given but the short text is blank. The type name
    /// is placed into the message.
    /// </summary>
    class MissingMerkmalKurztextException : Exception 
    { 
        public MissingMerkmalKurztextException(string type) : base($"Das Merkmal {type} kann nicht angelegt werden da KEIN Kurztext angegeben wurde. Es wurde nur der Langtext angegeben. Vielleicht ist das Feld nicht zugewiesen?")
        {

        }
    }
}
