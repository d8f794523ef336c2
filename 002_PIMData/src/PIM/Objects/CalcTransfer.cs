/*
 * Maps one row of table CalcTransfer on an IDObject base: a count, a DateTime and the ID of the
 * User it belongs to. Each setter raises a change notice.
 */
using System;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>Eine Abrechnung von Anfragen eines Benutzers: wie viele Anfragen er wann gestellt hat.</summary>
    [TableName("CalcTransfer")]
    public class CalcTransfer : IDObject
    {
        private int _Count;
        private DateTime _Date;
        private long _UserID;

        [Mappable]
        public int Count
        {
            get { return _Count; }
            set
            {
                _Count = value;
                RaisePropertyChanged(nameof(Count));
            }
        }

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
        /// UserID points to User.ID. As a plain long it is 0 before assignment, never null.
        /// </summary>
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
    }
}
