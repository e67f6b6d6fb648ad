/*
 * Minimal IPrincipal that answers role checks from its own copy of the role list given at
 * construction.
 */
using System;
using System.Linq;
using System.Security.Principal;

namespace webSCADA.BLL
{
    public class CustomPrincipal : IPrincipal
    {
        private IIdentity _identity;
        private string[] _roles;

        // 构造函数
        public CustomPrincipal(IIdentity identity, string[] roles)
        {
            _identity = identity;
            // A null roles array throws here.
            _roles = new string[roles.Length];
            roles.CopyTo(_roles, 0);  //Copy到_roles对象中
        }

        /// <summary>
        /// 当前用户是否属于指定角色
        /// </summary>
        public bool IsInRole(string role)
        {
            // Exact, case-sensitive match against the copied roles.
            return _roles.Contains(role);
        }

        public IIdentity Identity
        {
            get { return _identity; }
        }
    }
}
