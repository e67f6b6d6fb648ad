/*
 * Stores and checks user accounts through stored procedures, opening a new SqlConnection from
 * DB.ConnectionString on each call. Login names, passwords and new passwords are checked against
 * one regular expression before any query runs, and passwords are sent only as the output of
 * Common.GetSHA1Password. Lookup methods build User instances whose setters revalidate what the
 * database returns. Create and Update write an instance's fields back, and Create and
 * ChangePassword turn the procedure's integer scalar into a success flag and a message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using webSCADA.BLL;
using System.Text.RegularExpressions;
using System.Web;

namespace webSCADA.DAL
{
    public class User
    {
        /// <summary>
        /// \w matches letters, digits and underscore, including Unicode letters in .NET, and the
        /// anchors require the whole string to be 3 to 20 of them. For example, "ab" and "a-b"
        /// fail, while "op_01" passes.
        /// </summary>
        internal static readonly Regex Pattern = new Regex(@"^\w{3,20}$");
        /// <summary>
        /// Message used for each ArgumentException raised when a value fails Pattern.
        /// </summary>
        public static readonly string PatternInfo = @"只能是数字、字线、下划线的组合，且只能是3-20个字符";

        private string _Name;
        private string _LoginName;
        private string _Password;
        private string _Role;

        public int UserID { get; internal set; }

        public string Name
        {
            get
            {
                return _Name;
            }
            internal set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentNullException();
                _Name = value;
            }
        }

        public string LoginName
        {
            get
            {
                return _LoginName;
            }
            internal set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentNullException();
                // Loaders assign through this setter, so a stored login name that fails Pattern
                // makes the whole read throw.
                if (!Pattern.IsMatch(value))
                    throw new ArgumentException(PatternInfo, "LoginName");
                _LoginName = value;
            }
        }

        public string Password
        {
            get
            {
                return _Password;
            }
            // No validation here. A null value tells Update to leave the stored password
            // unchanged, and the value stays plain text until it is hashed at write time.
            internal set
            {
                _Password = value;
            }
        }

        public string Role
        {
            get
            {
                return _Role;
            }
            internal set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentNullException();
                // Accepts either a key or a value of Common.Roles, so either form may be held in
                // Role; anything else throws ArgumentOutOfRangeException.
                if (!Common.Roles.ContainsKey(value) && !Common.Roles.ContainsValue(value))
                    throw new ArgumentOutOfRangeException("Role","不存在该角色");
                _Role = value;
            }
        }

        /// <summary>
        /// All three strings must match Pattern, which also limits passwords to 3 to 20 word
        /// characters. Both passwords are hashed before sending, so the procedure compares hashes:
        /// -1 means the old password did not match, 1 means success, and 0 or any other value is an
        /// unknown failure.
        /// </summary>
        internal static Tuple<bool, string> ChangePassword(string LoginName, string Password, string NewPassword)
        {
            if (string.IsNullOrWhiteSpace(LoginName))
                throw new ArgumentNullException();
            if (!Pattern.IsMatch(LoginName))
                throw new ArgumentException(PatternInfo, "LoginName");
            if (string.IsNullOrWhiteSpace(Password))
                throw new ArgumentNullException();
            if (!Pattern.IsMatch(Password))
                throw new ArgumentException(PatternInfo, "Password");
            if (string.IsNullOrWhiteSpace(NewPassword))
                throw new ArgumentNullException();
            if (!Pattern.IsMatch(NewPassword))
                throw new ArgumentException(PatternInfo, "NewPassword");

            Tuple<bool, string> ret = null;
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_User_ChangePassword]";
                    cmd.Parameters.Add("@LoginName", SqlDbType.NVarChar, 20).Value = LoginName;
                    // The hash, not the plain text, is sent; NChar pads a shorter value to 40
                    // characters.
                    cmd.Parameters.Add("@Password", SqlDbType.NChar, 40).Value = Common.GetSHA1Password(Password);
                    cmd.Parameters.Add("@NewPassword", SqlDbType.NChar, 40).Value = Common.GetSHA1Password(NewPassword);
                    conn.Open();
                    int result = (int)cmd.ExecuteScalar();
                    switch (result)
                    {
                        case -1:
                            ret = Tuple.Create<bool, string>(false, "旧密码错误");
                            break;
                        case 1:
                            ret = Tuple.Create<bool, string>(true, "修改成功");
                            break;
                        // default shares the case 0 branch, so any unexpected return code also
                        // yields the unknown-failure message.
                        default:
                        case 0:
                            ret = Tuple.Create<bool, string>(false, "修改密码失败,未知原因。");
                            break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Applies the same input checks as ChangePassword. The procedure's scalar is unboxed
        /// straight to bool, so a NULL or non-boolean result throws.
        /// </summary>
        internal static bool ValidateUser(string LoginName, string Password)
        {
            if (string.IsNullOrWhiteSpace(LoginName))
                throw new ArgumentNullException();
            if (!Pattern.IsMatch(LoginName))
                throw new ArgumentException(PatternInfo, "LoginName");
            if (string.IsNullOrWhiteSpace(Password))
                throw new ArgumentNullException();
            if (!Pattern.IsMatch(Password))
                throw new ArgumentException(PatternInfo, "Password");

            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_User_ValidateUser]";
                    cmd.Parameters.Add("@LoginName", SqlDbType.NVarChar, 20).Value = LoginName;
                    cmd.Parameters.Add("@Password", SqlDbType.NChar, 40).Value = Common.GetSHA1Password(Password);
                    conn.Open();
                    return (bool)cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when there are no users. Password is never read,
        /// so loaded users have a null Password.
        /// </summary>
        internal static List<User> Gets()
        {
            List<User> users = null;
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_User_Gets]";
                    conn.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            users = new List<User>();
                            while (reader.Read())
                            {
                                // The setters validate each row after encoding. A blank name, a
                                // login name outside Pattern, or a role missing from Common.Roles
                                // aborts the whole list with an exception.
                                users.Add(new User()
                                {
                                    UserID = reader.GetInt32(0),
                                    Name = HttpUtility.HtmlEncode(reader.GetString(1)),
                                    LoginName = HttpUtility.HtmlEncode(reader.GetString(2)),
                                    Role = HttpUtility.HtmlEncode(reader.GetString(3)),
                                });
                            }
                        }
                    }
                }
            }
            return users;
        }

        /// <summary>
        /// The Pattern failure here throws ArgumentException without the PatternInfo message.
        /// Returns null when no account matches.
        /// </summary>
        internal static User GetByLoginName(string LoginName)
        {
            if (string.IsNullOrWhiteSpace(LoginName))
                throw new ArgumentNullException();
            if (!Pattern.IsMatch(LoginName))
                throw new ArgumentException();

            User user = null;
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_User_GetByLoginName]";
                    // The parameter is the HTML-encoded form of the login name, not the raw
                    // argument.
                    cmd.Parameters.Add("@LoginName", SqlDbType.NVarChar, 20).Value = HttpUtility.HtmlEncode(LoginName);
                    conn.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            user = new User()
                            {
                                UserID = reader.GetInt32(0),
                                Name = HttpUtility.HtmlEncode(reader.GetString(1)),
                                LoginName = HttpUtility.HtmlEncode(reader.GetString(2)),
                                Role = HttpUtility.HtmlEncode(reader.GetString(3)),
                            };
                        }
                    }
                }
            }
            return user;
        }

        /// <summary>
        /// Returns null when the ID matches nothing.
        /// </summary>
        internal static User GetByUserID(int UserID)
        {
            User user = null;
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_User_GetByUserID]";
                    cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;
                    conn.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            user = new User()
                            {
                                UserID = reader.GetInt32(0),
                                Name = HttpUtility.HtmlEncode(reader.GetString(1)),
                                LoginName = HttpUtility.HtmlEncode(reader.GetString(2)),
                                Role = HttpUtility.HtmlEncode(reader.GetString(3)),
                            };
                        }
                    }
                }
            }
            return user;
        }

        /// <summary>
        /// Returns true only when exactly one row is reported affected.
        /// </summary>
        internal static bool Delete(int UserID)
        {
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_User_Delete]";
                    cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;
                    conn.Open();
                    return cmd.ExecuteNonQuery() == 1;
                }
            }
        }

        /// <summary>
        /// Sends UserID as the key with Name, Role and, optionally, a new password; LoginName is
        /// not sent. Returns true only when one row was affected.
        /// </summary>
        internal bool Update()
        {
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_User_Update]";
                    cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = UserID;
                    // The parameter size is 10 characters, so no more than that is sent for Name.
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 10).Value = Name;
                    // When Password is null, DBNull replaces the hash, so the procedure receives
                    // NULL for the password.
                    if (Password == null)
                        cmd.Parameters.Add("@Password", System.Data.SqlDbType.NChar, 40).Value = DBNull.Value;
                    else
                        cmd.Parameters.Add("@Password", System.Data.SqlDbType.NChar, 40).Value = BLL.Common.GetSHA1Password(Password);
                    cmd.Parameters.Add("@Role", System.Data.SqlDbType.NVarChar, 20).Value = Role;
                    conn.Open();
                    return cmd.ExecuteNonQuery() == 1;
                }
            }
        }

        /// <summary>
        /// Password is hashed here, so it must be set before calling. The parameters have no size,
        /// so SqlClient sizes each one from its value. The scalar maps -1 to an existing account, 1
        /// to created, and anything else to an unknown failure.
        /// </summary>
        internal Tuple<bool, string> Create()
        {
            Tuple<bool, string> ret = null;
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_User_Create]";
                    cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar).Value = Name;
                    cmd.Parameters.Add("@LoginName", System.Data.SqlDbType.NVarChar).Value = LoginName;
                    cmd.Parameters.Add("@Password", System.Data.SqlDbType.NVarChar).Value = BLL.Common.GetSHA1Password(Password);
                    cmd.Parameters.Add("@Role", System.Data.SqlDbType.NVarChar).Value = Role;
                    conn.Open();
                    int ret_v = (int)cmd.ExecuteScalar();
                    switch (ret_v)
                    {
                        case -1:
                            ret = Tuple.Create<bool, string>(false, "帐号已经存在");
                            break;
                        case 1:
                            ret = Tuple.Create<bool, string>(true, "创建成功");
                            break;
                        default:
                        case 0:
                            ret = Tuple.Create<bool, string>(false, "创建失败,未知原因。");
                            break;
                    }
                }
            }
            return ret;
        }
    }
}
