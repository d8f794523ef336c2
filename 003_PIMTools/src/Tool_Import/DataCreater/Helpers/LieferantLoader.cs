/*
 * Resolves a supplier (Lieferant) by its short text and caches the result in this loader instance.
 * On a cache miss it queries the supplier table by ShortCutIM32, with ToolHelper.AddSupplierLimit
 * applied to the select. If no row is found, it creates one, but only when the current user holds
 * the EditorSupplierSerieProduct flag, has no supplier access limit and a long text is given. Each
 * step is appended to the caller's importLogMessages list, which must not be null.
 */
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using System.Collections.Generic;
using System.Linq;
using static de.BrileTia.Data.ConnectionHandler;

namespace de.BrileTia.PIM.Tools.Import
{
    class LieferantLoader
    {
        /// <summary>
        /// Keyed by the exact short text with the default case-sensitive string comparison, so "ab"
        /// and "AB" are looked up and cached separately.
        /// </summary>
        readonly Dictionary<string, Lieferant> dic = new Dictionary<string, Lieferant>();
        readonly object dicLock = new object();
        public Lieferant Getlieferant(string kurztext, string langtext, List<string> importLogMessages)
        {
            // A blank short text returns null without touching the cache or the database.
            if (string.IsNullOrWhiteSpace(kurztext))
            {
                importLogMessages.Add("Lieferant: Kein Kurztext!");
                return null;
            }
            // The lock spans both the query and the insert, so two threads of this instance asking
            // for the same new short text cannot both create a row.
            lock (dicLock)
            {
                if (dic.ContainsKey(kurztext) == false)
                {
                    var val = SqlExecuteMapSingle<Lieferant>(ToolHelper.AddSupplierLimit<Lieferant>(new SelectBuilder()
                    {
                        Fields = Field.All,
                        From = TableName.FromMappableObject<Lieferant>(),
                        Where = FieldValueComparer.FromMappableObject<Lieferant>(nameof(Lieferant.ShortCutIM32), Operator.Equal, kurztext)
                    }, nameof(Lieferant.ID)));

                    if (val == null)
                    {
                        importLogMessages.Add("Lieferant: in DB anlegen...");
                        // The permission checks run only when a row must be created, and they
                        // throw instead of returning null.
                        if (PimTools.CurrentUser.EditorAccessFlags.HasFlag(UserAccessFlags.EditorSupplierSerieProduct) == false)
                        {
                            throw new FlagAccessException(PimTools.CurrentUser, UserAccessFlags.EditorSupplierSerieProduct);
                        }
                        if (PimTools.CurrentUserSupplierAccessLimit != null)
                        {
                            throw new AccessException(PimTools.CurrentUser, "Lieferanten beschränkt!");
                        }
                        if (string.IsNullOrWhiteSpace(langtext))
                        {
                            // Nothing is cached on this path, so a later call for the same short
                            // text with a long text can still create the supplier.
                            return null;
                        }

                        val = new Lieferant()
                        {
                            Description = langtext,
                            ShortCutIM32 = kurztext
                        };

                        // The value returned by the insert is taken as the new ID and narrowed to
                        // int.
                        val.ID = (int)SqlExecuteNonQuery(val.ToVerifiedInsertBuilder());
                    }

                    dic.Add(kurztext, val);

                    importLogMessages.Add($"Lieferant: aus DB geladen. {nameof(val.ID)}={val.ID}; {nameof(val.ShortCutIM32)}={val.ShortCutIM32}; {nameof(val.ShortCutIM64)}={val.ShortCutIM64}; {nameof(val.Description)}={val.Description}");
                    return val;
                }

                var ret = dic[kurztext];
                importLogMessages.Add($"Lieferant: im cache! {nameof(ret.ID)}={ret.ID}; {nameof(ret.ShortCutIM32)}={ret.ShortCutIM32}; {nameof(ret.ShortCutIM64)}={ret.ShortCutIM64}; {nameof(ret.Description)}={ret.Description}");
                return ret;
            }
        }
    }
}
