// Stand-in for the home server's SDK interop class that tells the server's settings.
using System;

namespace Microsoft.HomeServer.SDK.Interop.v1
{
    public class WHSInfoClass
    {
        /// <summary>
        /// The server's remote-access domain name, taken from the environment variable
        /// WHS_DOMAIN_NAME; null when it is unset.
        /// </summary>
        public string GetDomainName()
        {
            return Environment.GetEnvironmentVariable("WHS_DOMAIN_NAME");
        }
    }
}
