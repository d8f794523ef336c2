/*
 * Adds an HTTP Basic Authorization header, built from the user's name and Passwort field, to
 * WebClient or HttpWebRequest headers. SendRequest creates a WebClient, adds the header, runs the
 * caller's callback and disposes the client afterwards. The async variant awaits the callback
 * inside the using block, so the client stays alive until the returned task completes.
 */
using de.BrileTia.PIM.Objects;
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace de.BrileTia.PIM.Data
{
    public static class WebRequestHandler
    {
        /// <summary>
        /// Returns the same client, so the call can be chained.
        /// </summary>
        public static WebClient AddUserInfo(this WebClient client, User user)
        {
            AddUserInfo(client.Headers, user);

            return client;
        }

        public static HttpWebRequest AddUserInfo(this HttpWebRequest request, User user)
        {
            AddUserInfo(request.Headers, user);

            return request;
        }


        public static T SendRequest<T>(User user, Func<WebClient, T> callback)
        {
            using(WebClient client = new WebClient())
            {
                AddUserInfo(client, user);

                return callback(client);
            }
        }

        /// <summary>
        /// Reuses the generic overload by wrapping the action in a function that returns null.
        /// </summary>
        public static void SendRequest(User user, Action<WebClient> callback)
        {
            SendRequest<object?>(user, (wc) =>
            {
                callback(wc);

                return null;
            });
        }

        public static async Task<T> SendRequestAsync<T>(User user, Func<WebClient, Task<T>> callback)
        {
            using(WebClient client = new WebClient())
            {
                AddUserInfo(client, user);

                return await callback(client);
            }
        }       

        private static void AddUserInfo(WebHeaderCollection coll, User user)
        {
            // For example, username a with Passwort b gives the header value "Basic YTpi", the
            // Base64 of the UTF-8 bytes of "a:b".
            coll[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user.Username + ":" + user.Passwort));
        }
    }
}
