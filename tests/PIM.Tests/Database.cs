using de.BrileTia.PIM.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace de.BrileTia.PIM.Tests
{
    /// <summary>Connects the data library to the local MariaDB (database lspim, made by .ci/db-setup) the way the programs do.</summary>
    public static class Database
    {
        private static MySqlHandler handler;

        public static MySqlHandler Connect()
        {
            if (handler == null)
            {
                var settings = new Settings { ServerEndpointName = PimServerConnectionpoints.LocalServerAndDBName };
                handler = new MySqlHandler(settings);
                handler.Connect();
            }
            return handler;
        }
    }
}
