// Stand-in server's certificates: a CA made once and kept in a folder, a server certificate it signs, and the step that trusts the CA.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace RoomServer
{
	public static class Certificates
	{
		public const string TrustedCopy = "/usr/local/share/ca-certificates/mirobex-roomserver.crt";

		public static X509Certificate2 LoadOrMakeCa(string caDir)
		{
			string crt = Path.Combine(caDir, "ca.crt");
			string key = Path.Combine(caDir, "ca.key");
			if (!File.Exists(crt) || !File.Exists(key))
			{
				Directory.CreateDirectory(caDir);
				using (RSA rsa = RSA.Create(2048))
				{
					CertificateRequest req = new CertificateRequest("CN=MiroBex stand-in room server CA", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
					req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
					req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
					req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
					using (X509Certificate2 ca = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10)))
					{
						File.WriteAllText(key, rsa.ExportPkcs8PrivateKeyPem());
						File.WriteAllText(crt, ca.ExportCertificatePem());
					}
				}
				Console.WriteLine("made CA {0}", crt);
			}
			return X509Certificate2.CreateFromPemFile(crt, key);
		}

		/// <summary>
		/// A certificate for localhost, 127.0.0.1 and the host the server listens on, signed by the CA.
		/// </summary>
		public static X509Certificate2 ServerCertificate(string caDir, string host)
		{
			using (X509Certificate2 ca = LoadOrMakeCa(caDir))
			using (RSA rsa = RSA.Create(2048))
			{
				CertificateRequest req = new CertificateRequest("CN=" + host, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				SubjectAlternativeNameBuilder san = new SubjectAlternativeNameBuilder();
				san.AddDnsName("localhost");
				san.AddIpAddress(IPAddress.Loopback);
				IPAddress ip;
				if (IPAddress.TryParse(host, out ip))
				{
					san.AddIpAddress(ip);
				}
				else
				{
					san.AddDnsName(host);
				}
				req.CertificateExtensions.Add(san.Build());
				req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
				req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
				req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
				req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
				byte[] serial = RandomNumberGenerator.GetBytes(12);
				serial[0] &= 0x7F;
				using (X509Certificate2 cert = req.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30), serial))
				using (X509Certificate2 withKey = cert.CopyWithPrivateKey(rsa))
				{
					return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
				}
			}
		}

		/// <summary>
		/// Puts the CA in the machine's OpenSSL store (Debian's update-ca-certificates); a process
		/// reads that store when it starts, so clients started afterwards trust the server.
		/// </summary>
		public static int Trust(string caDir)
		{
			LoadOrMakeCa(caDir).Dispose();
			File.Copy(Path.Combine(caDir, "ca.crt"), TrustedCopy, true);
			Console.WriteLine("copied {0} to {1}; running update-ca-certificates", Path.Combine(caDir, "ca.crt"), TrustedCopy);
			using (Process p = Process.Start("update-ca-certificates"))
			{
				p.WaitForExit();
				return p.ExitCode;
			}
		}
	}
}
