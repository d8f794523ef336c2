/*
 * Configures a selection list of users. The view model is built with an optional
 * connection/transaction pair. The list defines many grid columns and a filter element, and adds
 * two buttons for administrators. Each button is bound by property name to a command on the view
 * model and receives the view model's SelectedItem as parameter. The view model's commands
 * therefore decide both whether the buttons are enabled and what they do.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using de.BrileTia.Data;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using de.BrileTia.UI.Converter;
using MahApps.Metro.IconPacks;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos
{
    class UserListBearbeitenInfos : ListBearbeitenInfos
    {
        /// <summary>
        /// Without a pair, the view model's ConnectionTransactionPair is null.
        /// </summary>
        public UserListBearbeitenInfos() : this(null)
        {
        }

        public UserListBearbeitenInfos(ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> ctpair) :
            base(new UserListEditViewModel() { ConnectionTransactionPair = ctpair })
        {
        }

        public override IEnumerable<Button> AdditionnalControls
        {
            get
            {
                // Every role except Admin gets null and therefore no extra buttons; for Admin a
                // new list with new buttons is built on each read.
                if (App.User.UserRole != UserRole.Admin)
                    return null;
                return new List<Button>()
                {
                    this.GetNewButton(AppEx.AppFindString("changePassword"), nameof(UserListEditViewModel.ChangePasswordCommand), PackIconFontAwesomeKind.KeySolid),
                    this.GetNewButton(AppEx.AppFindString("duplicate"), nameof(UserListEditViewModel.DuplicateUserCommand), PackIconFontAwesomeKind.CopySolid)
                };
            }
        }

        /// <summary>
        /// Selection yields the user's ID rather than the User object.
        /// </summary>
        public override string SelectedValuePath => nameof(User.ID);

        public override IEnumerable<AuswahlBaseColumnInfo> GetColumns()
        {
            return new AuswahlBaseColumnInfo[]
            {
                new AuswahlBaseColumnInfo(AppEx.AppFindString("id"), nameof(User.ID)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("isActive"), new Binding(nameof(User.IsActive)){Converter = new BoolToStringConverter { FalseString = AppEx.AppFindString("no"), TrueString = AppEx.AppFindString("yes")}}),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("username"), nameof(User.Username)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("eMail"), nameof(User.EMail)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("association"), nameof(User.Verband)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("platform"), nameof(User.Platform)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("userRole"), new Binding(nameof(User.UserRole)){Converter = new EnumValueToStringConverter()}),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("name"), nameof(User.CompanyName)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("ceo"), nameof(User.CEOName)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("addresse"), nameof(User.Address)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("postCode"), nameof(User.PostCode)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("maxRequests"), nameof(User.MaxAnfragen)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("requestCount"), Application.Current.FindResource("UserListBearbeitenRequestCountDataTemplate") as DataTemplate),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("lastRequest"), Application.Current.FindResource("UserListBearbeitenRequestLastRequestDateTemplate") as DataTemplate),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("info"), nameof(User.Info)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("addedAt"), new Binding(nameof(User.AddedAt)){StringFormat = "{0:g}"}),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("changedAt"), new Binding(nameof(User.ChangedAt)){StringFormat = "{0:g}"}),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("imageSize"), new Binding(nameof(User.MaxImageSize)){Converter = new EnumValueToStringConverter()}),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("watermark"), new Binding(nameof(User.ImageWatermark)){Converter = new BoolToStringConverter { FalseString = AppEx.AppFindString("no"), TrueString = AppEx.AppFindString("yes")}}),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("enrichmentDisabled"), new Binding(nameof(User.DisableAnreicherung)){Converter = new BoolToStringConverter{FalseString = AppEx.AppFindString("no"), TrueString = AppEx.AppFindString("yes")}}),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("accesses"), new Binding(nameof(User.EditorAccessFlags)){Converter = new UserAccessFlagsToStringConverter()})
            };
        }

        protected override UIElement GetNewFilterElement()
        {
            // No DataContext is set here, so the filter uses whatever DataContext it inherits from
            // the element tree.
            return new Filter.UserListBearbeitenInfosFilter();
        }

        private Button GetNewButton(string tooltip, string commandPropertyName, PackIconFontAwesomeKind icon)
        {
            Button button = new Button();
            // Both bindings name the view model as Source, so they work regardless of the button's
            // DataContext. Because CommandParameter follows SelectedItem, the command always
            // receives the current selection.
            button.SetBinding(ButtonBase.CommandParameterProperty, new Binding(nameof(UserListEditViewModel.SelectedItem)) { Source = ViewModel });
            // commandPropertyName must name a view model property; if none matches, the binding
            // leaves Command null and the button does nothing.
            button.SetBinding(ButtonBase.CommandProperty, new Binding(commandPropertyName) { Source = ViewModel });

            button.Content = new PackIconFontAwesome { Kind = icon, Width = 8, Height = 8 };

            button.ToolTip = tooltip;
            return button;
        }
    }
}
