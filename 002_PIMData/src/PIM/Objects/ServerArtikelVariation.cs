using System.Collections.Generic;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>Eine Variation, wie sie der PIM-Server ausliefert (<c>api/v1/getvariations</c>): mit ihren Merkmalen und Bildern.</summary>
    public class ServerArtikelVariation : ArtikelVariation
    {
        private List<MerkmalBase> _Merkmale = new List<MerkmalBase>();
        private List<string> _Pictures = new List<string>();

        public List<MerkmalBase> Merkmale
        {
            get { return _Merkmale; }
            set
            {
                _Merkmale = value;
                RaisePropertyChanged(nameof(Merkmale));
            }
        }

        /// <summary>Die Dateinamen der Bilder der Variation (wie <c>api/v1/pictures</c>).</summary>
        public List<string> Pictures
        {
            get { return _Pictures; }
            set
            {
                _Pictures = value;
                RaisePropertyChanged(nameof(Pictures));
            }
        }
    }
}
