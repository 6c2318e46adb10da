/*
 * Declares a contract that checks a password for two kinds of user, and an enum naming two login
 * types.
 */
using System;
using SoldeVex.PriveBex.Data.Core;

namespace SoldeVex.PriveBex.Business.Core
{
    public interface IAuth
    {
        Boolean Login(UserData user, String password);
        Boolean LoginERecruitment(UserERecruitment user, String password);
    }

    public enum LoginType
    {
        SolreraAuth,
        LdapAuth
    }
}
