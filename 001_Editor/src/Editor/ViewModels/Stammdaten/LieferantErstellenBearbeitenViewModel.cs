/*
 * Holds one supplier for a create/edit screen and exposes five sub-list view models (documents,
 * GLNs, contacts, logos, series) that all work on that supplier. Each sub-list is built lazily on
 * its first read and then cached, but only once the supplier counts as saved. For a new supplier
 * the getters return null unless a list was assigned through the setter. IsNewItem is recomputed
 * from the supplier's ID on every read, so the lists become available as soon as the ID turns
 * positive.
 */
using de.BrileTia.Core.UI;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class LieferantErstellenBearbeitenViewModel : NotifyBase
    {
        #region Fields

        /// <summary>
        /// Cached sub-list instances; they stay null until a getter runs for a saved supplier or a
        /// setter assigns them.
        /// </summary>
        LieferantDocumentListEditViewModel _Documents;
        LieferantVerkauferGLNListEditViewModel _GLNs;
        LieferantenkontaktListEditViewModel _Kontakte;
        LogosListViewModel _Logos;
        LieferantSerienListEditViewModel _Serien;

        #endregion //Fields

        #region Constructors

        public LieferantErstellenBearbeitenViewModel(Lieferant lief)
        {
            Lieferant = lief;
        }

        #endregion //Constructors

        #region Properties

        public LieferantDocumentListEditViewModel Documents {
            get {
                // A new supplier has no ID to link rows to yet, so no list is created here and
                // null is returned.
                if (!IsNewItem && _Documents == null) {
                    _Documents = new LieferantDocumentListEditViewModel(Lieferant);
                }
                return _Documents;
            }
            set {
                _Documents = value;
                RaisePropertyChanged(nameof(Documents));
            }
        }

        public LieferantVerkauferGLNListEditViewModel GLNs {
            get {
                if (!IsNewItem && _GLNs == null) {
                    _GLNs = new LieferantVerkauferGLNListEditViewModel(Lieferant);
                }
                return _GLNs;
            }
            set {
                _GLNs = value;
                RaisePropertyChanged(nameof(GLNs));
            }
        }

        /// <summary>
        /// Derived on every call rather than stored: ID 0 or -1 gives true, ID 17 gives false.
        /// </summary>
        public bool IsNewItem {
            get {
                return Lieferant.ID <= 0;
            }
        }

        public LieferantenkontaktListEditViewModel Kontakte {
            get {
                if (!IsNewItem && _Kontakte == null) {
                    _Kontakte = new LieferantenkontaktListEditViewModel(Lieferant);
                }
                return _Kontakte;
            }
            set {
                _Kontakte = value;
                RaisePropertyChanged(nameof(Kontakte));
            }
        }

        /// <summary>
        /// Set once in the constructor and passed unchanged to every sub-list view model.
        /// </summary>
        public Lieferant Lieferant { get; private set; }

        public LogosListViewModel Logos {
            get {
                if (!IsNewItem && _Logos == null) {
                    _Logos = new LogosListViewModel(Lieferant);
                }
                return _Logos;
            }
            set {
                _Logos = value;
                RaisePropertyChanged(nameof(Logos));
            }
        }

        public LieferantSerienListEditViewModel Serien {
            get {
                if (!IsNewItem && _Serien == null) {
                    _Serien = new LieferantSerienListEditViewModel(Lieferant);
                }
                return _Serien;
            }
            set {
                _Serien = value;
                RaisePropertyChanged(nameof(Serien));
            }
        }

        #endregion //Properties
    }
}
