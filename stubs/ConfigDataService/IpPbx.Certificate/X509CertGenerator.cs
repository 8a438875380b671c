// Stand-in for the CDS certificate generator: RSA 2048 / SHA-256 certificates (root, server signed
// by a root, self-signed server) made with BouncyCastle and handed back with their private key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace IpPbx.Certificate
{
    public class X509CertGenerator
    {
        private readonly SecureRandom random = new SecureRandom();
        private X509Name subject;
        private List<string> alternativeNames = new List<string>();

        /// <summary>
        /// Friendly name of the certificates made (their PKCS#12 alias).
        /// </summary>
        public string Description { get; set; } = string.Empty;

        public TimeSpan ValiditySpan { get; set; } = TimeSpan.FromDays(825);

        /// <summary>
        /// Sets the subject of the next certificates (empty parts are left out) and their subject
        /// alternative names (DNS names, or IP addresses where a name is one).
        /// </summary>
        public void SetDistinguishedNames(string commonName, string organizationalUnit, string locality, string state, string organization,
            string country, List<string> alternativeNames)
        {
            var oids = new List<DerObjectIdentifier>();
            var values = new List<string>();
            void Add(DerObjectIdentifier oid, string value)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    oids.Add(oid);
                    values.Add(value);
                }
            }
            Add(X509Name.CN, commonName);
            Add(X509Name.OU, organizationalUnit);
            Add(X509Name.O, organization);
            Add(X509Name.L, locality);
            Add(X509Name.ST, state);
            Add(X509Name.C, country);
            this.subject = new X509Name(oids, values);
            this.alternativeNames = alternativeNames == null ? new List<string>() : new List<string>(alternativeNames);
        }

        public X509Certificate2 CreateRootCert(X509KeyStorageFlags flags)
        {
            var keys = this.GenerateKeys();
            return this.Export(this.Generate(this.subject, keys.Public, keys.Private, true), keys.Private, flags);
        }

        public X509Certificate2 CreateSelfSignedCert(X509KeyStorageFlags flags)
        {
            var keys = this.GenerateKeys();
            return this.Export(this.Generate(this.subject, keys.Public, keys.Private, false), keys.Private, flags);
        }

        /// <summary>
        /// A server certificate signed by the root (which must hold an exportable private key);
        /// serverAuthentication adds the server authentication usage.
        /// </summary>
        public X509Certificate2 CreateServerCert(X509Certificate2 root, X509KeyStorageFlags flags, bool serverAuthentication)
        {
            var keys = this.GenerateKeys();
            var rootKey = DotNetUtilities.GetRsaKeyPair(root.GetRSAPrivateKey()).Private;
            var issuer = DotNetUtilities.FromX509Certificate(root).SubjectDN;
            return this.Export(this.Generate(issuer, keys.Public, rootKey, false, serverAuthentication), keys.Private, flags);
        }

        private AsymmetricCipherKeyPair GenerateKeys()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(this.random, 2048));
            return generator.GenerateKeyPair();
        }

        private Org.BouncyCastle.X509.X509Certificate Generate(X509Name issuer, AsymmetricKeyParameter publicKey, AsymmetricKeyParameter signingKey,
            bool certificateAuthority, bool serverAuthentication = true)
        {
            var generator = new X509V3CertificateGenerator();
            var notBefore = DateTime.UtcNow.Date.AddDays(-1);
            generator.SetSerialNumber(new BigInteger(64, this.random).Add(BigInteger.One));
            generator.SetIssuerDN(issuer);
            generator.SetSubjectDN(this.subject);
            generator.SetNotBefore(notBefore);
            generator.SetNotAfter(notBefore + this.ValiditySpan);
            generator.SetPublicKey(publicKey);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(certificateAuthority));
            generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(certificateAuthority
                ? KeyUsage.KeyCertSign | KeyUsage.CrlSign | KeyUsage.DigitalSignature
                : KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
            if (!certificateAuthority && serverAuthentication)
            {
                generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth));
            }
            if (this.alternativeNames.Count > 0)
            {
                var names = this.alternativeNames.ConvertAll(x => IPAddress.TryParse(x, out _)
                    ? new GeneralName(GeneralName.IPAddress, x)
                    : new GeneralName(GeneralName.DnsName, x));
                generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(names.ToArray()));
            }
            return generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", signingKey, this.random));
        }

        private X509Certificate2 Export(Org.BouncyCastle.X509.X509Certificate certificate, AsymmetricKeyParameter privateKey, X509KeyStorageFlags flags)
        {
            var store = new Pkcs12StoreBuilder().Build();
            var alias = string.IsNullOrEmpty(this.Description) ? "key" : this.Description;
            store.SetKeyEntry(alias, new AsymmetricKeyEntry(privateKey), new[] { new X509CertificateEntry(certificate) });
            var password = Guid.NewGuid().ToString("N");
            using (var stream = new MemoryStream())
            {
                store.Save(stream, password.ToCharArray(), this.random);
                return new X509Certificate2(stream.ToArray(), password, flags);
            }
        }
    }
}
