// Stand-in for the maker's registration (de.BrileTia.Registrierung, not available): this machine is never registered.
namespace de.BrileTia.Registrierung
{
    /// <summary>The registration data of a device.</summary>
    public class RegForm
    {
        public long? DeviceID { get; set; }
        public string Standort { get; set; }
    }
}

namespace de.BrileTia.Registrierung.Metro
{
    public static class Registrierung
    {
        /// <summary>Always "not registered": no registration data.</summary>
        public static RegForm GetRegForm(string product) => null;
    }
}
