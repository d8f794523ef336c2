using System.Collections.Generic;
using System.Linq;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using Xunit;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tests
{
    /// <summary>The built SQL, run against MariaDB rows.</summary>
    public class SqlBuilderTests
    {
        private readonly long[] ids;

        public SqlBuilderTests()
        {
            Database.Connect();
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder { TableName = TableName.FromMappableObject<Lieferant>() });
            ids = new[] { "Alpha", "Beta", "Gamma" }
                .Select(n => ConnectionHandler.SqlExecuteNonQuery(new Lieferant { Description = n, ShortCutIM32 = n.Substring(0, 2) }.ToInsertBuilder(false)))
                .ToArray();
        }

        private static List<string> Names(SelectBuilder sb)
        {
            return ConnectionHandler.SqlExecuteMapAll<List<Lieferant>, Lieferant>(sb).Select(l => l.Description).OrderBy(n => n).ToList();
        }

        [Fact]
        public void AddSupplierLimit_FiltersByListAndType()
        {
            SelectBuilder All() => PimMappableHelper.GetSelectAll<Lieferant>(
                FieldValueComparer.FromMappableObject<Lieferant>(nameof(Lieferant.Description), Operator.NotEquals, "Delta"));

            Assert.Equal(3, Names(All().AddSupplierLimit<Lieferant>(nameof(Lieferant.ID), new[] { ids[0] }, SupplierAccessLimitType.None)).Count);
            Assert.Equal(new[] { "Alpha" }, Names(All().AddSupplierLimit<Lieferant>(nameof(Lieferant.ID), new[] { ids[0] }, SupplierAccessLimitType.WhiteList)));
            Assert.Equal(new[] { "Beta", "Gamma" }, Names(All().AddSupplierLimit<Lieferant>(nameof(Lieferant.ID), new[] { ids[0] }, SupplierAccessLimitType.BlackList)));
            Assert.Empty(Names(All().AddSupplierLimit<Lieferant>(nameof(Lieferant.ID), new long[0], SupplierAccessLimitType.WhiteList)));
        }

        [Fact]
        public void WhereAndInConditions_SelectTheMatchingRows()
        {
            var sb = PimMappableHelper.GetSelectAll<Lieferant>(new OrWhere
            {
                FieldValueComparer.FromMappableObject<Lieferant>(nameof(Lieferant.Description), Operator.Equal, "Alpha"),
                new AndWhere
                {
                    InBuilder<long>.CreateFromMappableObject<Lieferant>(nameof(Lieferant.ID), ids.Skip(1)),
                    FieldValueComparer.FromMappableObject<Lieferant>(nameof(Lieferant.ID), Operator.Higher, ids[1]),
                },
            });
            Assert.Equal(new[] { "Alpha", "Gamma" }, Names(sb));

            var notIn = InBuilder<long>.CreateFromMappableObject<Lieferant>(nameof(Lieferant.ID), ids.Take(2));
            notIn.IsNot = true;
            Assert.Equal(new[] { "Gamma" }, Names(PimMappableHelper.GetSelectAll<Lieferant>(notIn)));
        }

        [Fact]
        public void Aggregates_CountSumMaxAndIfNull()
        {
            long Scalar(ISelectField f) => ConnectionHandler.SqlExecuteScalar<long>(new SelectBuilder { Fields = f, From = TableName.FromMappableObject<Lieferant>() });

            Assert.Equal(3, Scalar(Count.All));
            Assert.Equal(ids.Sum(), Scalar(Sum.FromMappableObject<Lieferant>(nameof(Lieferant.ID))));
            Assert.Equal(ids.Max(), Scalar(Max.FromMappableObject<Lieferant>(nameof(Lieferant.ID))));
            Assert.Equal(5, ConnectionHandler.SqlExecuteScalar<long>(new SelectBuilder
            {
                Fields = new IfNull(Max.FromMappableObject<Lieferant>(nameof(Lieferant.ID)), 5),
                From = TableName.FromMappableObject<Lieferant>(),
                Where = new RawCommand("0"),
            }));
        }
    }
}
