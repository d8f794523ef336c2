using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using MySqlConnector;
using System;

namespace de.BrileTia.PIM.Editor {
    static class UniqueHelper {
        /// <summary>
        /// Checks if in the table, where the table of <paramref name="item"/> refers to, the fields have the given values elsewhere in the table. If not throws an <c>InvalidOperationException</c>.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <param name="elementsAllowed">Number of allowed elements with the given unique combination. Will throw an exception if there are more elements in the database with the given values.</param>
        /// <param name="ctpair">Can be null. If it is null the default connection in the ConnectionHandler will be used. Otherwise this method will be done in a transaction.</param>
        /// <param name="uniqueFields">The fields that should be checked in this uniqueness check. If null or empty, it will simple return true without checking the uniqueness.</param>
        public static void CheckIsUnique(IMappable item, int elementsAllowed, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair, params string[] uniqueFields) {
            // The message says elementsAllowed + 1 because the check fails only when the count
            // exceeds elementsAllowed. For example, 0 allowed gives "mindestens 1x".
            if (!IsUnique(item, elementsAllowed, ctpair, uniqueFields))
                throw new InvalidOperationException("Die Felder '" + string.Join(", ", uniqueFields) + "' sind bereits mindestens " + (elementsAllowed + 1) + "x in dieser kombination vorhanden!");
        }

        /// <summary>Insert: no other row may have the values yet; Update: only the item's own row.</summary>
        public static void CheckIsUnique(IMappable item, ProcessMode mode, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair, params string[] uniqueFields) =>
            CheckIsUnique(item, mode == ProcessMode.Insert ? 0 : 1, ctpair, uniqueFields);

        /// <summary>
        /// Checks if in the table, where the table of <paramref name="item"/> refers to, the fields have the given values elsewhere in the table.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <param name="elementsAllowed">Number of allowed elements with the given unique combination. Will return false if there are more elements in the database with the given values.</param>
        /// <param name="ctpair">Can be null. If it is null the default connection in the ConnectionHandler will be used. Otherwise this method will be done in a transaction.</param>
        /// <param name="uniqueFields">The fields that should be checked in this uniqueness check. If null or empty, it will simple return true without checking the uniqueness.</param>
        /// <returns>Returns true if the fields have unique values, meaning that this row is the only one with such a field value. Returns false if these fields are already set to these values in another row.</returns>
        public static bool IsUnique(IMappable item, int elementsAllowed, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair, params string[] uniqueFields) {
            // With no fields or no item there is nothing to compare, so the result is unique and
            // no query runs.
            if (uniqueFields is null || uniqueFields.Length == 0 || item is null)
                return true;
            var itemValueData = item.GetValues(true);
            var andWhere = new AndWhere();
            // Only the item's own values for the listed fields become equality conditions. A field
            // name the item does not return adds no condition.
            foreach (var entry in itemValueData) {
                if (uniqueFields.Contains(e => e == entry.Key)) {
                    andWhere.Add(new FieldValueComparer(entry.Key, Operator.Equal, entry.Value));
                }
            }
            // Counts every matching row in the item's table. The item's own row counts too once it
            // is stored, which is why the update overload allows 1.
            var query = new SelectBuilder() {
                Fields = Count.All,
                From = new TableName(item.GetTableName()),
                Where = andWhere
            };
            int count;
            if (ctpair is null)
                count = ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteScalar<int>(query);
            else
                count = ctpair.ExecuteScalar<int>(query);
            // With elementsAllowed 1, a count of 0 or 1 passes and 2 fails.
            return count <= elementsAllowed;
        }

        /// <summary>
        /// Returns an array of database names of the given object properties.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="props">The object properties to get the db name of.</param>
        /// <returns>Returns an array of database names of the given object properties.</returns>
        public static string[] TranslatePropNamesToFieldNames<T>(params string[] props) where T : MappableObject {
            // Overwrites the passed array in place and returns that same array, so a caller's
            // array is changed.
            for (var i = 0; i < props.Length; i++) {
                props[i] = MappableObject.GetFieldByPropertyName<T>(props[i], false);
            }
            return props;
        }
    }
}
