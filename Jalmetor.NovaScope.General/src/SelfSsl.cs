using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Jalmetor.NovaScope.General;

/// <summary>
/// Secures a local web server port with a self-signed certificate.
/// </summary>
public static class SelfSsl
{
    private const string ApplicationId = "{5B3E6F4C-2A7D-4E1B-9C8A-0F6D3B2E1A47}";

    /// <summary>
    /// Creates a self-signed certificate for this computer, stores it in the computer's
    /// certificate store and binds it to the port.
    /// </summary>
    /// <exception cref="SelfSslException">The certificate could not be made, stored or bound.</exception>
    public static void InstallCertificate(int port)
    {
        try
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest($"CN={Environment.MachineName}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var created = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10));
            using var certificate = X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null,
                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
            using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
            }

            // An earlier binding of the port would make the new one fail.
            NetSh.TryRun($"http delete sslcert ipport=0.0.0.0:{port}", out _);
            NetSh.Run($"http add sslcert ipport=0.0.0.0:{port} certhash={certificate.Thumbprint} appid={ApplicationId}");
        }
        catch (Exception e) when (e is CryptographicException or NetShException or UnauthorizedAccessException)
        {
            throw new SelfSslException($"SSL certificate for port {port}: {e.Message}", e);
        }
    }
}

/// <summary>
/// The self-signed certificate could not be installed.
/// </summary>
public class SelfSslException : Exception
{
    public SelfSslException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
