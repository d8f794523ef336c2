using de.BrileTia.PIM.Editor.VerkauferdatenImport.DB;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport
{
    /// <summary>
    /// A <see cref="VerkauferFile"/> the user can select for loading its rows.
    /// </summary>
    class SelectableVerkauferFile : VerkauferFile, ISelectableIDObject
    {
        private bool _IsSelected;



        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
    }
}
