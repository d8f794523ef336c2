// Stand-in for de.BrileTia.Metro.Dialogs.DateRange (the maker's framework, not available; no WPF): a from/to date pair
// that a date-range control binds; each change goes through OnDateChanged.
using System;
using de.BrileTia.Core.UI;

namespace de.BrileTia.Metro.Dialogs
{
    public class DateRange : NotifyBase
    {
        private DateTime? _EndDate;
        private DateTime? _StartDate;

        public DateTime? EndDate
        {
            get => _EndDate;
            set
            {
                var old = _EndDate;
                _EndDate = value;
                RaisePropertyChanged(nameof(EndDate));
                OnDateChanged(_StartDate, _StartDate, old, value);
            }
        }

        public DateTime? StartDate
        {
            get => _StartDate;
            set
            {
                var old = _StartDate;
                _StartDate = value;
                RaisePropertyChanged(nameof(StartDate));
                OnDateChanged(old, value, _EndDate, _EndDate);
            }
        }

        protected virtual void OnDateChanged(DateTime? oldStartDateTime, DateTime? newStartDateTime, DateTime? oldEndDateTime, DateTime? newEndDateTime)
        {
        }
    }
}
