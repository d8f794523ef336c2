/*
 * Shows the User record for the bound user ID as this control's content. Each ID change runs
 * LoadUserName: a null ID clears the content, and a cached user is shown at once. Otherwise a
 * background task loads the user from the database under a per-ID lock, caches it in this instance
 * and hands it to the UI thread.
 */
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using MySqlConnector;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace de.BrileTia.PIM.Editor.Controls
{
    public class UserNameDisplay : System.Windows.Controls.ContentControl
    {
        /// <summary>
        /// Registered with a null default, and every change runs UserIDProperty_Changed, so setting
        /// this property is what starts a lookup.
        /// </summary>
        public static readonly System.Windows.DependencyProperty UserIDProperty = System.Windows.DependencyProperty.Register("UserID", typeof(long?), typeof(UserNameDisplay), new System.Windows.PropertyMetadata(null, UserIDProperty_Changed));

        /// <summary>
        /// Keyed by user ID and owned by this control instance, so separate UserNameDisplay
        /// controls never share entries.
        /// </summary>
        private readonly ConcurrentDictionary<long, CacheElement> cache = new ConcurrentDictionary<long, CacheElement>();
        private class CacheElement
        {
            public User user;
            /// <summary>
            /// Held while a task loads or publishes this entry, so tasks for the same ID run their
            /// queries one after another.
            /// </summary>
            public readonly object lockObj = new object();
        }

        
        public long? UserID
        {
            get { return (long?)GetValue(UserIDProperty); }
            set { SetValue(UserIDProperty, value); }
        }

        private static void UserIDProperty_Changed(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            UserNameDisplay inst = d as UserNameDisplay;
            if (inst == null) return;
            inst.LoadUserName((long?)e.NewValue);
        }

        private void LoadUserName(long? newValue)
        {
            if (!newValue.HasValue)
            {
                this.Content = null;
                return;
            }
            CacheElement value;
            // An entry whose user is still null is either loading or failed, so the code falls
            // through to the background path, which waits on the entry's lock.
            if(cache.TryGetValue(newValue.Value, out value) && value.user != null)
            {
                this.Content = value.user;
                return;
            }

            Task.Run(() =>
            {
                var element = cache.GetOrAdd(newValue.Value, new CacheElement());
                
                lock (element.lockObj)//Nur 1 Prozess im Durchlauf
                {
                    // Checked again inside the lock, so a task queued behind a successful load
                    // reuses that result and does not query again.
                    if (element.user == null)
                    {
                        try
                        {
                            SelectBuilder select = new SelectBuilder();
                            select.Fields = Field.All;
                            select.From = TableName.FromMappableObject<User>();
                            select.Where = FieldValueComparer.FromMappableObject<PIM.Objects.User>("ID", Operator.Equals, newValue, true);
                            // A missing row is stored as an empty User, so that ID is not queried
                            // again. If the query throws, user stays null and the next lookup
                            // retries.
                            element.user =
                            ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteMapSingle<User>(select) ?? new User();
                        }
                        catch (Exception) { }//da zu Zeit der Ausführung die Verbindung nicht mehr offen sein sollte
                    }
                    // Invoke blocks this task, which still holds the lock, until the UI thread has
                    // applied the result.
                    this.Dispatcher.Invoke(() =>
                    {
                        User user = element.user;
                        if (UserID != newValue) return this.Content; // the ID changed meanwhile: its own lookup shows it
                        return this.Content = user;
                    });
                }
            });
            
        }
        public UserNameDisplay()
        {

        }
    }
}
