/*
 * Converts feature rows whose data type is Collection into color values. It loads ID, DataType and
 * Data for every such row in one query, then handles the rows in parallel. Each row's first three
 * bytes become red, green and blue, and an update writes the color string into Colors and clears
 * DataType and Data for that ID. A shared counter drives a percentage display on a single console
 * line, and the method returns true once the loop completes.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Drawing;
using de.BrileTia.Core.Extensions.System;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace de.BrileTia.PIM.Tools.ColorDataToColor
{
    class ColorDataToColorTool : ToolBase
    {
        public override bool RequiresDBConnection => true;

        public override string Name => "ColorDataToColor";

        public override UserRole MinUserRole => UserRole.Admin;

        public override bool RequiresUser => false;

        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            SelectBuilder selectBuilder = new SelectBuilder();
            selectBuilder.Fields = new FieldCollection()
            {
                Field.FromMappableObject<MerkmalBase>(MerkmalBase.Fields.ID.Name),
                Field.FromMappableObject<MerkmalBase>(MerkmalBase.Fields.DataType.Name),
                Field.FromMappableObject<MerkmalBase>(MerkmalBase.Fields.Data.Name)
            };
            selectBuilder.From = TableName.FromMappableObject<MerkmalBase>();
            // Only Collection-typed rows are loaded; because each update nulls DataType, a
            // converted row no longer matches, so a rerun skips it.
            selectBuilder.Where = FieldValueComparer.FromMappableObject<MerkmalBase>(MerkmalBase.Fields.DataType.Name, Operator.Equals, MerkmalDataType.Collection);

            var merkmale = MySqlHandler.SqlExecuteMapAll<List<MerkmalBase>, MerkmalBase>(selectBuilder);
            int i = 0;

            // Parallelism is capped at twice the handler's connection count, which bounds how many
            // updates run at once.
            Parallel.ForEach(merkmale, new ParallelOptions() { MaxDegreeOfParallelism = MySqlHandler.Current.ConnectionCount * 2 },
                new Action<MerkmalBase>(item =>
                {
                    // Interlocked.Increment gives each worker a unique running number, and only
                    // every tenth one prints. Example: j = 50 of 200 rows prints 25%. Workers run
                    // concurrently, so the printed percentages can appear out of order.
                    var j = Interlocked.Increment(ref i);
                    if ((j % 10) == 0)
                    {
                        Console.CursorLeft = 0;
                        Console.Write((Math.Round((double)j / merkmale.Count() * 100d)).ToString() + "%");
                    }
                    // Data must hold at least three bytes; a shorter array throws here, and
                    // Parallel.ForEach rethrows it wrapped in an AggregateException.
                    byte rByte = item.Data[0];
                    byte gByte = item.Data[1];
                    byte bByte = item.Data[2];
                    Color color = new Color(rByte, gByte, bByte);
                    
                    MySqlHandler.SqlExecuteNonQuery(new UpdateBuilder()
                    {
                        SetList = new KeyValuePairCollection()
                        {
                            KeyValuePair.FromMappableObject<Merkmal>(Merkmal.Fields.Colors.Name, color.ToString()),
                            KeyValuePair.FromMappableObject<Merkmal>(Merkmal.Fields.DataType.Name, null),
                            KeyValuePair.FromMappableObject<Merkmal>(Merkmal.Fields.Data.Name, null),
                        },
                        TableName = TableName.FromMappableObject<Merkmal>(),
                        Where = FieldValueComparer.FromMappableObject<Merkmal>(Merkmal.Fields.ID.Name, Operator.Equals, item.ID),
                    });
                }));
            // Ends the progress line, which was overwritten in place by resetting CursorLeft
            // rather than by writing newlines.
            Console.WriteLine();
            return true;
        }
    }
}
