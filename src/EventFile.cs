/*
 * Decrypts the configured connection string once, at construction, and keeps it privately.
 */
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
