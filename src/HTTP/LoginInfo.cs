/*
 * Plain data holders for a user's login details, bearer token and coin balance, with no logic.
 */
using System;

namespace Common.HTTP
{
    public class LoginInfo
    {
        public int uid { set; get; }
        public String username { set; get; }
        public String email { set; get; }
        public String token { set; get; }
        public String password { set; get; }
    }
    public class Wallet
    {
        public int gcoins { set; get; }
    }

}
