// Stand-in for WSE 2.0's Microsoft.Web.Services2.WebServicesClientProtocol, SoapContext, Security and UsernameToken
// (Microsoft.Web.Services2.dll, which no registry serves). A SOAP client over the framework's SoapHttpClientProtocol
// that sends the username tokens of its RequestSoapContext in a WS-Security header. Called members only.
using System.Collections.Generic;
using System.Web.Services.Protocols;
using System.Xml;

namespace Microsoft.Web.Services2
{
    public class WebServicesClientProtocol : SoapHttpClientProtocol
    {
        private readonly SoapContext requestSoapContext = new SoapContext();

        public SoapContext RequestSoapContext
        {
            get { return requestSoapContext; }
        }

        protected override XmlWriter GetWriterForMessage(SoapClientMessage message, int bufferSize)
        {
            if (requestSoapContext.Security.Tokens.Count > 0)
                message.Headers.Add(new SoapUnknownHeader() { Element = requestSoapContext.Security.GetXml() });
            return base.GetWriterForMessage(message, bufferSize);
        }
    }

    public class SoapContext
    {
        private readonly Security.Security security = new Security.Security();

        public Security.Security Security
        {
            get { return security; }
        }
    }
}

namespace Microsoft.Web.Services2.Security
{
    using Microsoft.Web.Services2.Security.Tokens;

    public class Security
    {
        public const string Namespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

        private readonly List<UsernameToken> tokens = new List<UsernameToken>();

        public List<UsernameToken> Tokens
        {
            get { return tokens; }
        }

        // <wsse:Security><wsse:UsernameToken><wsse:Username/><wsse:Password/></wsse:UsernameToken>...</wsse:Security>
        internal XmlElement GetXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement header = doc.CreateElement("wsse", "Security", Namespace);
            foreach (UsernameToken token in tokens)
            {
                XmlElement element = (XmlElement)header.AppendChild(doc.CreateElement("wsse", "UsernameToken", Namespace));
                element.AppendChild(doc.CreateElement("wsse", "Username", Namespace)).InnerText = token.Username;
                element.AppendChild(doc.CreateElement("wsse", "Password", Namespace)).InnerText = token.Password;
            }
            return header;
        }
    }
}

namespace Microsoft.Web.Services2.Security.Tokens
{
    public enum PasswordOption
    {
        SendPlainText,
    }

    public class UsernameToken
    {
        public readonly string Username;
        public readonly string Password;

        public UsernameToken(string username, string password, PasswordOption passwordOption)
        {
            // passwordOption is ignored: the password is always written as plain text, which WSE
            // does only for SendPlainText.
            Username = username;
            Password = password;
        }
    }
}
