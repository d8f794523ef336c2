// Stand-in for de.BrileTia.Data.ConnectionHandlerException (the maker's framework, not available): a failure of the connection handler.
using System;

namespace de.BrileTia.Data
{
    public class ConnectionHandlerException : Exception
    {
        public ConnectionHandlerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
