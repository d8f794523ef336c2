/*
 * Handles user login and supplier-based read limits on top of the mapper-based SQL builders. Login
 * first tries the selritia service account, then loads the user by name and runs the password,
 * role, active, minimum-role and flag checks in a fixed order. It returns a LoginResult holding
 * either a failure message or the user plus the supplier IDs from its limit rows. AddSupplierLimit
 * turns such an ID list into an IN or NOT IN condition inside an AND group on a SelectBuilder.
 * GetSelritiaUser makes sure the service account has a row in the user table and inserts one when
 * none is found.
 */
using de.BrileTia.Core;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace de.BrileTia.PIM.Data
{
    public static class UserHelper
    {
        /// <summary>
        /// The builder is returned unchanged when there is no list, when the limit type is None, or
        /// when a blacklist is empty, since an empty blacklist forbids nothing.
        /// </summary>
        public static SelectBuilder AddSupplierLimit<T>(this SelectBuilder sb, string supplierIDPropertyName, IEnumerable<long>? liefIDList, SupplierAccessLimitType type) where T : Core.Mapper.MappableObject
        {
            if(liefIDList is null || type == SupplierAccessLimitType.None || (type == SupplierAccessLimitType.BlackList && liefIDList.IsEmpty()))
                return sb;

            // Only an empty whitelist reaches this branch, and any earlier Where condition is
            // overwritten.
            if(liefIDList.IsEmpty())
            {
                //der benutzer darf auf keine Lieferanten zugreifen
                sb.Where = new RawCommand("0");
            }
            else
            {
                // Existing conditions are kept by adding to an AND group, so the supplier check
                // narrows the query instead of replacing it.
                AndWhere andWhere;

                //checken ob schon ein Where Statement im select builder für die Privilegien da ist
                andWhere = sb.Where as AndWhere;
                //falls es noch keins gibt neu erstellen und hinzufügen
                if(andWhere is null)
                {
                    // The previous condition becomes the first member of the new group.
                    andWhere = new AndWhere(sb.Where);
                    sb.Where = andWhere;
                }

                // For example, a whitelist of 5 and 7 yields a condition that the supplier ID is
                // in (5, 7). A blacklist of the same IDs yields not in (5, 7).
                InBuilder<long> inBuilder;

                //bei der Whitelist muss der Lieferant in der Liste enthalten sein damit der Datensatz gelesen werden darf
                inBuilder = InBuilder<long>.CreateFromMappableObject<T>(supplierIDPropertyName, liefIDList, true, InBuilderNoItemsBehavior.None, false);

                if(type == SupplierAccessLimitType.BlackList)
                {
                    //bei der Blacklist muss der Lieferant NICHT in der Liste enthalten sein damit der Datensatz gelesen werden darf
                    inBuilder.IsNot = true;
                }

                andWhere.Add(inBuilder);
            }

            return sb;
        }

        /// <summary>
        /// Starts from User.SelritiaUser and sets its ID to the ID of the row whose username is
        /// selritia.
        /// </summary>
        public static User GetSelritiaUser()
        {
            User user;


            user = User.SelritiaUser;


            // When no row matches, the null scalar becomes 0, and that value triggers the insert
            // below.
            user.ID = ConnectionHandler.SqlExecuteScalar<long?>(new SelectBuilder
            {
                Fields = Field.FromMappableObject<User>(nameof(User.ID), true),
                From = TableName.FromMappableObject<User>(),
                Where = FieldValueComparer.FromMappableObject<User>(nameof(User.Username), Operator.Equal, "selritia", true)
            }) ?? 0;

            if(user.ID == 0)
            {
                // The ID is set to whatever executing the insert builder returns.
                user.ID = ConnectionHandler.SqlExecuteNonQuery(user.ToInsertBuilder(false));
            }

            return user;
        }

        /// <summary>
        /// Returns null when the user has no supplier limit. Otherwise it returns every limit row
        /// whose IDUser equals the user's ID.
        /// </summary>
        public static List<UserLieferantenEinschraenkung> GetUserLieferantenEinschraenkung(this User user)
        {
            if(user.LimitSupplierAccess == SupplierAccessLimitType.None)
                return null!;

            return ConnectionHandler.SqlExecuteMapAll<List<UserLieferantenEinschraenkung>, UserLieferantenEinschraenkung>(new SelectBuilder
            {
                Fields = TableName.FromMappableObject<UserLieferantenEinschraenkung>(),
                From = TableName.FromMappableObject<UserLieferantenEinschraenkung>(),
                Where = FieldValueComparer.FromMappableObject<UserLieferantenEinschraenkung>(nameof(UserLieferantenEinschraenkung.IDUser), Operator.Equal, user.ID, true)
            });
        }

        /// <summary>
        /// Either a failure message or the logged-in user, plus the supplier IDs used for the
        /// access limit.
        /// </summary>
        public class LoginResult
        {
            public LoginResult(bool success, string? failMessage, User? user, IEnumerable<long>? supplierIds)
            {
                Success = success;
                FailMessage = failMessage;
                User = user;

                // A null ID list leaves UserSupplierAccessLimit null, so callers can tell an
                // unlimited user from one with an empty list.
                if(supplierIds != null)
                {

                    UserSupplierAccessLimit = new HashSet<long>(supplierIds);
                }
            }

            public string? FailMessage { get; }

            public bool Success { get; }

            public User? User { get; }

            public HashSet<long>? UserSupplierAccessLimit { get; }

            /// <summary>
            /// This lets a result be tested directly, as in if(Login(...)).
            /// </summary>
            public static implicit operator bool(LoginResult res) => res.Success;
        }

        /// <summary>
        /// Only the username selritia, in any letter case, triggers a database lookup. Any other
        /// name returns false without a query.
        /// </summary>
        public static bool IsSelritiaUserLogin(string username, string password, out User? user)
        {
            //der Service-Benutzer meldet sich mit dem Passwort an, das in seiner Zeile gespeichert ist
            User? stored = string.Equals(username, "selritia", StringComparison.OrdinalIgnoreCase) ? ConnectionHandler.SqlExecuteMapSingle<User>(new SelectBuilder
            {
                Fields = Field.All,
                From = TableName.FromMappableObject<User>(),
                Where = FieldValueComparer.FromMappableObject<User>(nameof(User.Username), Operator.Equal, "selritia", true)
            }) : null;

            // Login fails if the row is missing or inactive, or if the salted hash of the given
            // password differs from the stored hash.
            if(stored is null || !stored.IsActive || stored.Passwort != User.GenerateUserPasswordHash(password, stored.PasswordSalt))
            {
                user = null;

                return false;
            }


            // On success, the user returned is the one built by GetSelritiaUser, not the row read
            // above.
            user = GetSelritiaUser();

            return true;
        }

        
        

        /// <summary>
        /// Returns the first failure found, in this order: unknown name, wrong password, no role,
        /// inactive, role below minRole, missing flags.
        /// </summary>
        public static LoginResult Login(string username, string password, UserRole minRole, UserAccessFlags? flags)
        {


            User user;

            // The service account skips the role and flag checks and gets no supplier list.
            if(IsSelritiaUserLogin(username, password, out user))
            {
                return new LoginResult(true, null, user!, null!);
            }


            user = ConnectionHandler.SqlExecuteMapSingle<User>(new SelectBuilder
            {
                Fields = Field.All,
                From = TableName.FromMappableObject<User>(),
                Where = FieldValueComparer.FromMappableObject<User>(nameof(User.Username), Operator.Equal, username, true)
            });

            if(user is null)
            {
                return new LoginResult(false, "Username nicht gefunden!", null, null);
            }

            if(user.Passwort != User.GenerateUserPasswordHash(password, user.PasswordSalt))
            {
                return new LoginResult(false, "Passwort falsch!", null, null);
            }

            if(user.UserRole is UserRole.None)
            {
                return new LoginResult(false, "User hat keine zugewiesenen Rechte!", null, null);
            }

            if(!user.IsActive)
            {
                return new LoginResult(false, "Der Benutzer it als inaktiv gekennzeichnet!", null, null);
            }

            // The comparison rule lives in Objects.UserHelper.CheckAccess.
            if(!Objects.UserHelper.CheckAccess(user.UserRole, minRole))
            {
                return new LoginResult(false, $"Der Benutzer hat die Rolle {user.UserRole} benötigt aber mindestens die Rolle {minRole}", null, null);
            }

            // Every requested flag must be set. For example, if A|B is requested and the user has
            // only A, then A & (A|B) gives A, which differs from A|B, so login fails.
            if(flags.HasValue && (user.EditorAccessFlags & flags.Value) != flags.Value)
            {
                return new LoginResult(false, $"Der Benutzer hat die Zugriffsflags '{user.EditorAccessFlags}' benötigt aber '{flags.Value}'", null, null);
            }

            // The stored hash is replaced by the entered plain password. WebRequestHandler builds
            // its Basic Authorization header from this field.
            user.Passwort = password;

            var cons = GetUserLieferantenEinschraenkung(user);

            // When the user has no limit, cons is null, so no supplier set is created.
            return new LoginResult(true, null, user, cons?.Select(e => e.IDLieferant));
        }

    }
}
