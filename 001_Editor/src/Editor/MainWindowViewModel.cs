/*
 * Holds layout state for the main window: a lazily created database info view model and a
 * narrow-layout switch that decides the column count.
 */
using de.BrileTia.Core.UI;

namespace de.BrileTia.PIM.Editor
{
    class MainWindowViewModel : NotifyBase
	{
		#region Fields

		DBInfoControlViewModel _DBInfoViewModel;
        bool _UseNarrowLayout;

		#endregion

		#region Public Properties

		public DBInfoControlViewModel DBInfoViewModel
		{
			get
			{
				if (_DBInfoViewModel == null)
				{
					_DBInfoViewModel = new DBInfoControlViewModel();
				}
				return _DBInfoViewModel;
			}
			set 
			{
				this._DBInfoViewModel = value;
				RaisePropertyChanged(nameof(DBInfoViewModel));
			}
		}

        public int NumberOfColumns
        {
            get => UseNarrowLayout ? 3 : 5;
        }

        public bool UseNarrowLayout
        {
            get => _UseNarrowLayout;
            set 
            {
                this._UseNarrowLayout = value;
                RaisePropertyChanged(nameof(UseNarrowLayout));
                // NumberOfColumns is derived from UseNarrowLayout, 3 when narrow and 5 otherwise,
                // so bindings to it are notified here.
                RaisePropertyChanged(nameof(NumberOfColumns));
            }
        }

        #endregion
    }
}
