// Stand-in for the OPC UA client stack: a user name and password identity for a session.
namespace Opc.Ua
{
    public class UserIdentity
    {
        public UserIdentity(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        internal string UserName { get; private set; }

        internal string Password { get; private set; }
    }
}
