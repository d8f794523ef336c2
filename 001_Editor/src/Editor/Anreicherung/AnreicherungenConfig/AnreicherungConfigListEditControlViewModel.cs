/*
 * Lists, searches, edits and imports enrichment configurations stored in MySQL, on a WPF list/edit
 * view model. Selecting a row puts a property-by-property clone into EditItem, so edits never
 * touch the listed row. Any change on the clone sets HasUnsavedChanges, which enables Save and
 * Cancel. Save writes the clone back in one transaction, and Cancel re-clones the selected row.
 * The two import commands turn an enrichment V1 command line into a new or updated configuration,
 * reusing or creating its endpoints in one transaction, then reselect the saved row.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using Microsoft.Win32;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.UI.Dialogs;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.Core;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Objects.Anreicherung;
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.UI;
using de.BrileTia.PIM.Tools.Password;
using de.BrileTia.Core.UI;
using de.BrileTia.Core.Mapper;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;
using ITransactionCommandExecutor = de.BrileTia.Data.ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction>;

namespace de.BrileTia.PIM.Editor.Anreicherung.AnreicherungenConfig
{
    /// <summary>
    /// Items are keyed by a long ID. The view model keeps SelectedItem (the row as loaded) and
    /// EditItem (a detached copy) apart until Save.
    /// </summary>
    class AnreicherungConfigListEditControlViewModel : ListEditViewModel<EditorAnreicherungConfig, long>
    {
        /// <summary>
        /// Lazily created backing command for importing from a batch file; created on first get and
        /// reused afterwards.
        /// </summary>
        RelayICommand _AddFromEnrichmentV1BatchFileCommand;
        public ICommand AddFromEnrichmentV1BatchFileCommand
        {
            get
            {
                if (_AddFromEnrichmentV1BatchFileCommand == null)
                {
                    _AddFromEnrichmentV1BatchFileCommand = new RelayICommand(
                        (object p) =>
                        {
                            OpenFileDialog ofd = new OpenFileDialog();
                            // The first filter entry shows .bat and .cmd files; the second allows
                            // any file.
                            ofd.Filter = "Batch|*.bat;*.cmd|*.*|*.*";
                            if (ofd.ShowDialog() != true)
                            {
                                return;
                            }

                            // Written inside the progress callback and read afterwards, so it is
                            // declared outside the lambda.
                            string line = null;

                            ProgressDialog.Show(
                                (ProgressDialog dlg) =>
                                {
                                    // The whole file is read as one string, so later lines stay in
                                    // the text that is passed on.
                                    line = File.ReadAllText(ofd.FileName);
                                    // The search ignores case. Text before the first match is
                                    // dropped, so leading lines such as echo settings do not reach
                                    // the parser. Example: "@echo off\r\nPimTools.exe -user x"
                                    // gives index 11 and keeps "PimTools.exe -user x". With no
                                    // match (index -1) the whole text is kept. A match at index 0
                                    // needs no cut.
                                    int index = line.IndexOf("PimTools.exe", StringComparison.OrdinalIgnoreCase);
                                    if (index > 0)
                                    {
                                        line = line.Substring(index);
                                    }
                                });

                            // The trimmed text is handed to the same import path as a typed
                            // command line.
                            FromEnrichmentV1CommandLine(line);
                        });
                }
                return _AddFromEnrichmentV1BatchFileCommand;
            }
        }

        RelayICommand _AddFromEnrichmentV1CommandLineCommand;
        public ICommand AddFromEnrichmentV1CommandLineCommand
        {
            get
            {
                if (_AddFromEnrichmentV1CommandLineCommand == null)
                {
                    _AddFromEnrichmentV1CommandLineCommand = new RelayICommand(
                        (object p) =>
                        {
                            // A null result is treated as cancel. An empty string is still passed
                            // on to the import.
                            string line = TextEingabeDialog.Show(AppEx.AppFindString("commandLine"));
                            if (line == null)
                            {
                                return;
                            }

                            FromEnrichmentV1CommandLine(line);
                        });
                }
                return _AddFromEnrichmentV1CommandLineCommand;
            }
        }

        RelayICommand _CancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                if (_CancelCommand == null)
                {
                    // Enabled only while there is an edit copy, it has changes and a row is
                    // selected to restore from. Re-cloning the selected row discards the edits,
                    // and the EditItem setter clears the unsaved flag.
                    _CancelCommand = new RelayICommand(
                        (object p) => { return EditItem != null && HasUnsavedChanges && SelectedItem != null; },
                        (object p) => { EditItem = SelectedItem.CloneProperties<EditorAnreicherungConfig>(); });
                }
                return _CancelCommand;
            }
        }

        RelayICommand _ClearImageEndpointCommand;
        public ICommand ClearImageEndpointCommand
        {
            get
            {
                if (_ClearImageEndpointCommand == null)
                {
                    // Enabled only when an image endpoint is set. The ID and the display name are
                    // cleared together so the shown name never refers to a removed ID.
                    _ClearImageEndpointCommand = new RelayICommand(
                        (object p) => { return EditItem != null && EditItem.ImageEndpointID != null; },
                        (object p) =>
                        {
                            EditItem.ImageEndpointID = null;
                            EditItem.ImageEndpointName = null;
                        });
                }
                return _ClearImageEndpointCommand;
            }
        }

        RelayICommand _ClearOutputEndpointCommand;
        public ICommand ClearOutputEndpointCommand
        {
            get
            {
                if (_ClearOutputEndpointCommand == null)
                {
                    // Same as the image endpoint clear, for the output endpoint pair.
                    _ClearOutputEndpointCommand = new RelayICommand(
                        (object p) => { return EditItem != null && EditItem.OutputEndpointID != null; },
                        (object p) =>
                        {
                            EditItem.OutputEndpointID = null;
                            EditItem.OutputEndpointName = null;
                        });
                }
                return _ClearOutputEndpointCommand;
            }
        }

        /// <summary>
        /// The detached copy the editor binds to. It is null when nothing is selected.
        /// </summary>
        EditorAnreicherungConfig _EditItem;
        public EditorAnreicherungConfig EditItem
        {
            get
            {
                return _EditItem;
            }
            set
            {
                // The old copy is unhooked before the swap. Without this, a replaced copy would
                // keep setting HasUnsavedChanges.
                if (_EditItem != null)
                {
                    _EditItem.PropertyChanged -= EditItem_PropertyChanged;
                }
                _EditItem = value;
                if (_EditItem != null)
                {
                    _EditItem.PropertyChanged += EditItem_PropertyChanged;
                }

                // HasEditItem and HasNoEditItem are derived from EditItem and have no setters, so
                // their change is announced here.
                RaisePropertyChanged("EditItem");
                RaisePropertyChanged("HasEditItem");
                RaisePropertyChanged("HasNoEditItem");

                // Reset last, after hooking the new copy, so a freshly loaded or cleared item
                // always starts without unsaved changes.
                HasUnsavedChanges = false;
            }
        }

        public bool HasEditItem
        {
            get { return EditItem != null; }
        }

        public bool HasNoEditItem
        {
            get { return !HasEditItem; }
        }

        public bool HasNoUnsavedChanges
        {
            get { return !HasUnsavedChanges; }
        }

        bool _HasUnsavedChanges;
        public bool HasUnsavedChanges
        {
            get { return _HasUnsavedChanges; }
            // Private so only edits on EditItem, Save and the EditItem setter change it. The
            // inverse property is raised alongside so bindings to either stay in step.
            private set
            {
                _HasUnsavedChanges = value;
                RaisePropertyChanged("HasUnsavedChanges");
                RaisePropertyChanged("HasNoUnsavedChanges");
            }
        }

        RelayICommand _SaveCommand;
        public ICommand SaveCommand
        {
            get
            {
                if (_SaveCommand == null)
                {
                    // Enabled only when there is an edit copy with changes.
                    _SaveCommand = new RelayICommand(
                        (object p) => { return EditItem != null && HasUnsavedChanges; },
                        (object p) => 
                        {
                            ProgressDialog.Show(
                                (ProgressDialog pd) =>
                                {
                                    // All three steps share one transaction. The old row is passed
                                    // along with the edited copy to UpdateItem, then to
                                    // UpdateOldItemAfterUpdate.
                                    ConnectionHandler.SqlUseTransaction(
                                        (ITransactionCommandExecutor cmd) =>
                                        {
                                            UpdateItem(SelectedItem, EditItem, cmd);
                                            UpdateOldItemAfterUpdate(SelectedItem, EditItem);

                                            PostUpdate(EditItem, true);

                                            // Cleared only after the update steps return. If any
                                            // of them throws, the flag stays set and Save remains
                                            // available.
                                            HasUnsavedChanges = false;
                                        });
                                });
                        });
                }
                return _SaveCommand;
            }
        }

        public override EditorAnreicherungConfig SelectedItem
        {
            get
            {
                return base.SelectedItem;
            }
            set
            {
                // The base setter runs first, and then the editor is fed. A null selection clears
                // the editor instead of cloning.
                base.SelectedItem = value;

                if (value == null)
                {
                    EditItem = null;
                    return;
                }

                // A clone, not the row itself, so edits stay out of the list until Save.
                EditItem = value.CloneProperties<EditorAnreicherungConfig>();
            }
        }

        RelayICommand _SelectImageEndpointCommand;
        public ICommand SelectImageEndpointCommand
        {
            get
            {
                if (_SelectImageEndpointCommand == null)
                {
                    // Enabled whenever there is an edit copy. On OK, the chosen endpoint's ID and
                    // Designation are copied into the image pair; a cancelled dialog changes
                    // nothing.
                    _SelectImageEndpointCommand = new RelayICommand(
                        (object p) => { return EditItem != null; },
                        (object p) =>
                        {
                            var dlg = new AnreicherungEndpointAuswahlDialog();
                            if (dlg.ShowDialog() != true)
                            {
                                return;
                            }

                            // The dialog's SelectedItem is read without a null check once the
                            // dialog returns true.
                            EditItem.ImageEndpointID = dlg.SelectedItem.ID;
                            EditItem.ImageEndpointName = dlg.SelectedItem.Designation;
                        });
                }
                return _SelectImageEndpointCommand;
            }
        }

        RelayICommand _SelectOutputEndpointCommand;
        public ICommand SelectOutputEndpointCommand
        {
            get
            {
                if (_SelectOutputEndpointCommand == null)
                {
                    // Same flow as the image endpoint selection, writing to the output endpoint
                    // pair instead.
                    _SelectOutputEndpointCommand = new RelayICommand(
                        (object p) => { return EditItem != null; },
                        (object p) =>
                        {
                            var dlg = new AnreicherungEndpointAuswahlDialog();
                            if (dlg.ShowDialog() != true)
                            {
                                return;
                            }

                            EditItem.OutputEndpointID = dlg.SelectedItem.ID;
                            EditItem.OutputEndpointName = dlg.SelectedItem.Designation;
                        });
                }
                return _SelectOutputEndpointCommand;
            }
        }

        protected override IWhereBuilder GetAdditionalWhere()
        {
            // No search text means no extra condition; null is returned rather than an empty OR.
            if (String.IsNullOrEmpty(SearchText))
            {
                return null;
            }
            // A row matches when any one of the three LIKE conditions matches: token, description,
            // or the owning user's name.
            OrWhere where = new OrWhere();

            where.Add
            (
                LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<EditorAnreicherungConfig>
                (
                    "Token",
                    SearchText,
                    true
                )
            );

            where.Add
            (
                LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<EditorAnreicherungConfig>
                (
                    "Beschreibung",
                    SearchText,
                    true
                )
            );

            where.Add
            (
                LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<User>
                (
                    "Username",
                    SearchText,
                    true
                )
            );

            return where;
        }

        protected override EditorAnreicherungConfig GetNewAddItem(ITransactionCommandExecutor ctpair)
        {
            // A user must be picked first. Cancelling returns null instead of a new item.
            UserAuswahlDialog dlg = new UserAuswahlDialog(ctpair);

            if (dlg.ShowDialog() != true)
            {
                return null;
            }

            // The base creates the item, and then token, owner and default input format are filled
            // in. The token is generated from the chosen username.
            EditorAnreicherungConfig o = base.GetNewAddItem(ctpair);
            o.Token = AnreicherungConfig.GenerateToken(dlg.SelectedItem.Username);

            o.UserID = dlg.SelectedItem.ID;
            // New items default to the Upload file format's name as their input format.
            o.InputFormat = (new FileFormatInfos.Upload()).Name;
            o.UserName = dlg.SelectedItem.Username;

            return o;
        }

        protected override SelectBuilder GetSelelectBuilder()
        {
            // Selects all configuration columns, plus the user's Username mapped to UserName, plus
            // both endpoint designations through subqueries.
            SelectBuilder sweb = new SelectBuilder();

            sweb.Fields = new FieldCollection()
            {
                TableName.FromMappableObject<EditorAnreicherungConfig>(),
                Field.FromMappableObject<User, EditorAnreicherungConfig>
                (
                    "Username", 
                    "UserName"
                ),
                SelectEPName("OutputEndpointID", "OutputEndpointName"),
                SelectEPName("ImageEndpointID", "ImageEndpointName"),
            };

            // A left join, so configurations whose user row is missing are still listed, with an
            // empty user name.
            sweb.From = JoinBuilder.FromMappableRelation<EditorAnreicherungConfig, User>
                (
                    Join.Left
                );

            // The list is ordered by description, ascending.
            sweb.OrderBy = OrderBy.FromMappableObject<EditorAnreicherungConfig>
                (
                    "Beschreibung",
                    SortDirection.Ascending,
                    true
                );

            return sweb;
        }

        protected override bool ModifyItem(EditorAnreicherungConfig copy)
        {
            // Editing goes through EditItem and SaveCommand. Calling this override throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        protected override void PostAdd(EditorAnreicherungConfig newItem)
        {
            // Selects the newly added row by its ID, which also loads it into the editor through
            // the selection.
            this.SelectedValue = newItem.ID;
        }

        /// <summary>
        /// Resolves one endpoint from prefixed arguments. It returns an existing row with the same
        /// server, path, user and type; otherwise it inserts a new one, or returns null when
        /// server, user or password is blank. Callers use null to try the next prefix.
        /// </summary>
        static AnreicherungEndpoint FromV1CommandLineCreateOrGetEndpoint
            (
                ITransactionCommandExecutor ctpair,
                CommandLineArgumentCollection args,
                string prefix,
                AnreicherungEndpointType type
            )
        {
            // Keys are the prefix plus a suffix. For example, the prefix "SSHBilder" reads
            // SSHBilderServer, SSHBilderUser, SSHBilderPassword, SSHBilderPath and SSHBilderType.
            string server = args.ValueAs<string>(prefix + "Server");
            string user = args.ValueAs<string>(prefix + "User");
            string password = args.ValueAs<string>(prefix + "Password");
            string path = args.ValueAs<string>(prefix + "Path");
            string passtype = args.ValueAs<string>(prefix + "Type");

            // The password is decrypted only when the Type argument is "Secret" (any case) and a
            // password is present. Otherwise it is used as given.
            if (!String.IsNullOrWhiteSpace(passtype) &&
                passtype.Equals("Secret", StringComparison.OrdinalIgnoreCase) &&
                !String.IsNullOrWhiteSpace(password))
            {
                password = PasswortTool.Decrypt(password);
            }

            // The lookup compares server, path, user and type only. A stored endpoint with a
            // different password is still reused as is.
            AnreicherungEndpoint endPoint = ctpair.ExecuteMapSingle<AnreicherungEndpoint>
            (
                new SelectBuilder()
                {
                    Fields = Field.All,
                    From = TableName.FromMappableObject<AnreicherungEndpoint>(),
                    Where = new AndWhere
                    {
                        FieldValueComparer.FromMappableObject<AnreicherungEndpoint>
                        (
                            "Server",
                            Operator.Equals,
                            server,
                            true
                        ),
                        FieldValueComparer.FromMappableObject<AnreicherungEndpoint>
                        (
                            "Path",
                            Operator.Equals,
                            path,
                            true
                        ),
                        FieldValueComparer.FromMappableObject<AnreicherungEndpoint>
                        (
                            "User",
                            Operator.Equals,
                            user,
                            true
                        ),
                        FieldValueComparer.FromMappableObject<AnreicherungEndpoint>
                        (
                            "Type",
                            Operator.Equals,
                            type,
                            true
                        ),
                    }
                }
            );

            if (endPoint != null)
            {
                return endPoint;
            }

            // Path may be blank, but a new endpoint needs server, user and password.
            if
            (
                String.IsNullOrWhiteSpace(server) ||
                String.IsNullOrWhiteSpace(user) ||
                String.IsNullOrWhiteSpace(password)
            )
            {
                return null;
            }

            endPoint = new AnreicherungEndpoint
            {
                Designation = type.ToString().ToLower() + "://" + user + "@" + server + "/" + path,
                Server = server,
                Path = path,
                User = user,
                Password = password,
                Type = type,
            };

            // The value returned by ExecuteNonQuery for this insert is stored as the new
            // endpoint's ID, and callers copy it into the configuration.
            endPoint.ID = ctpair.ExecuteNonQuery
                (
                    endPoint.ToInsertBuilder(false)
                );

            return endPoint;
        }

        void EditItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change on the current copy counts as an edit. This includes changes
            // made by the select and clear endpoint commands.
            HasUnsavedChanges = true;
        }

        void FromEnrichmentV1CommandLine(string line)
        {
            // The work runs inside a progress dialog. Message boxes and list updates go through
            // the passed Dispatcher d.
            ProgressDialog.Show(
                (ProgressDialog dlg, Dispatcher d) =>
                {
                    // The "user" argument is required and must name an existing user; otherwise an
                    // exception stops the import.
                    CommandLineArgumentCollection args = CommandLineArgument.ParseRaw(line);
                    string username = args.ValueAs<string>("user");

                    if (username == null)
                    {
                        throw new Exception("No 'user' arg");
                    }

                    User user = ConnectionHandler.SqlExecuteMapSingle<User>
                    (
                        new SelectBuilder()
                        {
                            Fields = Field.All,
                            From = TableName.FromMappableObject<User>(),
                            Where = FieldValueComparer.FromMappableObject<User>
                            (
                                "Username",
                                Operator.Equals,
                                username,
                                true
                            )
                        }
                    );

                    if (user == null)
                    {
                        throw new Exception("User not found");
                    }

                    // The input format comes from the "type" argument. Together with the user it
                    // identifies an existing configuration.
                    string format = args.ValueAs<string>("type");

                    EditorAnreicherungConfig ret = ConnectionHandler.SqlExecuteMapSingle<EditorAnreicherungConfig>
                        (
                            new SelectBuilder()
                            {
                                Fields = Field.All,
                                From = TableName.FromMappableObject<EditorAnreicherungConfig>(),
                                Where = new AndWhere
                                {
                                    FieldValueComparer.FromMappableObject<EditorAnreicherungConfig>
                                    (
                                        "UserID",
                                        Operator.Equals,
                                        user.ID,
                                        true
                                    ),
                                    FieldValueComparer.FromMappableObject<EditorAnreicherungConfig>
                                    (
                                        "InputFormat",
                                        Operator.Equals,
                                        format,
                                        true
                                    )
                                }
                            }
                        );

                    // The short-circuit skips the question when nothing was found, which also
                    // keeps ret.Beschreibung from being read on null. Answering No builds a fresh
                    // configuration with a new token; Yes overwrites the found one.
                    if 
                    (
                        ret == null ||
                        d.Invoke
                        (
                            () =>
                            {
                                return MetroMessageBox.Show
                                (
                                    messageBoxText: AppEx.AppFindString("enrichmentConfigXForUserYWithFormatZExistsUpdateQuestion", ret.Beschreibung, user.Username, format), 
                                    caption: AppEx.AppFindString("updateItem"),
                                    button: MetroMessageBoxButton.YesNo, 
                                    icon: MessageBoxImage.Question,
                                    startupLocation: WindowStartupLocation.CenterOwner,
                                    flyoutMode: true,
                                    enterIsDefaultYes: false,
                                    buttonNameYes: AppEx.AppFindString("updateItem"),
                                    buttonNameNo: AppEx.AppFindString("createNew")
                                );
                            }
                        )
                        == MessageBoxResult.No
                    )
                    {
                        ret = new EditorAnreicherungConfig();
                        ret.Token = AnreicherungConfig.GenerateToken(user.Username);
                    }

                    // Owner and user name are set in both cases, so a new and an updated
                    // configuration end up with the same owner fields.
                    ret.UserID = user.ID;
                    ret.UserName = user.Username;

                    ret.FileName = args.ValueAs<string>("inputFile");
                    ret.InputFormat = args.ValueAs<string>("type");
                    // These flags depend only on whether the key is present, not on its value. A
                    // missing key sets them to false, even on an updated configuration.
                    ret.InputHasHeader = args.ContainsKey("InputHasHeader");
                    ret.InputIsEnriched = args.ContainsKey("eingabeIstAngereichert");

                    ret.ImageFileNameFormat = args.ValueAs<string>("ImageNameFormat");

                    ret.OutputFormat = args.ValueAs<OutputFileFormat>("outputFormat");
                    ret.OutputRemoveDuplicates = args.ContainsKey("removeDuplicateEANs");
                    ret.OutputRemoveWithoutPicture = args.ContainsKey("removeIfNoPicturePresent");

                    // Endpoint creation and the configuration save share one transaction.
                    ConnectionHandler.SqlUseTransaction
                    (
                        (ITransactionCommandExecutor trans) =>
                        {
                            // FTP output arguments are tried first, then SSH. When neither yields
                            // an endpoint, the output endpoint fields are left as they were, so an
                            // updated configuration keeps its old one.
                            AnreicherungEndpoint ep = FromV1CommandLineCreateOrGetEndpoint(trans, args, "RemoteAnreicherung", AnreicherungEndpointType.FTP);
                            if (ep == null)
                            {
                                ep = FromV1CommandLineCreateOrGetEndpoint(trans, args, "SSHAnreicherung", AnreicherungEndpointType.SSH);
                            }

                            if (ep != null)
                            {
                                ret.OutputEndpointID = ep.ID;
                                ret.OutputEndpointName = ep.Designation;
                            }

                            // The image endpoint is resolved the same way, with FTPPicture first
                            // and then SSHBilder.
                            ep = FromV1CommandLineCreateOrGetEndpoint(trans, args, "FTPPicture", AnreicherungEndpointType.FTP);
                            if (ep == null)
                            {
                                ep = FromV1CommandLineCreateOrGetEndpoint(trans, args, "SSHBilder", AnreicherungEndpointType.SSH);
                            }

                            if (ep != null)
                            {
                                ret.ImageEndpointID = ep.ID;
                                ret.ImageEndpointName = ep.Designation;
                            }

                            // A nonzero ID means an existing row was kept, so it is updated with
                            // no old item passed. Otherwise it is inserted.
                            if (ret.ID != 0)
                            {
                                UpdateItem(null, ret, trans);
                            }
                            else
                            {
                                InsertItem(ret, trans);
                            }
                        }
                    );

                    // Runs on the UI thread after the transaction. Items is cleared, and then the
                    // saved configuration is selected by its ID.
                    d.Invoke
                    (
                        () => 
                        {
                            Items = null;
                            SelectedValue = ret.ID;
                        }
                    );
                }
            );
        }

        /// <summary>
        /// Builds a correlated subquery that reads an endpoint's Designation where its ID equals
        /// the given configuration column. The result is aliased into the given
        /// EditorAnreicherungConfig field; it is used once for the output endpoint and once for the
        /// image endpoint.
        /// </summary>
        SubqueryField SelectEPName(string idFieldName, string aliasFieldName)
        {
            SubqueryField field = new SubqueryField()
            {
                Select = new SelectBuilder()
                {
                    Fields = Field.FromMappableObject<AnreicherungEndpoint>
                    (
                        "Designation",
                        true
                    ),
                    From = TableName.FromMappableObject<AnreicherungEndpoint>(),
                    Where = FieldComparer.FromMappableObject<AnreicherungEndpoint, AnreicherungConfig>
                    (
                        "ID",
                        Operator.Equals,
                        idFieldName
                    )
                }
            };

            field.Alias = new MappableFieldReference<EditorAnreicherungConfig>
            (
                aliasFieldName,
                false
            );

            return field;
        }
    }
}
