/*
 * User holds one account loaded from the server's user list, and Valid checks a login against it,
 * returning a UserInfo with name, level and area on a match. UserInfo carries just those three
 * values, without the password, for use once a login succeeds.
 */
using System;

namespace WebScada
{
    public sealed class User
    {
        string userName;
        string userPassword;
        int userLevel;
        string description;
        int userArea;
        public User(string name, string pwd, int levle, int area, string desc)
        {
            userName = name;
            userPassword = pwd;
            userLevel = levle;
            userArea = area;
            description = desc;
        }


        /// <summary>
        /// The name is compared after ToLower on both sides and the password exactly, so "ADMIN"
        /// matches a stored "admin" but "Pass" fails against "pass". A mismatch gives null, and a
        /// null name throws.
        /// </summary>
        public UserInfo Valid(string name, string pwd)
        {
            if (name.ToLower() == userName.ToLower() && pwd == userPassword)
            {
                return new UserInfo(userName, userLevel, userArea);
            }
            else return null;
        }

        public string UserName
        {
            get
            {
                return userName;
            }
        }

        public int UserLevel
        {
            get
            {
                return userLevel;
            }
        }

        public string UserPassword
        {
            get { return userPassword; }
        }

        public string Description
        {
            get { return description; }
        }

        public int Area {
            get { return userArea; }
        }

    }

    public sealed class UserInfo
    {
        int userLevel;
        /// <summary>
        /// Defaults to "", but the constructor always overwrites it.
        /// </summary>
        string userName = "";
        int area;
        public UserInfo(string username, int userlevel,int area)
        {
            userName = username;
            userLevel = userlevel;
            this.area = area;
        }

        public string UserName
        {
            get
            {
                return userName;
            }
        }

        public int UserLevel
        {
            get
            {
                return userLevel;
            }
        }
        public int Area {
            get { return area; }
        }
    }
}
