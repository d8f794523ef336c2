using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MySqlConnector;
using System.Linq;
using DataPimStringHelper = de.BrileTia.PIM.Data.PimStringHelper;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Die PIM-String-Hilfen des Editors: ein neues StringSet mit einem vom Benutzer eingegebenen Text anlegen;
    /// die SQL-Teile kommen aus <see cref="DataPimStringHelper"/>.
    /// </summary>
    static class PimStringHelper
    {
        public static SelectBuilder AddPimStringSelect<TSetIDAlias>(this SelectBuilder sb, string nameofTSetIDProperty, string nameofTAliasProperty, long? langID = null) where TSetIDAlias : MappableObject
            => DataPimStringHelper.AddPimStringSelect<TSetIDAlias>(sb, nameofTSetIDProperty, nameofTAliasProperty, langID);

        /// <summary>
        /// Sucht den Text in der Spalte (auch einem Alias von AddPimStringSelect, daher im HAVING); die Spalten einer Suche
        /// bilden eine ODER-Gruppe: eine Zeile passt, wenn eine von ihnen den Text enthält.
        /// </summary>
        public static SelectBuilder AddStringValueSearch<T>(this SelectBuilder sb, string nameofAliasProperty, string search) where T : MappableObject
        {
            if (string.IsNullOrWhiteSpace(search)) return sb;
            var having = sb.GetHavingAsAnd();
            var or = having.OfType<OrWhere>().FirstOrDefault();
            if (or == null) having.Add(or = new OrWhere());
            or.Add(new FieldValueComparer(new Field(MappableObject.GetFieldByPropertyName<T>(nameofAliasProperty)), Operator.Like, "%" + search.Trim() + "%"));
            return sb;
        }

        public static SelectBuilder AddPimStringSelect<TSetID, TAlias>(this SelectBuilder sb, string nameofTSetIDProperty, string nameofTAliasProperty, long? langID = null) where TSetID : MappableObject where TAlias : MappableObject
            => DataPimStringHelper.AddPimStringSelect<TSetID, TAlias>(sb, nameofTSetIDProperty, nameofTAliasProperty, langID);

        /// <summary>Legt ein leeres StringSet an (seine Texte kommen danach, z. B. über StringListEditDialog).</summary>
        public static StringSet CreateNewSet(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            var ss = new StringSet();
            ss.ID = ctpair.ExecuteNonQuery(ss.ToInsertBuilder(false));
            return ss;
        }

        /// <summary>Der Text eines StringSets in der Standardsprache; ohne ihn der Text der kleinsten Sprach-ID; ohne Texte null.</summary>
        public static string GetDefaultString(long setID, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair = null)
        {
            var defaultLand = App.CurrentSettings.GeneralSettings.DefaultLandID;
            var sb = new SelectBuilder
            {
                Fields = Field.FromMappableObject<PIMString>(nameof(PIMString.Value)),
                From = TableName.FromMappableObject<PIMString>(),
                Where = FieldValueComparer.FromMappableObject<PIMString>(nameof(PIMString.IDStringSet), Operator.Equal, setID),
                OrderBy = new OrderByCollecion
                {
                    new OrderBy(new RawCommand(defaultLand.HasValue ? "`" + MappableObject.GetTableName(typeof(PIMString)) + "`.`" + nameof(PIMString.IDLand) + "` = " + defaultLand.Value : "0"), SortDirection.Descending),
                    OrderBy.FromMappableObject<PIMString>(nameof(PIMString.IDLand)),
                },
                Limit = Limit.One,
            };
            return ctpair != null
                ? ctpair.ExecuteScalar<string>(sb)
                : ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteScalar<string>(sb);
        }

        /// <summary>
        /// Fragt den Text ab und legt das StringSet mit dem Text in der Standardsprache an (ohne eingestellte Standardsprache: die erste Sprache).
        /// false, wenn der Benutzer abbricht.
        /// </summary>
        public static bool EnterNewSet(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair, out StringSet ss, out string value)
        {
            ss = null;
            value = TextEingabeDialog.Show(AppEx.AppFindString("enterName"));
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            long landID = App.CurrentSettings.GeneralSettings.DefaultLandID ?? ctpair.ExecuteScalar<long>(new SelectBuilder
            {
                Fields = Field.FromMappableObject<Land>(nameof(Land.ID)),
                From = TableName.FromMappableObject<Land>(),
                OrderBy = OrderBy.FromMappableObject<Land>(nameof(Land.ID)),
                Limit = Limit.One,
            });

            ss = new StringSet();
            ss.ID = ctpair.ExecuteNonQuery(ss.ToInsertBuilder(false));
            ctpair.ExecuteNonQuery(new PIMString { IDStringSet = ss.ID, IDLand = landID, Value = value }.ToInsertBuilder(true));
            return true;
        }
    }
}
