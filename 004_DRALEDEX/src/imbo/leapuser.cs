/*
 * Holds user records. leapuser copies a row given as a name-to-value dictionary into string
 * properties. dataOfUser carries the login's user fields, the LEAP name and password, the token
 * and a LoginInfo, and Rtnuser wraps one dataOfUser.
 */
using System;
using System.Collections.Generic;

namespace DRALEDEX.imbo
{
    /// <summary>A person or a department from the LEAP server; departments have a Syscode and no Userid.</summary>
    [Serializable]
    public class leapuser
    {
        /// <summary>
        /// Each property is read from the key of the same name, and keys are matched
        /// case-sensitively as the dictionary compares them. Py and Pyfirst are never read from the
        /// row, so they stay null.
        /// </summary>
        public leapuser(Dictionary<string, object> row)
        {
            Id = Column(row, "Id");
            Userid = Column(row, "Userid");
            Jid = Column(row, "Jid");
            Name = Column(row, "Name");
            Nameinitial = Column(row, "Nameinitial");
            Orgid = Column(row, "Orgid");
            Cnname = Column(row, "Cnname");
            Syscode = Column(row, "Syscode");
            Orderid = Column(row, "Orderid");
        }

        /// <summary>
        /// A missing key or a null value gives null. Any other value becomes its ToString text, so
        /// a numeric 5 gives "5".
        /// </summary>
        private static string Column(Dictionary<string, object> row, string name)
        {
            object value;
            return row.TryGetValue(name, out value) && value != null ? value.ToString() : null;
        }

        public string Id { get; set; }
        public string Userid { get; set; }
        public string Jid { get; set; }
        public string Name { get; set; }
        public string Py { get; set; }
        public string Pyfirst { get; set; }
        public string Nameinitial { get; set; }
        /// <summary>A comma list of department ids.</summary>
        public string Orgid { get; set; }
        public string Cnname { get; set; }
        public string Syscode { get; set; }
        public string Orderid { get; set; }
    }

    /// <summary>The logged-in user as the login returns it, and as it is stored.</summary>
    [Serializable]
    public class dataOfUser
    {
        public string userId;
        public string nickname;
        public string leapusername;
        public string leappassword;
        public string access_token;
        public LoginInfo login;
    }

    [Serializable]
    public class LoginInfo
    {
        public bool checkedsavepassword;
        public int isFirstLogin;
        public long loginTime;
        public long offlineTime;
    }

    public class DataOfUserDetial
    {
        public string userId;
        public string nickname;
        public string telephone;
    }

    /// <summary>The answer of a login.</summary>
    public class Rtnuser
    {
        public dataOfUser data;
    }
}
