// Stand-in for the OPC UA client stack: makes self-signed RSA certificates with BouncyCastle (Mono cannot run
// CertificateRequest); also used by the stand-in server.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Opc.Ua
{
    internal static class CertificateFactory
    {
        /// <summary>
        /// Returns the certificate (public part) and, in pfx, a PKCS#12 file with certificate and
        /// private key (empty password).
        /// </summary>
        internal static X509Certificate2 CreateSelfSigned(string subjectName, string applicationUri, int keySize, out byte[] pfx)
        {
            SecureRandom random = new SecureRandom();
            RsaKeyPairGenerator keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, keySize));
            AsymmetricCipherKeyPair keys = keyGenerator.GenerateKeyPair();

            // Encoded in reverse, so that .NET shows the subject as written ("CN=..., O=...").
            X509Name name = new X509Name(true, subjectName);
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(64, random).Add(BigInteger.One));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.Date.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.Date.AddYears(10));
            generator.SetPublicKey(keys.Public);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
            generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new[]
            {
                new GeneralName(GeneralName.UniformResourceIdentifier, applicationUri),
                new GeneralName(GeneralName.DnsName, "localhost")
            }));
            Org.BouncyCastle.X509.X509Certificate certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private, random));

            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            X509CertificateEntry entry = new X509CertificateEntry(certificate);
            store.SetKeyEntry("key", new AsymmetricKeyEntry(keys.Private), new[] { entry });
            using (MemoryStream stream = new MemoryStream())
            {
                store.Save(stream, new char[0], random);
                pfx = stream.ToArray();
            }
            return new X509Certificate2(certificate.GetEncoded());
        }
    }
}
