/*
 * Maps one row of the FTPImageTracker table, the upload log for one variation picture.
 * VariationPictureID alone is the primary key, so each picture has a single row that is updated
 * rather than appended to. The user, the upload time and the last check time are nullable.
 * LastErrorMessage holds text from the most recent problem.
 */
using System;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects.Anreicherung
{
    /// <summary>Ein Eintrag des FTP-Bild-Upload-Protokolls: welches Variationsbild wann von wem hochgeladen und zuletzt geprüft wurde.</summary>
    [TableName("FTPImageTracker")]
    public class FTPImageTracker : MappableNotifyBase
    {
        private DateTime? _DateTimeLastCheck;
        private DateTime? _DateTimeUploaded;
        private string _LastErrorMessage;
        private long? _UserID;
        private long _VariationPictureID;

        /// <summary>
        /// The sole key and a relation to VariationPicture.ID, so a picture has at most one tracker
        /// row. It is virtual, unlike the other columns.
        /// </summary>
        [Mappable]
        [PrimaryKey]
        [Relation(typeof(VariationPicture), nameof(VariationPicture.ID))]
        public virtual long VariationPictureID
        {
            get { return _VariationPictureID; }
            set
            {
                _VariationPictureID = value;
                RaisePropertyChanged(nameof(VariationPictureID));
            }
        }

        /// <summary>
        /// Nullable, so a row can exist without a user.
        /// </summary>
        [Mappable]
        [Relation(typeof(User), nameof(User.ID))]
        public long? UserID
        {
            get { return _UserID; }
            set
            {
                _UserID = value;
                RaisePropertyChanged(nameof(UserID));
            }
        }

        /// <summary>
        /// Nullable, so a row can exist without an upload time; it is set separately from
        /// DateTimeLastCheck.
        /// </summary>
        [Mappable]
        public DateTime? DateTimeUploaded
        {
            get { return _DateTimeUploaded; }
            set
            {
                _DateTimeUploaded = value;
                RaisePropertyChanged(nameof(DateTimeUploaded));
            }
        }

        [Mappable]
        public DateTime? DateTimeLastCheck
        {
            get { return _DateTimeLastCheck; }
            set
            {
                _DateTimeLastCheck = value;
                RaisePropertyChanged(nameof(DateTimeLastCheck));
            }
        }

        /// <summary>
        /// A single string per picture, so a newer message overwrites the older one.
        /// </summary>
        [Mappable]
        public string LastErrorMessage
        {
            get { return _LastErrorMessage; }
            set
            {
                _LastErrorMessage = value;
                RaisePropertyChanged(nameof(LastErrorMessage));
            }
        }
    }
}
