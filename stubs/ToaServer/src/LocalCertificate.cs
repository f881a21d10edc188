// Stand-in for the game's server: its own self-signed TLS certificate for localhost (the real server's is not had).
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ToaServer
{
    /// <summary>
    /// Makes, or reuses from disk, a self-signed certificate for CN=localhost (SAN DNS:localhost, IP:127.0.0.1).
    /// The public part is written as PEM for clients to trust (TOA_TRUSTED_CERT, SSL_CERT_FILE); the private key
    /// is kept beside it (`.key`, owner-only) so later runs serve the same certificate.
    /// </summary>
    public static class LocalCertificate
    {
        /// <summary>Common name, DNS name and IP address the certificate is made for.</summary>
        public const string HostName = "localhost";

        /// <summary>
        /// The certificate at <paramref name="pemPath" /> (key at `.key` beside it) when it is still good for
        /// localhost, else a new one written there; when that folder is not writable, under the temp folder.
        /// <paramref name="pemPath" /> is updated to the PEM actually used.
        /// </summary>
        public static X509Certificate2 LoadOrCreate(ref string pemPath)
        {
            var reused = TryLoad(pemPath);
            if (reused != null)
            {
                return reused;
            }
            var certificate = Create();
            try
            {
                Write(certificate, pemPath);
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is IOException)
            {
                pemPath = Path.Combine(Path.GetTempPath(), "toa-server", Path.GetFileName(pemPath));
                reused = TryLoad(pemPath);
                if (reused != null)
                {
                    certificate.Dispose();
                    return reused;
                }
                Write(certificate, pemPath);
            }
            return certificate;
        }

        /// <summary>Path of the private key kept beside a certificate's PEM.</summary>
        public static string KeyPath(string pemPath)
        {
            return Path.ChangeExtension(pemPath, ".key");
        }

        /// <summary>A new self-signed ECDSA P-256 server certificate for localhost, valid one year.</summary>
        public static X509Certificate2 Create()
        {
            using (var key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                var request = new CertificateRequest("CN=" + HostName, key, HashAlgorithmName.SHA256);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName(HostName);
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                    new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
                var now = DateTimeOffset.UtcNow;
                return request.CreateSelfSigned(now.AddMinutes(-5), now.AddYears(1));
            }
        }

        /// <summary>The certificate and key from disk when both exist, match, and stay valid for a day; else null.</summary>
        private static X509Certificate2 TryLoad(string pemPath)
        {
            var keyPath = KeyPath(pemPath);
            if (!File.Exists(pemPath) || !File.Exists(keyPath))
            {
                return null;
            }
            try
            {
                using (var loaded = X509Certificate2.CreateFromPemFile(pemPath, keyPath))
                {
                    bool good = loaded.HasPrivateKey
                        && loaded.GetNameInfo(X509NameType.SimpleName, false) == HostName
                        && loaded.MatchesHostname(HostName)
                        && loaded.MatchesHostname(IPAddress.Loopback.ToString())
                        && loaded.NotBefore <= DateTime.Now
                        && loaded.NotAfter > DateTime.Now.AddDays(1);
                    // Re-imported as PKCS#12 so the key is usable by SslStream on every platform.
                    return good ? X509CertificateLoader.LoadPkcs12(loaded.Export(X509ContentType.Pkcs12), null) : null;
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>Writes the key (owner-only) then the public PEM, each through a temp file and a move.</summary>
        private static void Write(X509Certificate2 certificate, string pemPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(pemPath)));
            string keyPem;
            using (var key = certificate.GetECDsaPrivateKey())
            {
                keyPem = key.ExportPkcs8PrivateKeyPem();
            }
            WriteAtomically(KeyPath(pemPath), keyPem, true);
            WriteAtomically(pemPath, certificate.ExportCertificatePem() + "\n", false);
        }

        private static void WriteAtomically(string path, string text, bool secret)
        {
            var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            var options = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write };
            if (secret && !OperatingSystem.IsWindows())
            {
                options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
            }
            try
            {
                using (var writer = new StreamWriter(temp, System.Text.Encoding.ASCII, options))
                {
                    writer.Write(text);
                }
                File.Move(temp, path, true);
            }
            finally
            {
                File.Delete(temp);
            }
        }
    }
}
