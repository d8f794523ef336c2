/*
 * Maps a row of the User table: login data, company details, role, access flags and supplier
 * limits, with every setter raising PropertyChanged. The password is not kept in clear text,
 * because GenerateUserPasswordHash turns salt and password into a lowercase hex SHA-256 string,
 * the form its summary gives for Passwort. The role is compared by numeric value through
 * UserHelper.CheckAccess, and LimitSupplierAccess says how this user's rows in
 * UserLieferantenEinschraenkung are meant.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    [TableName("User")]
    public class User : IDAddedChangedObject
    {
        private string _Address;
        private string _CEOName;
        private string _CompanyName;
        private bool _DisableAnreicherung;
        private UserAccessFlags _EditorAccessFlags;
        private string _EMail;
        private bool _ImageWatermark;
        private string _Info;
        private bool _IsActive;
        private SupplierAccessLimitType _LimitSupplierAccess;
        private int? _MaxAnfragen;
        private ImageSize _MaxImageSize;
        private string _PasswordSalt;
        private string _Passwort;
        private string _Platform;
        private string _PostCode;
        private string _Username;
        private UserRole _UserRole;
        private string _Verband;

        /// <summary>Der Service-Benutzer "selritia" (jedes Mal ein neues Objekt, noch ohne ID).</summary>
        public static User SelritiaUser => new User
        {
            Username = "selritia",
            UserRole = UserRole.SERVICE,
            IsActive = true,
            EditorAccessFlags = UserAccessFlags.EditorSupplierSerieProduct | UserAccessFlags.CanViewSecuredImages,
        };

        [Mappable(MaxStringLength = 255)]
        public string Address
        {
            get { return _Address; }
            set
            {
                _Address = value;
                RaisePropertyChanged(nameof(Address));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string CEOName
        {
            get { return _CEOName; }
            set
            {
                _CEOName = value;
                RaisePropertyChanged(nameof(CEOName));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string CompanyName
        {
            get { return _CompanyName; }
            set
            {
                _CompanyName = value;
                RaisePropertyChanged(nameof(CompanyName));
            }
        }

        [Mappable]
        public bool DisableAnreicherung
        {
            get { return _DisableAnreicherung; }
            set
            {
                _DisableAnreicherung = value;
                RaisePropertyChanged(nameof(DisableAnreicherung));
            }
        }

        /// <summary>
        /// These are bit flags combined with |. SelritiaUser sets both defined bits, giving the
        /// value 3, while 0 sets none.
        /// </summary>
        [Mappable]
        public UserAccessFlags EditorAccessFlags
        {
            get { return _EditorAccessFlags; }
            set
            {
                _EditorAccessFlags = value;
                RaisePropertyChanged(nameof(EditorAccessFlags));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string EMail
        {
            get { return _EMail; }
            set
            {
                _EMail = value;
                RaisePropertyChanged(nameof(EMail));
            }
        }

        [Mappable]
        public bool ImageWatermark
        {
            get { return _ImageWatermark; }
            set
            {
                _ImageWatermark = value;
                RaisePropertyChanged(nameof(ImageWatermark));
            }
        }

        /// <summary>
        /// Meant for longer free text than the other string fields, so it is marked with a
        /// CArrayLength of 4096 instead of a MaxStringLength of 255.
        /// </summary>
        [Mappable]
        [CArrayLength(4096)]
        public string Info
        {
            get { return _Info; }
            set
            {
                _Info = value;
                RaisePropertyChanged(nameof(Info));
            }
        }

        [Mappable]
        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                _IsActive = value;
                RaisePropertyChanged(nameof(IsActive));
            }
        }

        /// <summary>
        /// For WhiteList and BlackList, the list of suppliers lives in
        /// UserLieferantenEinschraenkung rows whose IDUser is this user's ID.
        /// </summary>
        [Mappable]
        public SupplierAccessLimitType LimitSupplierAccess
        {
            get { return _LimitSupplierAccess; }
            set
            {
                _LimitSupplierAccess = value;
                RaisePropertyChanged(nameof(LimitSupplierAccess));
            }
        }

        /// <summary>
        /// Nullable, so a missing value stays distinct from 0.
        /// </summary>
        [Mappable]
        public int? MaxAnfragen
        {
            get { return _MaxAnfragen; }
            set
            {
                _MaxAnfragen = value;
                RaisePropertyChanged(nameof(MaxAnfragen));
            }
        }

        [Mappable]
        public ImageSize MaxImageSize
        {
            get { return _MaxImageSize; }
            set
            {
                _MaxImageSize = value;
                RaisePropertyChanged(nameof(MaxImageSize));
            }
        }

        /// <summary>
        /// This must be the same salt that was passed to GenerateUserPasswordHash when Passwort was
        /// set, or a recomputed hash will not match.
        /// </summary>
        [Mappable(MaxStringLength = 255)]
        public string PasswordSalt
        {
            get { return _PasswordSalt; }
            set
            {
                _PasswordSalt = value;
                RaisePropertyChanged(nameof(PasswordSalt));
            }
        }

        /// <summary>
        /// Holds the 64-character hash instead of the password, well within the 255 limit.
        /// </summary>
        [Mappable(MaxStringLength = 255)]
        public string Passwort
        {
            get { return _Passwort; }
            set
            {
                _Passwort = value;
                RaisePropertyChanged(nameof(Passwort));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string Platform
        {
            get { return _Platform; }
            set
            {
                _Platform = value;
                RaisePropertyChanged(nameof(Platform));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string PostCode
        {
            get { return _PostCode; }
            set
            {
                _PostCode = value;
                RaisePropertyChanged(nameof(PostCode));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string Username
        {
            get { return _Username; }
            set
            {
                _Username = value;
                RaisePropertyChanged(nameof(Username));
            }
        }

        /// <summary>
        /// CheckAccess compares roles with &gt;=, so Editor (5) passes a check for LAND (3) but
        /// fails one for Import (6). Aliases such as Benutzer and Employee share the value 2 and
        /// cannot be told apart.
        /// </summary>
        [Mappable]
        public UserRole UserRole
        {
            get { return _UserRole; }
            set
            {
                _UserRole = value;
                RaisePropertyChanged(nameof(UserRole));
            }
        }

        [Mappable(MaxStringLength = 255)]
        public string Verband
        {
            get { return _Verband; }
            set
            {
                _Verband = value;
                RaisePropertyChanged(nameof(Verband));
            }
        }

        /// <summary>SHA-256 (hex, klein) von Salt + Passwort, so wie er in <see cref="Passwort"/> gespeichert wird.</summary>
        public static string GenerateUserPasswordHash(string password, string salt)
        {
            // SHA256 instances are disposable, which is why the hashing sits inside a using block.
            using (var sha = SHA256.Create())
            {
                // The salt goes in front of the password and both are UTF-8 encoded, with null
                // counting as empty. For example, salt "ab" with password "cd" hashes the bytes of
                // "abcd".
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes((salt ?? string.Empty) + (password ?? string.Empty)));
                // SHA-256 yields 32 bytes and each byte becomes two hex digits, so the builder is
                // sized for exactly 64 characters.
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    // The format "x2" writes each byte as two lowercase digits with a leading
                    // zero, so the byte 10 becomes "0a" and the output length stays fixed.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
