using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace de.BrileTia.PIM.Tools.AllesFreigeben
{
    /// <summary>
    /// Sets every row that is not yet released to released, in every table mapped by a concrete
    /// IFreigabe type of the objects assembly.
    /// </summary>
    internal class AllesFreigebenTool : ToolBase
    {
        public override string Name => "Alles freigeben";

        public override bool RequiresDBConnection => true;

        public override string ShortInfo => "Gibt alle nicht freigegebenen Artikel und Variationen frei.";

        public override bool RequiresUser => true;

        public override UserRole MinUserRole => UserRole.RG_Anreicherung;

        public override UserAccessFlags? UserAccess => null;

        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            var list = new List<string>();

            foreach (var type in typeof(IFreigabe).Assembly.GetTypes())
            {
                // Only concrete types that are both IFreigabe and MappableObject have a table and
                // a Freigegeben field to update.
                if (!type.IsAbstract && typeof(IFreigabe).IsAssignableFrom(type) && typeof(MappableObject).IsAssignableFrom(type))
                {
                    var tableName = MappableObject.GetTableName(type);

                    // Several types can map to one table, so each table is updated only once,
                    // using the first matching type found.
                    if (!list.Contains(tableName))
                    {
                        list.Add(tableName);
                        IKeyEqualsValueBuilder valueBuilder = null;
                        // ChangedAt and ChangedBy are stamped only for types that implement
                        // IChangedInfo.
                        if (typeof(IChangedInfo).IsAssignableFrom(type))
                        {
                            valueBuilder = new KeyValuePairCollection()
                            {
                                new KeyValuePair(MappableObject.GetFieldByPropertyName(type, nameof(IChangedInfo.ChangedAt), true), DateTime.Now),
                                new KeyValuePair(MappableObject.GetFieldByPropertyName(type, nameof(IChangedInfo.ChangedBy), true), PimTools.CurrentUser.ID),
                            };
                        }

                        var result = ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>.SqlExecuteNonQuery(new UpdateBuilder()
                        {
                            TableName = new TableName(tableName),
                            SetList = new KeyValuePairCollection()
                            {
                                new KeyValuePair(MappableObject.GetFieldByPropertyName(type, nameof(IFreigabe.Freigegeben), true), true),
                                valueBuilder
                            },
                            Where = new FieldValueComparer(MappableObject.GetFieldByPropertyName(type, nameof(IFreigabe.Freigegeben), true), Operator.NotEquals, true)
                        });

                        Console.WriteLine(result.ToString() + $" {tableName} Freigaben geändert");
                    }
                }
            }
            // Returns true even when no table matched or no row changed.
            return true;
        }
    }
}
