// Stand-in for de.BrileTia.Data.ConnectionHandlerBase's IDisposable part (the maker's framework, not available): closes the open connections.
using System;

namespace de.BrileTia.Data
{
    public abstract partial class ConnectionHandlerBase<TConnection, TCommand, TDataReader, TTransaction, TConnectionStringBuilder> : IDisposable
    {
        /// <summary>Closes every open connection; a later command connects again.</summary>
        public void Dispose()
        {
            while (connections.TryTake(out var connection))
            {
                connection.Dispose();
                openCount--;
            }
        }
    }
}
