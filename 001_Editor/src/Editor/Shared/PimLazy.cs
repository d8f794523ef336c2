/*
 * Lazily loaded single value read by a scalar MySQL query, built either from a fixed SelectBuilder
 * or from a factory. When a factory is given, Load calls it again on every load and replaces the
 * stored builder.
 */
using System;
using de.BrileTia.Data; 
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.UI;
using MySqlConnector;

namespace de.BrileTia.PIM.Editor
{
    public class PimLazy<T> : AsyncLazyBase<T>
    {
        private readonly Func<SelectBuilder> getSelectBuilder;
        private SelectBuilder sb;

        public PimLazy(SelectBuilder sb) 
        { 
            this.sb = sb; 
        }

        public PimLazy(Func<SelectBuilder> getSelectBuilder)
        {
            this.getSelectBuilder = getSelectBuilder;
        }

        protected override T Load()
        {
            if(getSelectBuilder != null)
            {
                sb = getSelectBuilder();
            }
            // The builder is cast to QueryBuilder for SqlExecuteScalar, and the scalar result is
            // returned as T.
            return ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteScalar<T>((QueryBuilder)sb);
        }
    }
}
