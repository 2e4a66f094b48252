using System;
using System.Net.Http;
using Newtonsoft.Json;
using NsUtility;

namespace MiriLia.NsModules.Licenze
{
    /// <summary>
    /// The program's licence: the signed-in user and what the licence server grants. Until the
    /// server grants a licence, no module is enabled.
    /// </summary>
    public class NsLicense
    {
        public NoiseStudioUser LoggedUser { get; private set; }
        public License License { get; private set; } = new License();

        /// <summary>
        /// Signs the user in at the cloud service, then asks the licence server (LoggedUser.CloudServer)
        /// for the user's licence. A refusal or a failed call leaves the licence empty.
        /// </summary>
        public bool Login(NoiseStudioUser user, string password)
        {
            user.Login(password);
            LoggedUser = user;
            try
            {
                using var http = new HttpClient();
                http.DefaultRequestHeaders.Add("Authorization", "Bearer " + user.Token);
                var answer = http.PostAsync(user.CloudServer.TrimEnd('/') + "/license",
                    new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("email", user.EMail ?? string.Empty) })).Result;
                if (answer.IsSuccessStatusCode)
                {
                    License = JsonConvert.DeserializeObject<License>(answer.Content.ReadAsStringAsync().Result) ?? new License();
                    user.License = License;
                }
            }
            catch (Exception ex)
            {
                MiriLia.NsUtility.BaseLogged.log.Error(ex);
            }
            return License.EnabledModules.Ens || License.EnabledModules.Sis;
        }

        /// <summary>True while the licence grants the environment module (NS-ENS) and it has not expired at now.</summary>
        public bool EnsAttivo(DateTime now) =>
            License.EnabledModules.Ens && (License.EnabledModules.EnsExpiration == DateTime.MinValue || now < License.EnabledModules.EnsExpiration);

        /// <summary>True while the licence grants the building insulation module and it has not expired at now.</summary>
        public bool SisAttivo(DateTime now) =>
            License.EnabledModules.Sis && (License.EnabledModules.Ns3Expiration == DateTime.MinValue || now < License.EnabledModules.Ns3Expiration);
    }

    public class License
    {
        public DateTime ExpirationDate { get; set; }
        public bool IsAdministrator { get; set; }
        public EnabledModules EnabledModules { get; set; } = new EnabledModules();
    }

    public class EnabledModules
    {
        /// <summary>Environmental noise.</summary>
        public bool Ens { get; set; }
        public DateTime EnsExpiration { get; set; }
        /// <summary>Building insulation.</summary>
        public bool Sis { get; set; }
        public DateTime Ns3Expiration { get; set; }
    }
}
