/*
 * Extends the enrichment configuration with display fields and a ready-to-copy PimTools command
 * line. The command line is built from Beschreibung, Token and FileName and then cached. Each of
 * those three setters clears the cache through the private setter, which raises a change
 * notification, so a bound view reads the property again and gets a rebuilt string.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.PIM.Objects.Anreicherung;
using System;

namespace de.BrileTia.PIM.Editor.Objects
{
    class EditorAnreicherungConfig : AnreicherungConfig
    {
        private string _CommandLine;

        private string _ImageEndpointName;

        private string _OutputEndpointName;

        private string _UserName;

        public override string Beschreibung
        {
            get
            {
                return base.Beschreibung;
            }

            set
            {
                base.Beschreibung = value;
                CommandLine = null;
            }
        }

        public string CommandLine
        {
            get
            {
                // Puts each parameter on its own line: a caret for cmd line continuation, a
                // newline, a tab, then the quoted name=value pair. For example, ParamLine("file",
                // "a.csv") gives ^, a newline, a tab, then "file=a.csv".
                string ParamLine(string param, string val)
                {
                    return $" ^{Environment.NewLine}\t\"{param}={val}\"";
                }

                // Null marks the cache as stale; a null Beschreibung, Token or FileName is
                // inserted as an empty value.
                if (_CommandLine == null)
                {
                    _CommandLine = "PimTools.exe" + ParamLine("command", "AnreicherungV2")
                        + ParamLine("beschreibung", Beschreibung)
                        + ParamLine("token", Token)
                        + ParamLine("file", FileName);
                }
                return _CommandLine;
            }
            private set
            {
                _CommandLine = value;
                RaisePropertyChanged("CommandLine");
            }
        }

        public override string FileName
        {
            get
            {
                return base.FileName;
            }

            set
            {
                base.FileName = value;
                CommandLine = null;
            }
        }

        /// <summary>
        /// The endpoint and user name fields are not part of the command line, so setting them
        /// leaves the cached string as it is.
        /// </summary>
        [Mappable(Direction = MapDirection.RightObject)]
        public string ImageEndpointName
        {
            get
            {
                return _ImageEndpointName;
            }

            set
            {
                _ImageEndpointName = value;
                RaisePropertyChanged("ImageEndpointName");
            }
        }

        [Mappable(Direction = MapDirection.RightObject)]
        public string OutputEndpointName
        {
            get
            {
                return _OutputEndpointName;
            }

            set
            {
                _OutputEndpointName = value;
                RaisePropertyChanged("OutputEndpointName");
            }
        }

        public override string Token
        {
            get
            {
                return base.Token;
            }

            set
            {
                base.Token = value;
                CommandLine = null;
            }
        }

        [Mappable(Direction = MapDirection.RightObject)]
        public string UserName
        {
            get
            {
                return _UserName;
            }

            set
            {
                _UserName = value;
                RaisePropertyChanged("UserName");
            }
        }
    }
}
