/*
 * Makes sure a link row between a supplier ID and a series (Merkmal) ID exists, and caches the
 * link object. The pair is packed into one long key. On a miss, a COUNT query checks for the pair,
 * and an insert runs only when none is found. The returned object is the one built locally, not a
 * row read back from the database.
 */
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using System.Collections.Generic;
using System.Linq;
using static de.BrileTia.Data.ConnectionHandler;

namespace de.BrileTia.PIM.Tools.Import
{
    class LieferantenserienLoader
    {
        /// <summary>
        /// Keyed by GetKey's packed value, not by the two IDs themselves.
        /// </summary>
        readonly Dictionary<long,Lieferantenserien> dic = new Dictionary<long, Lieferantenserien>();
        readonly object dicLock = new object();
        public Lieferantenserien GetLieferantSerie(long lieferant, long serie)
        {
            lock (dicLock)
            {
                var key = GetKey(lieferant,serie);
                if (dic.ContainsKey(key))
                {
                    return dic[key];
                }

                var val = new Lieferantenserien()
                {
                    LieferantID = lieferant,
                    MerkmalID = serie
                };

                var existsQuery = new SelectBuilder()
                {
                    Fields = Count.All,
                    From = TableName.FromMappableObject<Lieferantenserien>(),
                    Where = new AndWhere()
                    {
                        FieldValueComparer.FromMappableObject<Lieferantenserien>(nameof(Lieferantenserien.LieferantID), Operator.Equal, val.LieferantID),
                        FieldValueComparer.FromMappableObject<Lieferantenserien>(nameof(Lieferantenserien.MerkmalID), Operator.Equal, val.MerkmalID)
                    }
                };

                // A null count is treated as 0, which leads to an insert.
                if (SqlExecuteScalar<int?>(existsQuery).GetValueOrDefault() == 0)
                {
                    SqlExecuteNonQuery(val.ToInsertBuilder(true));
                }

                // The pair is cached even when the row already existed, so each pair is queried at
                // most once per instance.
                dic.Add(key, val);

                return val;
            }
        }

        /// <summary>
        /// Writes the hash code of lieferant into the first four bytes of the result and the hash
        /// code of serie into the next four. On a little-endian machine, lieferant 5 and serie 7
        /// give 7 * 2^32 + 5 = 30064771077. Two different pairs map to the same key when their
        /// 32-bit hash codes match.
        /// </summary>
        static unsafe long GetKey(long lieferant, long serie)
        {
            long result = 0;

            int* pInt = (int*)&result;
            int* pInt2 = pInt + 1;

            *pInt = lieferant.GetHashCode();
            *pInt2 = serie.GetHashCode();

            return result;
        }
    }
}
