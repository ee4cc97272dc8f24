using System.Security;

namespace UiPath.Terminal
{
    /// <summary>
    /// The session's default provider: a new TerminalConnection for each connection string.
    /// </summary>
    public class TerminalServiceProvider : ITerminalServiceProvider
    {
        public TerminalConnection CreateConnection(string connectionString, string sshUser, SecureString sshPassword)
        {
            return new TerminalConnection(connectionString, sshUser, sshPassword);
        }
    }
}
