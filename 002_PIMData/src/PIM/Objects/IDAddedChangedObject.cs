/*
 * Adds mapped added and changed stamps to an IDObject: four nullable properties, each raising its
 * own change notice, filled by SetAddedInfo and SetChangedInfo. The two stamp pairs are
 * independent; setting one pair leaves the other as it was.
 */
using System;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    public abstract class IDAddedChangedObject : IDObject, IAddedChangedObject
    {
        private DateTime? _AddedAt;
        private long? _AddedBy;
        private DateTime? _ChangedAt;
        private long? _ChangedBy;

        [Mappable]
        public DateTime? AddedAt
        {
            get { return _AddedAt; }
            set
            {
                _AddedAt = value;
                RaisePropertyChanged(nameof(AddedAt));
            }
        }

        [Mappable]
        public long? AddedBy
        {
            get { return _AddedBy; }
            set
            {
                _AddedBy = value;
                RaisePropertyChanged(nameof(AddedBy));
            }
        }

        [Mappable]
        public DateTime? ChangedAt
        {
            get { return _ChangedAt; }
            set
            {
                _ChangedAt = value;
                RaisePropertyChanged(nameof(ChangedAt));
            }
        }

        [Mappable]
        public long? ChangedBy
        {
            get { return _ChangedBy; }
            set
            {
                _ChangedBy = value;
                RaisePropertyChanged(nameof(ChangedBy));
            }
        }

        /// <summary>
        /// Uses local time from DateTime.Now; a null user still stamps the time but leaves AddedBy
        /// null.
        /// </summary>
        public void SetAddedInfo(User user)
        {
            AddedAt = DateTime.Now;
            AddedBy = user?.ID;
        }

        /// <summary>
        /// Works like SetAddedInfo for the changed pair and does not touch AddedAt or AddedBy.
        /// </summary>
        public void SetChangedInfo(User user)
        {
            ChangedAt = DateTime.Now;
            ChangedBy = user?.ID;
        }
    }
}
