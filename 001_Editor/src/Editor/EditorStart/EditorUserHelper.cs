/*
 * Attached properties that enable or disable UI elements by the current user's access flags or
 * role, plus an extension that adds the user's supplier restriction to a SelectBuilder. Each
 * property's change callback sets IsEnabled from the new value, so the result is computed when the
 * value is set or changed. Clearing the value or running in the designer leaves the element
 * enabled.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Controls;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using de.BrileTia.UI.Controls;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor
{
    static class EditorUserHelper
    {
        #region Private Fields

        private const string Category = "LS-PIM Editor";

        #endregion Private Fields
        #region Public Methods

        /// <summary>
        /// Forwards to the overload with the app's supplier access limit and the user's
        /// LimitSupplierAccess setting.
        /// </summary>
        public static SelectBuilder AddSupplierLimit<T>(this SelectBuilder sb, string supplierIDPropertyName) where T : MappableObject
        {
            return sb.AddSupplierLimit<T>(supplierIDPropertyName, App.UserSupplierAccessLimit, App.User.LimitSupplierAccess);
        }

        /// <summary>
        /// The attributes only place the property in the designer's category and list the types it
        /// is offered for.
        /// </summary>
        [System.ComponentModel.Category(Category)]
        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        [AttachedPropertyBrowsableForType(typeof(MenuItem))]
        [AttachedPropertyBrowsableForType(typeof(Button))]
        [AttachedPropertyBrowsableForType(typeof(Tile))]
        [AttachedPropertyBrowsableForType(typeof(OpenWindowTile))]
        [AttachedPropertyBrowsableForType(typeof(OpenWindowMenuItem))]
        public static UserAccessFlags? GetUserHasAccess(DependencyObject obj)
        {
            return (UserAccessFlags?)obj.GetValue(UserHasAccessProperty);
        }

        [System.ComponentModel.Category(Category)]
        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        [AttachedPropertyBrowsableForType(typeof(MenuItem))]
        [AttachedPropertyBrowsableForType(typeof(Button))]
        [AttachedPropertyBrowsableForType(typeof(Tile))]
        [AttachedPropertyBrowsableForType(typeof(OpenWindowTile))]
        [AttachedPropertyBrowsableForType(typeof(OpenWindowMenuItem))]
        public static UserRole? GetUserHasRole(DependencyObject obj)
        {
            return (UserRole?)obj.GetValue(UserHasRoleProperty);
        }

        public static void SetUserHasAccess(DependencyObject obj, UserAccessFlags? role)
        {
            obj.SetValue(UserHasAccessProperty, role);
        }

        public static void SetUserHasRole(DependencyObject obj, UserRole? role)
        {
            obj.SetValue(UserHasRoleProperty, role);
        }

        #endregion Public Methods
        #region Private Methods

        /// <summary>
        /// Objects that are not UIElements have no IsEnabled and are ignored.
        /// </summary>
        private static void UserHasAccessProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement el)
            {
                return;
            }

            // A null value or design mode enables the element, so clearing the property turns the
            // element back on and controls appear enabled in the designer.
            if (e.NewValue is not UserAccessFlags role || d.IsInDesignMode())
            {
                el.IsEnabled = true;
                return;
            }

            // With no user the comparison with true fails and the element is disabled. HasFlag
            // needs all bits of a combined value, so two flags require both.
            el.IsEnabled = App.User?.EditorAccessFlags.HasFlag(role) == true;
        }

        private static void UserHasRoleProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement el)
            {
                return;
            }

            if (e.NewValue is not UserRole role || d.IsInDesignMode())
            {
                el.IsEnabled = true;
                return;
            }

            // Role access is decided by CheckAccess on the current user's role.
            el.IsEnabled = App.User.UserRole.CheckAccess(role);
        }
        #endregion Private Methods
        #region Public Fields

        /// <summary>
        /// The default is null, so the callback runs only once a different value is set.
        /// </summary>
        public static readonly DependencyProperty UserHasAccessProperty =
            DependencyProperty.RegisterAttached("UserHasAccess",
                typeof(UserAccessFlags?),
                typeof(EditorUserHelper),
                new PropertyMetadata(null, UserHasAccessProperty_Changed));

        public static readonly DependencyProperty UserHasRoleProperty =
            DependencyProperty.RegisterAttached("UserHasRole",
                typeof(UserRole?),
                typeof(EditorUserHelper),
                new PropertyMetadata(null, UserHasRoleProperty_Changed));

        #endregion Public Fields
    }
}
