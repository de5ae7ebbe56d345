// PENDING: the secret computation of the client's PasswordEncryption.GetRestSecret (being written).
namespace UccServer
{
    internal static class RestSecret
    {
        public static string Compute(string login, string nonce, string password, bool activeDirectory)
        {
            return login + ":" + nonce + ":" + password;
        }
    }
}
