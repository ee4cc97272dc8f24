/*
 * Creates a TerminalConnection from a connection string and SSH credentials.
 */
using System.Security;

namespace UiPath.Terminal
{
    public interface ITerminalServiceProvider
    {
        TerminalConnection CreateConnection(string connectionString, string sshUser, SecureString sshPassword);
    }
}
