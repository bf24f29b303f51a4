using System.Data.SqlClient;
using System.Net.Security;
using System.Security.Cryptography;

namespace AutoSyncronization
{
    class EventFile
    {

        string constr = string.Empty;
        public EventFile()
        {
            constr = Cryptographys.GetDecryptedConnectionString();
        }
    }
}
