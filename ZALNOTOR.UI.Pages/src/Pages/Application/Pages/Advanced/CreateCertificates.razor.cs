/*
 * Builds a self-signed ECDSA certificate from the form fields and hands it to the browser as two
 * downloads: a password-protected PFX that carries the private key, and a PEM text file with only
 * the public certificate. The click handler splits the DNS list, calls the private builder, and
 * then exports the result twice through the hidden download component.
 */
using ZALNOTOR.UI.Components.Components.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using ZenroRo.Core.Tools;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net;



namespace ZALNOTOR.UI.Pages.Pages.Application.Pages.Advanced
{
    [Route("/ECM/Advanced/CreateCertificates")]
    [Authorize("Admin")]
    public partial class CreateCertificates : ComponentBase
    {
        /// <summary>
        /// Assigned outside this code; the click handler dereferences it with !, so it must be
        /// bound before any click arrives.
        /// </summary>
        private DownloadHidden? downloadHidden=null;

        #region Parameter
        public string subject { get; set; } = string.Empty;
        public string dnsnames { get; set; } = string.Empty;
        public string FriendlyName { get; set; } = string.Empty;
        public string IPAddress { get; set; } = string.Empty;
        public string Password { get; set; } = "P@55w0rd";
        #endregion

        #region Button
        public async Task OnClickCreate(MouseEventArgs mouseEventArgs)
        {
            // For example, "a.com, b.com" becomes ["a.com","b.com"], and an empty field gives one
            // empty entry that the builder skips as blank.
            string[] d = dnsnames.Split(',').Select(x=>x.Trim()).ToArray();
            var cert = MakeCertIfNotExists(this.subject, this.FriendlyName, this.IPAddress, this.Password, d);

            // The PFX export includes the private key, encrypted with the password entered on the
            // page.
            using var ms1 = new MemoryStream(cert.Export(X509ContentType.Pfx, this.Password));
            // For a subject of "srv01", the file is named ".\srv01.pfx", and the .cer below
            // follows the same pattern.
            await this.downloadHidden!.Download(ms1, ".\\" + this.subject + ".pfx");

            // Wraps the DER bytes in PEM armor, and InsertLineBreaks splits the base64 into
            // 76-character lines.
            var base64publicKey = "-----BEGIN CERTIFICATE-----\r\n"
                                + Convert.ToBase64String(cert.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks)
                                + "\r\n-----END CERTIFICATE-----";

            // ASCII is enough here because the PEM text holds only base64 and header characters.
            using var ms2 = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(base64publicKey));
            await this.downloadHidden!.Download(ms2, ".\\" + this.subject + ".cer");
        }
        #endregion

        #region Private Methods

        private X509Certificate2 MakeCertIfNotExists(string subject, string friendlyname, string ipaddress, string password, string[] DNSNames)
        {
            var ecdsa = ECDsa.Create(); // generate asymmetric key pair

            // The subject distinguished name carries only the common name, and the request is
            // signed with SHA-256.
            var req = new CertificateRequest("cn=" + subject, ecdsa, HashAlgorithmName.SHA256);
            var sanBuilder = new SubjectAlternativeNameBuilder();

            if (true)
            {
                // Blank DNS entries are skipped and the rest are lowercased; IPAddress.Parse
                // throws on malformed input, which stops the handler before either download.
                foreach (var item in DNSNames.Where(x=>string.IsNullOrWhiteSpace(x)==false))
                    sanBuilder.AddDnsName(item.ToLower());
                // The loopback address is added on every call, whatever the form holds.
                sanBuilder.AddIpAddress(System.Net.IPAddress.Loopback);
                if(string.IsNullOrWhiteSpace(ipaddress)==false)
                    sanBuilder.AddIpAddress(System.Net.IPAddress.Parse(ipaddress));
                req.CertificateExtensions.Add(sanBuilder.Build());
            }

            // Validity runs from now for 99 years, and the returned certificate carries its
            // private key.
            var idx = req.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddYears(99));
            // The friendly name is a Windows certificate store property; other systems can't set it.
            if(string.IsNullOrWhiteSpace(friendlyname)==false && OperatingSystem.IsWindows())
                idx.FriendlyName=friendlyname;
            return idx;

        }

        #endregion

    }
}
