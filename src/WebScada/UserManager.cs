/*
 * Holds the accounts that logins are checked against. Load replaces them from the server's users
 * XML. DoLogin returns the UserInfo of the first account whose name and password match, and
 * GetUserInfo finds one by exact name without checking a password. The Users property copies the
 * list out or replaces it wholesale.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace WebScada
{
    public sealed class UserManager
    {
        List<User> userList = new List<User>();

        public User[] Users
        {
            // Returns a copy, so changes to the array do not reach the list.
            get { return userList.ToArray(); }
            set
            {
                userList.Clear();
                userList.AddRange(value);
            }
        }
        public void Load(byte[] data)
        {
            if (data != null && data.Length > 0)
            {
                // Cleared only for non-empty input and before parsing, so a bad document leaves no
                // users, or only those read before the error.
                userList.Clear();
                using (MemoryStream ms = new MemoryStream(data))
                {

                    if (ms == null || ms.Length == 0)
                    {
                        return;
                    }
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    try
                    {
                        doc.Load(ms);
                        // Every element named users, at any depth, is one account.
                        XmlNodeList users = doc.GetElementsByTagName("users");
                        if (users == null)
                        {
                            return;
                        }
                      
                        foreach (XmlElement user in users)
                        {
                            // area is optional and defaults to 0. username, password, userlevel
                            // and description are required; a missing one throws, is logged below
                            // and ends the load.
                            int area = 0;
                            if (user.Attributes["area"] != null)
                            {
                                area = int.Parse(user.Attributes["area"].Value);
                            }
                            User usr = new User(user.Attributes["username"].Value,
                                user.Attributes["password"].Value, int.Parse(user.Attributes["userlevel"].Value),
                                area,
                                user.Attributes["description"].Value);
                            userList.Add(usr);
                        }
                   
                    }
                    catch (Exception err)
                    {
                        Env.Current.Logger.LogError("UserManager", err.ToString());
                    }
                }
            }
        }

        public string[] UserNames
        {
            get
            {
                string[] names = new string[userList.Count];
                for (int i = 0; i < userList.Count; i++)
                {
                    names[i] = userList[i].UserName;
                }
                return names;
            }
        }

        /// <summary>
        /// With duplicate names the first matching account in load order wins; the result is null
        /// when none match or the list is empty.
        /// </summary>
        public UserInfo DoLogin(string username, string password)
        {
            UserInfo userInfo = null;
            foreach (User usr in userList)
            {
                userInfo = usr.Valid(username, password);
                if (userInfo != null)
                {
                    break;
                }
            }
            return userInfo;
        }

        public UserInfo GetUserInfo(string username)
        {
            UserInfo userInfo = null;
            foreach (User user in userList)
            {
                // Case-sensitive, unlike DoLogin, so "Admin" will not find "admin".
                if (user.UserName == username)
                {
                    userInfo = new UserInfo(user.UserName, user.UserLevel, user.Area);
                    break;
                }
            }
            return userInfo;
        }

        public void Clear()
        {
            userList.Clear();
        }
    }
}
