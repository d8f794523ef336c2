/*
 * Looks up a Land row whose Alpha2Code equals the key. When a new one is needed, it supplies a
 * Land with name and code both set to the key.
 */
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using MySqlConnector;
using System;
using System.Linq;

namespace de.BrileTia.PIM.Tools.Import
{
    class LandHelper : PKHelperBase<Land>
    {
		public LandHelper(string key)
		{
			Key = key;
			// Each construction replaces the static Current, so it always holds the most recently
			// created helper.
			Current = this;
		}

	
		public static LandHelper Current { get;  private set; }

		public string Key { get; }


		internal override SelectBuilder GetSelectBuilderForExisting()
		{
			return new SelectBuilder()
			{
				Fields = Field.All,
				From = TableName.FromMappableObject<Land>(),
				Where = FieldValueComparer.FromMappableObject<Land>(nameof(Land.Alpha2Code), Operator.Equals,
						   Key, true)

			};
			
		}

		protected override Land GetInsertElement(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
		{
			return new Land()
			{
				Bezeichnung = Key,
				Alpha2Code = Key
			};
		}
	}
}
