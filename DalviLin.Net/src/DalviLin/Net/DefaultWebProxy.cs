/*
 * Lazily created singleton behind the process-wide proxy. Reload copies the stored settings from
 * Settings.Current into private fields. Each static property calls Initialize first, so the
 * instance exists before any field is read. Initialize installs the instance as
 * WebRequest.DefaultWebProxy when the proxy is enabled and sets the certificate validation
 * callback. ChangeProxySettings persists new values, reloads them and reassigns the default proxy.
 */
using System;

using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using DalviLin.Runtime;

namespace DalviLin.Net
{
    public class DefaultWebProxy : IWebProxy
    {
        private DefaultWebProxy()
        {
            Reload();
        }

        /// <summary>
        /// Created once, under the type lock in Initialize, and reused after that.
        /// </summary>
        private static DefaultWebProxy Instance;

		/// <summary>
		/// A missing boolean setting reads as false. Convert.ToBoolean accepts "True"/"False" in
		/// any case and throws FormatException on other text. In that case the catch turns the
		/// proxy off, and any fields already assigned keep their new values.
		/// </summary>
		private void Reload()
		{
			try
			{
				string web_proxy_use_proxy = Settings.Current.GetSetting("web_proxy_use_proxy");
				ProxyEnabled = (web_proxy_use_proxy != null) && Convert.ToBoolean(web_proxy_use_proxy);

				string web_proxy_use_windows_credential = Settings.Current.GetSetting("web_proxy_use_windows_credential");
				WindowsCredentialsEnabled = (web_proxy_use_windows_credential != null) && Convert.ToBoolean(web_proxy_use_windows_credential);

				ProxyUsername = Settings.Current.GetSetting("web_proxy_username");
				ProxyPassword = Settings.Current.GetSetting("web_proxy_password");
				ProxyDomain = Settings.Current.GetSetting("web_proxy_domain");
				ProxyAddress = Settings.Current.GetSetting("web_proxy_address");

				string web_proxy_disableSSL = Settings.Current.GetSetting("web_proxy_disableSSL");
				SslDisabled = (web_proxy_disableSSL != null) && Convert.ToBoolean(web_proxy_disableSSL);

			}
			catch
			{
				ProxyEnabled = false;
			}
		}

        #region IWebProxy Members

        class ProxyCredentialProvider : ICredentials
        {
            public ProxyCredentialProvider()
            { }

            #region ICredentials Members

            /// <summary>
            /// Reads the static properties on each call, so the credentials follow the latest saved
            /// settings. A non-empty domain takes precedence. With no domain and no username it
            /// returns null, meaning no credentials are offered.
            /// </summary>
            public NetworkCredential GetCredential(Uri uri, string authType)
            {
                if (!string.IsNullOrEmpty(Domain))
                    return new NetworkCredential(Username, Password, Domain);
                else if (!string.IsNullOrEmpty(Username))
                    return new NetworkCredential(Username, Password);
                else
                    return null;
            }

            #endregion
        }

        public Uri GetProxy(Uri destination)
        {
            if (UseProxy)
            {
                String address = Address;
                if (!address.ToLower().StartsWith("http://")) address = "http://" + address;
                return new Uri(address);
            }
            else
                return null;
        }

        /// <summary>
        /// No host is ever bypassed, so each request uses the proxy returned by GetProxy.
        /// </summary>
        public bool IsBypassed(Uri host)
        {
            return false;
        }

