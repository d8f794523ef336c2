/*
 * Maintains the user list on top of ListEditViewModel. The query orders by user name and is
 * narrowed by the search text and the active-only filter; adding asks for a name and a password,
 * and modifying renames a user. Two extra commands act on one passed User: one writes a new salt
 * and hash straight to the database, the other clones a user under a new name together with its
 * supplier restrictions in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MySqlConnector;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Die Benutzer (mit Anfragezahlen, EditorUser), nach Benutzername; Anlegen fragt Name und Passwort ab, Ändern den Namen.
    /// Administratoren setzen Passwörter neu (ChangePasswordCommand) und legen Kopien eines Benutzers an, mit seinen
    /// Lieferanten-Einschränkungen (DuplicateUserCommand). Filter: nur aktive Benutzer.
    /// </summary>
    class UserListEditViewModel : ListEditViewModel<EditorUser, long>
    {
        private RelayICommand<User> _ChangePasswordCommand;
        private RelayICommand<User> _DuplicateUserCommand;
        private bool _OnlyActiveFilter;

        /// <summary>
        /// The command is enabled only when a user is passed. An empty input (null or "") stops
        /// before any change, while a password of spaces is accepted.
        /// </summary>
        public ICommand ChangePasswordCommand => _ChangePasswordCommand ??= new RelayICommand<User>(p => p != null, p =>
        {
            var password = TextEingabeDialog.Show(AppEx.AppFindString("newPassword"));
            if (string.IsNullOrEmpty(password))
            {
                return;
            }
            try
            {
                // Each change gets a fresh 32-character hex salt, because the "N" format drops the
                // hyphens of the Guid.
                var salt = Guid.NewGuid().ToString("N");
                var hash = User.GenerateUserPasswordHash(password, salt);
                // This runs outside any transaction and matches the row by the user's ID.
                ConnectionHandler.SqlExecuteNonQuery(new UpdateBuilder
                {
                    SetList = new KeyValuePairCollection
                    {
                        KeyValuePair.FromMappableObject<User>(nameof(User.PasswordSalt), salt),
                        KeyValuePair.FromMappableObject<User>(nameof(User.Passwort), hash),
                    },
                    TableName = TableName.FromMappableObject<User>(),
                    Where = FieldValueComparer.FromMappableObject<User>(nameof(User.ID), Operator.Equal, p.ID),
                });
                // The in-memory user is updated only after the database update succeeded, so a
                // failure leaves the old salt and hash on the object.
                p.PasswordSalt = salt;
                p.Passwort = hash;
            }
            catch (Exception ex)
            {
                MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"), MetroMessageBoxButton.OK, MessageBoxImage.Error);
            }
        });

        public ICommand DuplicateUserCommand => _DuplicateUserCommand ??= new RelayICommand<User>(p => p != null, p =>
        {
            var username = TextEingabeDialog.Show(AppEx.AppFindString("username"));
            if (string.IsNullOrWhiteSpace(username))
            {
                return;
            }
            try
            {
                var copy = p.CloneMappable<User, EditorUser>();
                copy.Username = username;
                // The new name is checked against UniqueFields before anything is written; an
                // exception here goes to the catch and nothing is inserted.
                UniqueHelper.CheckIsUnique(copy, ProcessMode.Insert, null, UniqueFields);
                copy.SetAddedInfo(App.User);
                ConnectionHandler.SqlUseTransaction(ctpair =>
                {
                    // The value returned by the insert becomes the copy's ID and is used for the
                    // restriction rows below.
                    copy.ID = ctpair.ExecuteNonQuery(copy.ToInsertBuilder(false));
                    var limits = ctpair.ExecuteMapAll<List<UserLieferantenEinschraenkung>, UserLieferantenEinschraenkung>(new SelectBuilder
                    {
                        Fields = TableName.FromMappableObject<UserLieferantenEinschraenkung>(),
                        From = TableName.FromMappableObject<UserLieferantenEinschraenkung>(),
                        Where = FieldValueComparer.FromMappableObject<UserLieferantenEinschraenkung>(nameof(UserLieferantenEinschraenkung.IDUser), Operator.Equal, p.ID),
                    });
                    // Each restriction row of the source user is inserted again with only IDUser
                    // changed, so the source and the copy end up with the same supplier limits.
                    foreach (var limit in limits)
                    {
                        limit.IDUser = copy.ID;
                        ctpair.ExecuteNonQuery(limit.ToInsertBuilder(true));
                    }
                });
                // The copy is added to the list only after the transaction finished without an
                // exception.
                Items.Add(copy);
            }
            catch (Exception ex)
            {
                MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"), MetroMessageBoxButton.OK, MessageBoxImage.Error);
            }
        });

        public bool OnlyActiveFilter
        {
            get => _OnlyActiveFilter;
            set
            {
                _OnlyActiveFilter = value;
                RaisePropertyChanged(nameof(OnlyActiveFilter));
                // The loaded items are dropped after the change is raised, and GetAdditionalWhere
                // reads the new flag when the list is queried again.
                Items = null;
            }
        }

        /// <summary>
        /// The Username property is mapped to its database field name, which the uniqueness check
        /// of a duplicated user uses.
        /// </summary>
        protected override string[] UniqueFields => UniqueHelper.TranslatePropNamesToFieldNames<User>(nameof(User.Username));

        protected override IWhereBuilder GetAdditionalWhere()
        {
            var where = new AndWhere();
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                where.Add(Like.FromMappableObject<User>(nameof(User.Username), "%" + SearchText + "%"));
            }
            if (OnlyActiveFilter)
            {
                where.Add(FieldValueComparer.FromMappableObject<User>(nameof(User.IsActive), Operator.Equal, true));
            }
            // For example, the search "ad" with the filter on gives Username LIKE '%ad%' AND
            // IsActive = true; with neither set, null means no extra condition.
            return where.HasValues ? where : null;
        }

        protected override EditorUser GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            var username = TextEingabeDialog.Show(AppEx.AppFindString("username"));
            // A blank name cancels adding, while the password only has to be non-empty.
            if (string.IsNullOrWhiteSpace(username))
            {
                return null;
            }
            var password = TextEingabeDialog.Show(AppEx.AppFindString("password"));
            if (string.IsNullOrEmpty(password))
            {
                return null;
            }
            // New users start active with role Normal and their own salt, from which the hash
            // below is computed.
            var user = new EditorUser { Username = username, PasswordSalt = Guid.NewGuid().ToString("N"), IsActive = true, UserRole = UserRole.Normal };
            user.Passwort = User.GenerateUserPasswordHash(password, user.PasswordSalt);
            return user;
        }

        protected override SelectBuilder GetSelelectBuilder()
        {
            var sb = base.GetSelelectBuilder();
            // This keeps the base query over all columns and only adds the order by user name.
            sb.OrderBy = OrderBy.FromMappableObject<User>(nameof(User.Username));
            return sb;
        }

        protected override bool ModifyItem(EditorUser copy)
        {
            var username = TextEingabeDialog.Show(AppEx.AppFindString("username"), lastValue: copy.Username);
            // A blank name or an unchanged one returns false, meaning there is nothing to save,
            // and only the user name can be changed here.
            if (string.IsNullOrWhiteSpace(username) || username == copy.Username)
            {
                return false;
            }
            copy.Username = username;
            return true;
        }
    }
}
