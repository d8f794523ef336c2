using System.Collections.Generic;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>Ein Artikel, wie ihn der PIM-Server ausliefert (<c>api/v1/getproduct</c>): mit seinen Merkmalen und Variationen.</summary>
    public class ServerArtikel : Artikel
    {
        private List<MerkmalBase> _Merkmale = new List<MerkmalBase>();
        private List<ServerArtikelVariation> _Variations = new List<ServerArtikelVariation>();

        public List<MerkmalBase> Merkmale
        {
            get { return _Merkmale; }
            set
            {
                _Merkmale = value;
                RaisePropertyChanged(nameof(Merkmale));
            }
        }

        /// <summary>Die Variationen des Artikels (nur mit <c>loadVariations=true</c> geladen).</summary>
        public List<ServerArtikelVariation> Variations
        {
            get { return _Variations; }
            set
            {
                _Variations = value;
                RaisePropertyChanged(nameof(Variations));
            }
        }
    }
}