        private readonly ICredentials CredentialsProvider = new ProxyCredentialProvider();
        public ICredentials Credentials
        {
            get
            {
                return CredentialsProvider;
            }
            // Assigned credentials are discarded, and the getter always returns the settings-based
            // provider.
            set
            {
                // do nothing
            }
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// An empty stored username also selects the current user's default credentials, because
        /// UseWindowsCredentials is true in that case.
        /// </summary>
        public static ICredentials ProxyCredentials
        {
            get
            {
                Initialize();

                // if we do not use windows credentials, the default one is the plugged one
                if (UseWindowsCredentials)
                    return CredentialCache.DefaultCredentials;
                else
                    return Instance.Credentials;
            }
        }

		public static void Initialize()
		{
			lock (typeof(DefaultWebProxy))
			{
				if (Instance == null)
				{
					Instance = new DefaultWebProxy();
					// Assigned only when the instance is first created; later changes reassign it
					// in ChangeProxySettings.
					WebRequest.DefaultWebProxy = UseProxy ? Instance : null;

					// Mono has no round-robin switch and throws; false is the default anyway.
					try { ServicePointManager.EnableDnsRoundRobin = false; } catch (NotImplementedException) { }

					// The callback reads DisableSSL on each validation, so a saved change takes
					// effect without reinstalling it.
					ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
				}
			}
		}

		private static Boolean ValidateServerCertificate(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// A certificate is accepted when there are no policy errors, or when the stored
			// DisableSSL setting is true.
			return sslPolicyErrors == SslPolicyErrors.None || DisableSSL;
		}

        /// <summary>
        /// Flag telling if the application needs to use a proxy to connect to the internet
        /// </summary>
        public static bool UseProxy
        {
            get
            {
                Initialize();
                return Instance.ProxyEnabled;
            }
        }
        /// <summary>
        /// Flag telling if we need to use windows current user credentials or
        /// pluggin credentials
        /// </summary>
        public static bool UseWindowsCredentials
        {
            get
            {
                Initialize();
                // True when Windows credentials are chosen explicitly or when no username is
                // stored.
                return Instance.WindowsCredentialsEnabled ||
                    string.IsNullOrEmpty(Instance.ProxyUsername);
            }
        }
        /// <summary>
        /// address of the proxy
        /// </summary>
        public static string Address
        {
            get
            {
                Initialize();
                return Instance.ProxyAddress;
            }
        }
        /// <summary>
        /// username of the credential
        /// </summary>
        public static string Username
        {
            get
            {
                Initialize();
                return Instance.ProxyUsername;
            }
        }
        /// <summary>
        /// password of the credential
        /// </summary>
        public static string Password
        {
            get
            {
                Initialize();
                return Instance.ProxyPassword;
            }
        }
        /// <summary>
        /// domain to use when using the credential
        /// </summary>
        public static string Domain
        {
            get
            {
                Initialize();
                return Instance.ProxyDomain;
            }
        }

        public static bool DisableSSL
        {
            get
            {
                Initialize();
                return Instance.SslDisabled;
            }
        }

        public static void ChangeProxySettings(bool useProxy, bool useWindowsCredentials,
            string username, string password, string domain, string address, bool disableSSL)
        {
            // bool.ToString writes "True" or "False", which Reload parses back with
            // Convert.ToBoolean.
            Settings.Current.SetSetting("web_proxy_use_proxy", useProxy.ToString());
            Settings.Current.SetSetting("web_proxy_use_windows_credential", useWindowsCredentials.ToString());
            Settings.Current.SetSetting("web_proxy_username", username);
            Settings.Current.SetSetting("web_proxy_password", password);
            Settings.Current.SetSetting("web_proxy_domain", domain);
            Settings.Current.SetSetting("web_proxy_address", address);

            Settings.Current.SetSetting("web_proxy_disableSSL", disableSSL.ToString());

            // Makes sure Instance exists. On a first call the constructor has already loaded the
            // settings, and Reload reads them again.
            Initialize();
            Instance.Reload();
            // Needed because Initialize sets the default proxy only once. Without this line,
            // enabling or disabling the proxy here would not affect WebRequest.
            WebRequest.DefaultWebProxy = UseProxy ? Instance : null;
        }

        #endregion

        #region private values

        bool ProxyEnabled;
        bool WindowsCredentialsEnabled;

        string ProxyUsername;
        string ProxyPassword;

        string ProxyDomain;

        string ProxyAddress;
		bool SslDisabled;

        #endregion
    }
}
