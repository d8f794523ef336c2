/*
 * Maps one row of the AnreicherungResult table, one enrichment run with its date, input format
 * name and user. Date, FormatName and UserID are mapped like plain columns. UserName is mapped
 * only with MapDirection.RightObject, the same direction used for the joined fields of
 * AnreicherungVariationsResult.
 */
using System;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects.Anreicherung
{
    /// <summary>Eine Anreicherung (ein Lauf): wann, in welchem Eingabeformat und für welchen Benutzer.</summary>
    [TableName("AnreicherungResult")]
    public class AnreicherungResult : IDObject
    {
        private DateTime _Date;
        private string _FormatName;
        private long _UserID;
        private string _UserName;

        /// <summary>
        /// Not nullable, so a new object holds DateTime.MinValue until set.
        /// </summary>
        [Mappable]
        public DateTime Date
        {
            get { return _Date; }
            set
            {
                _Date = value;
                RaisePropertyChanged(nameof(Date));
            }
        }

        /// <summary>
        /// Plain text name of the input format of the run; there is no relation to a format table.
        /// </summary>
        [Mappable]
        public string FormatName
        {
            get { return _FormatName; }
            set
            {
                _FormatName = value;
                RaisePropertyChanged(nameof(FormatName));
            }
        }

        [Mappable]
        [Relation(typeof(User), nameof(User.ID))]
        public long UserID
        {
            get { return _UserID; }
            set
            {
                _UserID = value;
                RaisePropertyChanged(nameof(UserID));
            }
        }

        /// <summary>
        /// Filled only through MapDirection.RightObject, not as a plain column of this table.
        /// </summary>
        [Mappable(Direction = MapDirection.RightObject)]
        public string UserName
        {
            get { return _UserName; }
            set
            {
                _UserName = value;
                RaisePropertyChanged(nameof(UserName));
            }
        }
    }
}
