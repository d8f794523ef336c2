/*
 * Extends Lieferant with the lists the server delivers alongside a supplier: GLNs, contacts and
 * logo file names. Each list starts empty, so a new object reads as having none. The setters
 * accept any list, null included, and raise PropertyChanged for the replaced reference.
 */
using System.Collections.Generic;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>Ein Lieferant, wie ihn der PIM-Server ausliefert (<c>api/v1/manufacturer</c>): mit GLNs, Kontakten und Logos.</summary>
    public class ServerLieferant : Lieferant
    {
        private List<GLN> _GLNs = new List<GLN>();
        private List<Lieferantenkontakt> _Kontakte = new List<Lieferantenkontakt>();
        private List<string> _Logos = new List<string>();

        /// <summary>
        /// Adding to or removing from a list raises no notification; only assigning a new list
        /// does.
        /// </summary>
        public List<GLN> GLNs
        {
            get { return _GLNs; }
            set
            {
                _GLNs = value;
                RaisePropertyChanged(nameof(GLNs));
            }
        }

        public List<Lieferantenkontakt> Kontakte
        {
            get { return _Kontakte; }
            set
            {
                _Kontakte = value;
                RaisePropertyChanged(nameof(Kontakte));
            }
        }

        /// <summary>Die Dateinamen der Logos des Lieferanten (wie <c>api/v1/logos</c>).</summary>
        public List<string> Logos
        {
            get { return _Logos; }
            set
            {
                _Logos = value;
                RaisePropertyChanged(nameof(Logos));
            }
        }
    }
}
