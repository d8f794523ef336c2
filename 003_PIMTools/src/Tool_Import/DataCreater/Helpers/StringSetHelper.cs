/*
 * Finds or creates a StringSet that holds a given text in a given Land. An existing set is found
 * by selecting IDStringSet from PIMStringBase rows whose IDLand and Value match exactly. A new set
 * starts as an empty StringSet, and PostInsert then adds the text row for it within the same
 * transaction executor.
 */
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Tools.Import
{
    class StringSetHelper : PKHelperBase<StringSet>
    {
        public Land Land { get; }
        public string Value { get; }

        public StringSetHelper(string value, Land land)
        {
            Value = value;
            Land = land;
        }

        /// <summary>
        /// The match is exact on Value and limited to this helper's Land. The same text stored in
        /// another Land is not found.
        /// </summary>
        internal override SelectBuilder GetSelectBuilderForExisting()
        {
            return new SelectBuilder()
            {
                Fields = Field.FromMappableObject<PIMStringBase, StringSet>(nameof(PIMStringBase.IDStringSet), nameof(StringSet.ID)),
                From = TableName.FromMappableObject<PIMStringBase>(),
                Where = new AndWhere()
                {
                    FieldValueComparer.FromMappableObject<PIMStringBase>(nameof(PIMStringBase.IDLand), Operator.Equal, Land.ID),
                    FieldValueComparer.FromMappableObject<PIMStringBase>(nameof(PIMStringBase.Value), Operator.Equal, Value)
                }
            };
        }

        protected override StringSet GetInsertElement(ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> ctpair)
        {
            return new StringSet();
        }

        /// <summary>
        /// The base call must come first, because it sets element.ID, which the new PIMStringBase
        /// row uses as IDStringSet.
        /// </summary>
        protected override void PostInsert(StringSet element, long res, ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> ctpair)
        {
            base.PostInsert(element, res, ctpair);
            // For a blank value, the StringSet is created without any text row.
            if (string.IsNullOrWhiteSpace(Value))
            {
                return;
            }

            // Validated insert of the text row, including the primary key.
            ctpair.ExecuteNonQuery(new PIMStringBase()
            {
                IDLand = Land.ID,
                IDStringSet = element.ID,
                Value = Value
            }.ToVerifiedInsertBuilder(true));
        }
    }
}
