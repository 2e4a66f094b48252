using MiriLia.NsModules;
using MiriLia.NsModules.F;
using MiriLia.NsModules.Licenze;

namespace NsUtility
{
    /// <summary>
    /// The user signed in at the cloud service, with the addresses the program calls: by default
    /// those under the UrlBase setting (UrlBase + "graphql", + "token", and UrlBase itself for the licences).
    /// </summary>
    public class NoiseStudioUser
    {
        private static string _password = string.Empty;

        public NoiseStudioClient Client { get; set; } = new NoiseStudioClient
        {
            Url = Configurator.Instance.MainSettings2.UrlBase + "graphql",
            UrlLogin = Configurator.Instance.MainSettings2.UrlBase + "token"
        };
        public string UserName { get; set; }
        public string EMail { get; set; }
        /// <summary>Client credentials, already encoded, sent as Basic authorization at sign-in.</summary>
        public string AuthenticationString { get; set; }
        /// <summary>Address of the licence server.</summary>
        public string CloudServer { get; set; } = Configurator.Instance.MainSettings2.UrlBase;
        public string Token { get; private set; }
        public string DisplayName { get; private set; }
        public License License { get; set; }

        /// <summary>The password of the last sign-in, kept for the queries that sign in again.</summary>
        public static string GetPassword() => _password;

        /// <summary>Password grant at Client.UrlLogin; keeps the token and the user's display name.</summary>
        public void Login(string password)
        {
            var (token, displayName) = NoiseStudioConnection2.login(Client.UrlLogin, UserName, password, AuthenticationString);
            Token = token;
            DisplayName = displayName?.ToString();
            _password = password;
        }
    }

    public class NoiseStudioClient
    {
        /// <summary>GraphQL endpoint.</summary>
        public string Url { get; set; }
        /// <summary>Token endpoint.</summary>
        public string UrlLogin { get; set; }
    }
}
