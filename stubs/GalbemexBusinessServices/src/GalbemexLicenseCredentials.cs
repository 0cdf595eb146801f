// Stand-in for Galbemex.BusinessServices.Client.GalbemexLicenseCredentials, the ERP vendor's client
// credentials for its business services, which can't be had here. It carries what the Business
// adapter hands it and puts the user name and password on a WCF client's credentials.
using System;
using System.ServiceModel.Description;

namespace Galbemex.BusinessServices.Client
{
    public class GalbemexLicenseCredentials
    {
        public GalbemexLicenseCredentials(Guid licenseId, string licenseKey, string userName, string password)
        {
            LicenseId = licenseId;
            LicenseKey = licenseKey;
            UserName = userName;
            Password = password;
        }

        public Guid LicenseId { get; private set; }

        public string LicenseKey { get; private set; }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        /// <summary>Puts the user name and password on the client's credentials.</summary>
        public void Apply(ClientCredentials clientCredentials)
        {
            if (clientCredentials == null)
                throw new ArgumentNullException(nameof(clientCredentials));
            clientCredentials.UserName.UserName = UserName;
            clientCredentials.UserName.Password = Password ?? string.Empty;
        }
    }
}
