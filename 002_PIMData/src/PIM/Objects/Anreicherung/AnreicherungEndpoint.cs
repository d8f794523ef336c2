/*
 * Maps one row of the AnreicherungEndpoint table, a remote target described by server, path and
 * login. Each Mappable property is one column, and each setter raises change notification under
 * its own name. Type tells which kind of access the row describes.
 */
using System;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects.Anreicherung
{
    /// <summary>Ein Zugang (FTP oder SSH), auf den die Anreicherung die Ergebnisdatei oder die Bilder legt.</summary>
    [TableName("AnreicherungEndpoint")]
    public class AnreicherungEndpoint : IDObject
    {
        private string _Designation;
        private string _Password;
        private string _Path;
        private string _Server;
        private AnreicherungEndpointType _Type;
        private string _User;

        [Mappable]
        public string Designation
        {
            get { return _Designation; }
            set
            {
                _Designation = value;
                RaisePropertyChanged(nameof(Designation));
            }
        }

        /// <summary>
        /// FTP is 0 and SSH is 1, so a new object defaults to FTP until Type is set.
        /// </summary>
        [Mappable]
        public AnreicherungEndpointType Type
        {
            get { return _Type; }
            set
            {
                _Type = value;
                RaisePropertyChanged(nameof(Type));
            }
        }

        [Mappable]
        public string Server
        {
            get { return _Server; }
            set
            {
                _Server = value;
                RaisePropertyChanged(nameof(Server));
            }
        }

        /// <summary>
        /// Kept exactly as set; nothing here trims or normalises slashes.
        /// </summary>
        [Mappable]
        public string Path
        {
            get { return _Path; }
            set
            {
                _Path = value;
                RaisePropertyChanged(nameof(Path));
            }
        }

        [Mappable]
        public string User
        {
            get { return _User; }
            set
            {
                _User = value;
                RaisePropertyChanged(nameof(User));
            }
        }

        /// <summary>
        /// Mapped and stored as a plain string column like the other fields.
        /// </summary>
        [Mappable]
        public string Password
        {
            get { return _Password; }
            set
            {
                _Password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }
    }
}
