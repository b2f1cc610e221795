/*
 * Checks CspSW's hashing and certificate lookups. The hash test compares its output with the
 * framework's MD5 and SHA1 digests, each byte rendered with one shared format. The certificate
 * test adds a self-signed certificate to the current user's personal store, finds it by name and
 * by thumbprint, and removes it again. The add must finish before any lookup, and the finally
 * block removes the certificate even when an assertion fails.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CriptografiaSW;
using X509CertificateBuilder = Mono.Security.X509.X509CertificateBuilder;
using QuaneVia;
using Xunit;

namespace Tests
{
    public class CspSWTests
    {
        // The per-byte format of the hashes is one of the code's hidden strings; it is read from
        // the table the assembly was built with (by reflection, as several parts carry the type).
        static string Formato()
        {
            // Reads the format from whatever Support.ResourceLoader is in CspSW's own assembly, by
            // invoking its static pc with 11245, so the expected strings follow that assembly's
            // table.
            return (string)typeof(CspSW).Assembly.GetType("Support.ResourceLoader").GetMethod("pc").Invoke(null, new object[] { 11245 });
        }

        [Fact]
        public void GeraHashes()
        {
            byte[] abc = Encoding.ASCII.GetBytes("abc");
            // Expected text is every digest byte formatted the same way and joined with no
            // separator, so GerarHashMD5 must produce the same per-byte rendering to match.
            Assert.Equal(string.Concat(MD5.Create().ComputeHash(abc).Select(b => b.ToString(Formato()))), CspSW.GerarHashMD5(abc));
            Assert.Equal(string.Concat(SHA1.Create().ComputeHash(abc).Select(b => b.ToString(Formato()))), CspSW.GerarHashSHA1(abc));
        }

        [Fact]
        public void BuscaCertificadoPorNomeEThumbprint()
        {
            // The GUID in "N" form gives 32 hex digits with no dashes, so each run's subject is
            // unique and a certificate left by an earlier run cannot satisfy the name search.
            string nome = "EMPRESA TESTE " + Guid.NewGuid().ToString("N") + ":12345678000195";
            // One key serves as the subject key and as the signer, and issuer equals subject,
            // which makes the certificate self-signed.
            RSA rsa = new RSACryptoServiceProvider(1024);
            // Validity runs from one day before now to one day after, so the certificate is
            // current when the lookups run.
            X509CertificateBuilder builder = new X509CertificateBuilder(3)
            {
                SerialNumber = new byte[] { 1, 2, 3 }, IssuerName = "CN=" + nome, SubjectName = "CN=" + nome,
                NotBefore = DateTime.Now.AddDays(-1), NotAfter = DateTime.Now.AddDays(1), SubjectPublicKey = rsa, Hash = "SHA256"
            };
            X509Certificate2 cert = new X509Certificate2(builder.Sign(rsa));
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // ReadWrite is required for Add, and the store is closed again before the lookups,
            // which open it themselves.
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            store.Close();
            try
            {
                // The name lookup is checked twice: as an X509Certificate2 by thumbprint, and as
                // raw encoded bytes against RawData.
                Assert.Equal(cert.Thumbprint, CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, nome).Thumbprint);
                Assert.Equal(cert.RawData, CspSW.GetCertificate(StoreName.My, StoreLocation.CurrentUser, nome));
                Assert.Equal(nome, CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, cert.Thumbprint).GetNameInfo(X509NameType.SimpleName, false));
                Assert.Equal(cert.RawData, CspSW.GetCertificateByThumprint(StoreName.My, StoreLocation.CurrentUser, cert.Thumbprint));
                // An unmatched name and the thumbprint "00" both end in EvbeRen rather than a null
                // result.
                Assert.Throws<EvbeRen>(() => CspSW.GetCertificate2(StoreName.My, StoreLocation.CurrentUser, "NAO EXISTE " + nome));
                Assert.Throws<EvbeRen>(() => CspSW.GetCertificateByThumprint2(StoreName.My, StoreLocation.CurrentUser, "00"));
                // The certificate-data reads stop at hidden strings (the OIDs and markers): with
                // no match they end in EvbeRen.
                Assert.Throws<EvbeRen>(() => CspSW.GetCpfCnpjByCertificate(cert));
                Assert.Throws<EvbeRen>(() => CspSW.GetResponsavelByCertificate(cert));
                Assert.Throws<EvbeRen>(() => CspSW.GetEmailByCertificate(cert));
            }
            finally
            {
                // The store is reopened for writing because it was closed after Add, so the user's
                // store is left as it was found.
                store.Open(OpenFlags.ReadWrite);
                store.Remove(cert);
                store.Close();
            }
        }
    }
}
