/*
 * Resolves the article for each imported data set, keyed by supplier ID plus article name. It
 * looks first in an in-memory cache, then in the database, and otherwise inserts a new row. Every
 * article it finds goes through UpdateArtikel, which mostly fills only fields that are empty in
 * the stored article and writes them with one UPDATE. The cache check, the query, the insert and
 * the cache add all run under one lock, so callers asking for the same key receive the same
 * Artikel instance.
 */
using de.BrileTia.Core.Extension;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using SqlHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tools.Import
{
    internal class MissingMerkmalLangtextException : Exception
    {
        public MissingMerkmalLangtextException(string type) : base($"Das Merkmal {type} kann nicht angelegt werden da KEIN Langtext angegeben wurde. Vielleicht ist das Feld nicht zugewiesen?")
        {
        }
    }
    internal class AccessException : Exception
    {
        /// <summary>
        /// The extra text is appended after a space only when it is not blank; otherwise the
        /// message ends after the fixed sentence.
        /// </summary>
        public AccessException(User user, string additional) : base($"{user.Username} kann keine neuen Lieferanten anlegen!{(string.IsNullOrWhiteSpace(additional) ? null : (" " + additional))}")
        {
        }
    }
    internal class ArtikelLoader
    {
        /// <summary>
        /// Guards both the arts dictionary and the whole lookup-or-create sequence in GetArtikel.
        /// </summary>
        private readonly object lockObj = new object();
        /// <summary>
        /// Entries are never removed, so every article resolved by this loader stays cached, and
        /// changes to it are made in place, for as long as the loader lives.
        /// </summary>
        private Dictionary<KeyProvider, Artikel> arts = new Dictionary<KeyProvider, Artikel>();

        /// <summary>
        /// Dictionary key whose equality uses only the supplier's ID and the name; the Lieferant
        /// reference is kept but nothing else on it is compared.
        /// </summary>
        private class KeyProvider
        {
            private Lieferant lieferant;
            private string name;

            public KeyProvider(Lieferant lieferant, string name)
            {
                // A null supplier or name throws AssignmentException naming the missing field, so
                // a data set without an article name fails as its key is built.
                this.lieferant = lieferant ?? throw new AssignmentException("LieferantnameKurz");
                this.name = name ?? throw new AssignmentException("Artikelname");
            }

            public override bool Equals(object obj)
            {
                //Check for null.
                if (obj == null)
                    return false;
                if (obj == this)
                    return true;

                if (!(obj is KeyProvider other))
                    return false;
                else
                    return other.lieferant.ID == lieferant.ID && other.name == name; // Equality determined here
            }

            public override int GetHashCode()
            {
                // Keys that are equal always hash alike, because the hash uses only the ID and the
                // name, the same two values Equals compares.
                return this.lieferant.ID.GetHashCode() * 7 + name.GetHashCode();
            }
        }

        /// <summary>
        /// Returns null for a null supplier. Only a database hit increments the updated counter,
        /// and it does so even when UpdateArtikel writes nothing. A new insert increments the added
        /// counter. A cache hit changes no counter.
        /// </summary>
        public Artikel GetArtikel(Lieferant lieferant, DataSet set, List<string> importLogMessages, ImportStats stats)
        {
            if (lieferant == null)
                return null;

            Artikel art;

            // Built before the lock, so a missing article name throws without ever taking the
            // lock.
            var key = new KeyProvider(lieferant, set.Artikelname);
            //throws exceptions if fields are null!

            lock (this.lockObj)
            {
                // A cache hit still runs UpdateArtikel, so a later row for the same article can
                // fill fields that earlier rows left empty.
                if (this.arts.ContainsKey(key))
                {
                    art = this.arts[key];
                    importLogMessages.Add($"Artikel: im cache gefunden! {nameof(Artikel.ID)}={art.ID}; {nameof(Artikel.Name)}={art.Name};");
                    this.UpdateArtikel(art, set);
                    return art;
                }

                //Versuchen aus Datenbank zu holen
                var select = new SelectBuilder
                {
                    Fields = Field.All,
                    From = TableName.FromMappableObject<Artikel>()
                };
                // An article is matched by exact name and supplier ID; any other field in the set
                // plays no part in finding it.
                select.Where = new AndWhere
                {
                    FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.Name), Operator.Equals, set.Artikelname),
                    FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.Equals, lieferant.ID)
                };
                // Adds the description text for LandHelper's current element to the select, so
                // that BeschreibungString is loaded and UpdateArtikel can tell whether it is
                // empty.
                PimStringHelper.AddPimStringSelect<Artikel>(
                    select,
                    nameof(Artikel.BeschreibungStringID),
                    nameof(Artikel.BeschreibungString),
                    LandHelper.Current.Element.ID
                    );
                art = SqlHandler.SqlExecuteMapSingle<Artikel>(select);
                if (art != null)
                {
                    importLogMessages.Add($"Artikel: aus DB abgerufen. {nameof(Artikel.ID)}={art.ID}; {nameof(Artikel.Name)}={art.Name};");
                    stats.IncrementArtikelUpdatedCounter();
                    this.UpdateArtikel(art, set);
                    // Cached only after the update, so later rows with the same key are served
                    // from memory with the filled-in values.
                    this.arts.Add(key, art);
                    return art;
                }

                //anlegen
                var stringSet = new StringSet();
                // A StringSet row is inserted first, because the new article needs its ID for
                // BeschreibungStringID; the value returned by SqlExecuteNonQuery is taken as that
                // ID.
                stringSet.ID = SqlHandler.SqlExecuteNonQuery(stringSet.ToInsertBuilder());

                art = new Artikel
                {
                    LieferantID = lieferant.ID,
                    Name = set.Artikelname,
                    Zusatztext = set.Artikelzusatztext,
                    EK = set.EKCent,
                    VK = set.VKCent,
                    Hoehe = set.HoeheCM,
                    Breite = set.BreiteCM,
                    Tiefe = set.LaengeTiefeCM,
                    Tiefe2 = set.LaengeTiefe2CM,
                    Gewicht = set.GewichtKG,
                    Volumen = set.VolumenLiter,
                    Volumen2 = set.Volumen2Liter,
                    BeschreibungStringID = stringSet.ID,
                    BeschreibungString = set.Beschreibung, //link dem obj mit ID
                    Artikelkennung = set.Artikelkennung,
                    AlternativName = set.Alternativname,
                    Abmessungen = set.Abmessungen,
                    GroesseLaptopFach = set.GroesseLaptopfach,
                    Garantie = set.Garantie,
                    Gender = GenderFromString(set.Geschlecht),
                    Herstellungsland = set.Herstellungsland,
                    Zolltarifnummer = set.Zolltarifnummer,
                    Materialien = set.Materialien
                };
                // Called before the insert builder is created, so the values it sets go into the
                // INSERT.
                art.SetAddedInfo();
                // The returned ID is stored on the object, which is the cache entry that
                // UpdateArtikel's WHERE clause later uses.
                art.ID = SqlHandler.SqlExecuteNonQuery(art.ToInsertBuilder());
                stats.IncrementArtikelAddedCounter();
                this.arts.Add(key, art);
                importLogMessages.Add($"Artikel: in DB angelegt! {nameof(Artikel.ID)}={art.ID}; {nameof(Artikel.Name)}={art.Name};");
            }
            return art;
        }

        /// <summary>
        /// Compares upper-cased text, so "female" becomes "FEMALE" and maps to Female; any
        /// unrecognised text, or null, gives None.
        /// </summary>
        private static Gender GenderFromString(string str)
        {
            if (str == null)
                return Gender.None;

            str = str.ToUpper();
            if (str == "M" || str == "MALE")
                return Gender.Male;
            else if (str == "F" || str == "FEMALE")
                return Gender.Female;
            else
                return Gender.None;
        }

        /// <summary>
        /// Queues a nullable field only when the article has no value and the set has one; for
        /// example, a stored null and an incoming 12.5 queues 12.5, while a stored 0 is kept.
        /// </summary>
        private bool AddPropertyToUpdateIfValid<T>(KeyValuePairCollection coll, string propname, T? artValue, T? setValue) where T : struct
        {
            if (!artValue.HasValue && setValue.HasValue)
            {
                coll.Add(KeyValuePair.FromMappableObject<Artikel>(propname, setValue));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Whitespace-only strings count as empty on both sides, so blank input never replaces
        /// anything and any non-blank stored text is kept.
        /// </summary>
        private bool AddPropertyToUpdateIfValid(KeyValuePairCollection coll, string propname, string artValue, string setValue)
        {
            if (string.IsNullOrWhiteSpace(artValue) && !string.IsNullOrWhiteSpace(setValue))
            {
                coll.Add(KeyValuePair.FromMappableObject<Artikel>(propname, setValue));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Zero means "unset" here, so an incoming 0 is never written and a non-zero stored value
        /// is never changed.
        /// </summary>
        private bool AddPropertyToUpdateIfValid(KeyValuePairCollection coll, string propname, int artValue, int setValue)
        {
            if (artValue == 0 && setValue != 0)
            {
                coll.Add(KeyValuePair.FromMappableObject<Artikel>(propname, setValue));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirrors every queued change onto the in-memory article, so the cached instance matches
        /// the row after the UPDATE.
        /// </summary>
        private void UpdateArtikel(Artikel art, DataSet set)
        {
            var list = new KeyValuePairCollection();

            if (AddPropertyToUpdateIfValid(list, nameof(Artikel.EK), art.EK, set.EKCent))
            {
                art.EK = set.EKCent;
            }
            if (AddPropertyToUpdateIfValid(list, nameof(Artikel.VK), art.VK, set.VKCent))
            {
                art.VK = set.VKCent;
            }
            // A locked article still receives EK, VK and the description; only the remaining
            // fields are held back.
            if (!art.Gesperrt)
            {

                if (AddPropertyToUpdateIfValid(list, nameof(Artikel.Zusatztext), art.Zusatztext, set.Artikelzusatztext))
                {
                    art.Zusatztext = set.Artikelzusatztext;
                }
                if (AddPropertyToUpdateIfValid(list, nameof(Artikel.Hoehe), art.Hoehe, set.HoeheCM))
                {
                    art.Hoehe = set.HoeheCM;
                }
                if (AddPropertyToUpdateIfValid(list, nameof(Artikel.Breite), art.Breite, set.BreiteCM))
                {
                    art.Breite = set.BreiteCM;
                }
                if (AddPropertyToUpdateIfValid(list, nameof(Artikel.Tiefe), art.Tiefe, set.LaengeTiefeCM))
                {
                    art.Tiefe = set.LaengeTiefeCM;
                }
                if (AddPropertyToUpdateIfValid(list, nameof(Artikel.Tiefe2), art.Tiefe2, set.LaengeTiefe2CM))
                {
                    art.Tiefe2 = set.LaengeTiefe2CM;
                }
                if (AddPropertyToUpdateIfValid(list, nameof(Artikel.Gewicht), art.Gewicht, set.GewichtKG))
                {
                    art.Gewicht = set.GewichtKG;
                }
                if (AddPropertyToUpdateIfValid(list, nameof(Artikel.Volumen), art.Volumen, set.VolumenLiter))
                {
                    art.Volumen = set.VolumenLiter;
                }
                if (AddPropertyToUpdateIfValid(list, nameof(Artikel.Volumen2), art.Volumen2, set.Volumen2Liter))
                {
                    art.Volumen2 = set.Volumen2Liter;
                }
                if (AddPropertyToUpdateIfValid(list, nameof(Artikel.Artikelkennung), art.Artikelkennung, set.Artikelkennung))
                {
                    art.Artikelkennung = set.Artikelkennung;
                }
                if (AddPropertyToUpdateIfValid(list, nameof(Artikel.Garantie), art.Garantie, set.Garantie))
                {
                    art.Garantie = set.Garantie;
                }
                // Unlike the other fields, Gender is overwritten whenever the column is present,
                // even when the value is unchanged. Unrecognised text resets it to None, and
                // because this queues an entry, it always leads to an UPDATE.
                if (set.Geschlecht != null)
                {
                    art.Gender = GenderFromString(set.Geschlecht);
                    list.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.Gender), art.Gender));
                }
                if (AddPropertyToUpdateIfValid(list, nameof(Artikel.Herstellungsland), art.Herstellungsland, set.Herstellungsland))
                {
                    art.Herstellungsland = set.Herstellungsland;
                }
                if (AddPropertyToUpdateIfValid(list, nameof(Artikel.Zolltarifnummer), art.Zolltarifnummer, set.Zolltarifnummer))
                {
                    art.Zolltarifnummer = set.Zolltarifnummer;
                }
            }

            // The method stops only when nothing is queued and the description is either already
            // stored or not supplied. When just the description is missing, the UPDATE still runs
            // and sets only ChangedAt and ChangedBy.
            if (list.Count == 0 && (!string.IsNullOrWhiteSpace(art.BeschreibungString) || string.IsNullOrWhiteSpace(set.Beschreibung)))
                return;

            // The audit fields are appended after the early-return check, so by themselves they
            // never cause a write.
            list.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.ChangedAt), DateTime.Now));
            list.Add(KeyValuePair.FromMappableObject<Artikel>(nameof(Artikel.ChangedBy), PimTools.CurrentUser.ID));

            SqlHandler.SqlExecuteNonQuery(new UpdateBuilder
            {
                SetList = list,
                TableName = TableName.FromMappableObject<Artikel>(),
                Where = FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.ID), Operator.Equals, art.ID)
            });

            // The description is stored in a separate PIMString row, so the same empty/non-empty
            // rule decides whether to upsert it for the current LandHelper element and the
            // article's string set.
            if (AddPropertyToUpdateIfValid(list, nameof(Artikel.BeschreibungString), art.BeschreibungString, set.Beschreibung))
            {
                SqlHandler.SqlExecuteNonQuery(new PIMString
                {
                    IDLand = LandHelper.Current.Element.ID,
                    IDStringSet = art.BeschreibungStringID,
                    Value = set.Beschreibung
                }.ToInsertIntoOnDuplicateKeyUpdateBuilder());
            }
        }
    }
}
