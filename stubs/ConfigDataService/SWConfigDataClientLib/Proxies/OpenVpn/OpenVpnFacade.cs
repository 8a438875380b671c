// Stand-in for the CDS facade of the OpenVPN server of the phone clients: its root and server
// certificates (made on first request by the stand-in's certificate generator), its public
// endpoint, the remote functionality for phone devices and the root's certificate revocation list,
// kept in the stand-in's store.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using ConfigDataService.StandIn;
using IpPbx.Certificate;
using IpPbx.Configuration.Model.Entities;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace SWConfigDataClientLib.Proxies.OpenVpn
{
    public class OpenVpnFacade
    {
        /// <summary>
        /// The server certificate with its key and its root, as PKCS#12 without password. When there
        /// is none, a new root and server certificate are made if create, else null is returned.
        /// </summary>
        public byte[] GetOpenVpnServerCertificate(bool create)
        {
            var config = Config();
            if (config.ServerCertificate == null && create)
            {
                var host = Dns.GetHostName();
                var generator = new X509CertGenerator();
                generator.SetDistinguishedNames("OpenVPN Root " + host, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, null);
                var root = generator.CreateRootCert(X509KeyStorageFlags.Exportable);
                generator.SetDistinguishedNames(host, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, null);
                var server = generator.CreateServerCert(root, X509KeyStorageFlags.Exportable, true);
                config = Store.Update<OpenVpnServerConfig>(OpenVpnServerConfig.StoreKey, x =>
                {
                    x.RootCertificate = ToPkcs12(root);
                    x.ServerCertificate = ToPkcs12(server, root);
                });
            }
            return config.ServerCertificate;
        }

        public void SetOpenVpnServerEndpoint(string publicHost, int publicPort, string protocol)
        {
            Store.Update<OpenVpnServerConfig>(OpenVpnServerConfig.StoreKey, x =>
            {
                x.PublicHost = publicHost;
                x.PublicPort = publicPort;
                x.Protocol = protocol;
            });
        }

        public void SetPhoneRemoteFunctionality(bool enabled)
        {
            Store.Update<OpenVpnServerConfig>(OpenVpnServerConfig.StoreKey, x => x.PhoneRemoteFunctionality = enabled);
        }

        /// <summary>
        /// The revocation list (DER) of the certificates the root issued, signed by the root; the
        /// stand-in revokes none. Null when there is no root yet.
        /// </summary>
        public byte[] GetOpenVpnCertificateRevocationList()
        {
            var rootCertificate = Config().RootCertificate;
            if (rootCertificate == null)
            {
                return null;
            }
            var store = new Pkcs12StoreBuilder().Build();
            store.Load(new MemoryStream(rootCertificate), new char[0]);
            var alias = store.Aliases.First(store.IsKeyEntry);
            var root = store.GetCertificate(alias).Certificate;
            var generator = new X509V2CrlGenerator();
            generator.SetIssuerDN(root.SubjectDN);
            generator.SetThisUpdate(DateTime.UtcNow);
            generator.SetNextUpdate(DateTime.UtcNow.AddDays(30));
            generator.AddExtension(X509Extensions.CrlNumber, false, new CrlNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks)));
            return generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", store.GetKey(alias).Key)).GetEncoded();
        }

        private static OpenVpnServerConfig Config() => Store.Read<OpenVpnServerConfig>(OpenVpnServerConfig.StoreKey) ?? new OpenVpnServerConfig();

        /// <summary>
        /// The certificate with its key and the chain, encrypted with 3DES (what OpenSSL reads
        /// without its legacy provider) under an empty password.
        /// </summary>
        private static byte[] ToPkcs12(X509Certificate2 certificate, params X509Certificate2[] chain)
        {
            var store = new Pkcs12StoreBuilder().SetCertAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc).Build();
            var entries = new[] { certificate }.Concat(chain).Select(x => new X509CertificateEntry(DotNetUtilities.FromX509Certificate(x))).ToArray();
            store.SetKeyEntry("OpenVPN", new AsymmetricKeyEntry(DotNetUtilities.GetRsaKeyPair(certificate.GetRSAPrivateKey()).Private), entries);
            using (var stream = new MemoryStream())
            {
                store.Save(stream, new char[0], new SecureRandom());
                return stream.ToArray();
            }
        }
    }
}
