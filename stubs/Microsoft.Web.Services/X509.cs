// Stand-in for WSE's Microsoft.Web.Services.Security.X509 (no registry serves WSE): only the
// members this project calls, handed on to System.Security.Cryptography.X509Certificates over
// the machine's certificate store.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using SystemCertificate = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace Microsoft.Web.Services.Security.X509
{
	public class X509CertificateStore
	{
		public const string MyStore = "My";
		readonly string name;
		X509Store store;
		GCHandle handle;

		X509CertificateStore(string name)
		{
			this.name = name;
		}

		public static X509CertificateStore LocalMachineStore(string storeName)
		{
			return new X509CertificateStore(storeName);
		}

		public bool OpenRead()
		{
			try
			{
				store = new X509Store(name, StoreLocation.LocalMachine);
				store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
				handle = GCHandle.Alloc(store);
				return true;
			}
			catch (System.Security.Cryptography.CryptographicException)
			{
				store = null;
				return false;
			}
		}

		/// <summary>Non-zero while the store is open.</summary>
		public IntPtr Handle
		{
			get { return handle.IsAllocated ? GCHandle.ToIntPtr(handle) : IntPtr.Zero; }
		}

		public X509CertificateCollection Certificates
		{
			get
			{
				X509CertificateCollection all = new X509CertificateCollection();
				if (store != null)
					foreach (SystemCertificate cert in store.Certificates)
						all.Add(new X509Certificate(cert));
				return all;
			}
		}

		/// <summary>Certificates whose subject contains the given name, ignoring case.</summary>
		public X509CertificateCollection FindCertificateBySubjectName(string subjectName)
		{
			X509CertificateCollection found = new X509CertificateCollection();
			foreach (X509Certificate cert in Certificates)
				if (cert.GetName().IndexOf(subjectName, StringComparison.OrdinalIgnoreCase) >= 0)
					found.Add(cert);
			return found;
		}

		public X509CertificateCollection FindCertificateByKeyIdentifier(byte[] keyIdentifier)
		{
			X509CertificateCollection found = new X509CertificateCollection();
			string wanted = Convert.ToBase64String(keyIdentifier);
			foreach (X509Certificate cert in Certificates)
				if (Convert.ToBase64String(cert.GetKeyIdentifier()) == wanted)
					found.Add(cert);
			return found;
		}
	}

	public class X509CertificateCollection : CollectionBase
	{
		public X509Certificate this[int index]
		{
			get { return (X509Certificate)List[index]; }
		}

		public int Add(X509Certificate certificate)
		{
			return List.Add(certificate);
		}
	}

	public class X509Certificate
	{
		readonly SystemCertificate certificate;

		public X509Certificate(SystemCertificate certificate)
		{
			this.certificate = certificate;
		}

		/// <summary>The certificate of the framework, with its private key where the store has it.</summary>
		public SystemCertificate Certificate
		{
			get { return certificate; }
		}

		public string GetName()
		{
			return certificate.GetName();
		}

		/// <summary>The subject key identifier; without that extension, the SHA-1 of the public key.</summary>
		public byte[] GetKeyIdentifier()
		{
			X509SubjectKeyIdentifierExtension ski =
				(X509SubjectKeyIdentifierExtension)certificate.Extensions["2.5.29.14"]
				?? new X509SubjectKeyIdentifierExtension(certificate.PublicKey, false);
			string hex = ski.SubjectKeyIdentifier;
			byte[] id = new byte[hex.Length / 2];
			for (int i = 0; i < id.Length; i++)
				id[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
			return id;
		}

		public bool SupportsDigitalSignature
		{
			get { return HasUsage(X509KeyUsageFlags.DigitalSignature); }
		}

		public bool SupportsDataEncryption
		{
			get { return HasUsage(X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment); }
		}

		/// <summary>A certificate without the key usage extension may be used for anything.</summary>
		bool HasUsage(X509KeyUsageFlags flags)
		{
			X509KeyUsageExtension usage = (X509KeyUsageExtension)certificate.Extensions["2.5.29.15"];
			return usage == null || (usage.KeyUsages & flags) != 0;
		}
	}
}
