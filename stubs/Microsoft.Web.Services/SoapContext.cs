// Stand-in for WSE's SoapContext (no registry serves WSE): the security of one SOAP message.
// Apply writes it into an outgoing envelope as a WS-Security header; Read checks an incoming
// envelope (decrypts, verifies each signature, refuses an expired message) and gives it back.
using System;
using System.Globalization;
using System.Security.Cryptography;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;
using System.Security.Cryptography.Xml;
using System.Xml;
using Microsoft.Web.Services.Security;
using Microsoft.Web.Services.Security.X509;
using X509Certificate = Microsoft.Web.Services.Security.X509.X509Certificate;
using SecurityHeader = Microsoft.Web.Services.Security.Security;
using SecurityEncryptedData = Microsoft.Web.Services.Security.EncryptedData;
using Signature = Microsoft.Web.Services.Security.Signature;

namespace Microsoft.Web.Services
{
	public class Timestamp
	{
		long ttl = 300000;

		/// <summary>Milliseconds from Created to Expires.</summary>
		public long Ttl
		{
			get { return ttl; }
			set { ttl = value; }
		}
	}

	public class SoapContext
	{
		const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
		const string WsseNs = "http://schemas.xmlsoap.org/ws/2002/07/secext";
		const string WsuNs = "http://schemas.xmlsoap.org/ws/2002/07/utility";
		const string TimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";

		readonly SecurityHeader security = new SecurityHeader();
		readonly Timestamp timestamp = new Timestamp();

		public SecurityHeader Security
		{
			get { return security; }
		}

		public Timestamp Timestamp
		{
			get { return timestamp; }
		}

		/// <summary>Puts the tokens, a Timestamp, each Signature and each EncryptedData into the envelope.</summary>
		internal void Apply(XmlDocument envelope)
		{
			XmlElement body = (XmlElement)envelope.GetElementsByTagName("Body", SoapNs)[0];
			XmlElement header = (XmlElement)envelope.GetElementsByTagName("Header", SoapNs)[0];
			if (header == null)
				header = (XmlElement)envelope.DocumentElement.InsertBefore(
					envelope.CreateElement("soap", "Header", SoapNs), body);
			XmlElement wsse = (XmlElement)header.AppendChild(envelope.CreateElement("wsse", "Security", WsseNs));

			DateTime created = DateTime.UtcNow;
			XmlElement stamp = AppendElement(wsse, "wsu", "Timestamp", WsuNs, null);
			AppendElement(stamp, "wsu", "Created", WsuNs, created.ToString(TimeFormat, CultureInfo.InvariantCulture));
			AppendElement(stamp, "wsu", "Expires", WsuNs,
				created.AddMilliseconds(timestamp.Ttl).ToString(TimeFormat, CultureInfo.InvariantCulture));

			foreach (X509SecurityToken token in security.Tokens)
			{
				XmlElement binary = AppendElement(wsse, "wsse", "BinarySecurityToken", WsseNs,
					Convert.ToBase64String(token.Certificate.Certificate.RawData));
				binary.SetAttribute("ValueType", "wsse:X509v3");
				binary.SetAttribute("EncodingType", "wsse:Base64Binary");
				SetId(binary, token.Id);
			}

			// Each Signature here references only the Body, whatever its SignatureOptions hold,
			// while WSE picks the signed parts from those options.
			string bodyId = "Id-" + Guid.NewGuid().ToString();
			SetId(body, bodyId);
			foreach (object element in security.Elements)
			{
				Signature signature = element as Signature;
				if (signature != null)
					wsse.AppendChild(Sign(envelope, signature, bodyId));
				else
					Encrypt(body, (X509SecurityToken)((SecurityEncryptedData)element).SecurityToken);
			}
		}

		/// <summary>Sets wsu:Id with its prefix, so the element canonicalizes the same once it is sent.</summary>
		static void SetId(XmlElement element, string id)
		{
			element.SetAttributeNode(element.OwnerDocument.CreateAttribute("wsu", "Id", WsuNs)).Value = id;
		}

		static XmlElement AppendElement(XmlElement parent, string prefix, string name, string ns, string text)
		{
			XmlElement child = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(prefix, name, ns));
			if (text != null)
				child.InnerText = text;
			return child;
		}

		static XmlElement Sign(XmlDocument envelope, Signature signature, string bodyId)
		{
			X509SecurityToken token = (X509SecurityToken)signature.SecurityToken;
			SignedXml signed = new WsuSignedXml(envelope);
			signed.SigningKey = token.Certificate.Certificate.PrivateKey;
			signed.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
			Reference reference = new Reference("#" + bodyId);
			reference.AddTransform(new XmlDsigExcC14NTransform());
			signed.AddReference(reference);

			XmlElement tokenReference = envelope.CreateElement("wsse", "SecurityTokenReference", WsseNs);
			XmlElement uri = AppendElement(tokenReference, "wsse", "Reference", WsseNs, null);
			uri.SetAttribute("URI", "#" + token.Id);
			signed.KeyInfo.AddClause(new KeyInfoNode(tokenReference));
			signed.ComputeSignature();
			return signed.GetXml();
		}

		/// <summary>The Body's content under a new AES key, the key under the token's RSA public key.</summary>
		static void Encrypt(XmlElement body, X509SecurityToken token)
		{
			using (Aes aes = Aes.Create())
			{
				EncryptedKey key = new EncryptedKey();
				key.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSAOAEPUrl);
				key.CipherData = new CipherData(EncryptedXml.EncryptKey(aes.Key,
					(RSA)token.Certificate.Certificate.PublicKey.Key, true));
				KeyInfoX509Data recipient = new KeyInfoX509Data();
				recipient.AddSubjectKeyId(token.Certificate.GetKeyIdentifier());
				key.KeyInfo.AddClause(recipient);

				System.Security.Cryptography.Xml.EncryptedData data = new System.Security.Cryptography.Xml.EncryptedData();
				data.Type = EncryptedXml.XmlEncElementContentUrl;
				data.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url);
				data.KeyInfo.AddClause(new KeyInfoEncryptedKey(key));
				data.CipherData = new CipherData(new EncryptedXml().EncryptData(body, aes, true));
				EncryptedXml.ReplaceElement(body, data, true);
			}
		}

		/// <summary>
		/// Checks the security of an incoming envelope and takes its Security header out. Throws
		/// when a signature does not verify, when no certificate in the store can decrypt the Body,
		/// or when the Timestamp has expired.
		/// </summary>
		internal static SoapContext Read(XmlDocument envelope, X509CertificateStore store)
		{
			SoapContext context = new SoapContext();
			XmlNamespaceManager ns = new XmlNamespaceManager(envelope.NameTable);
			ns.AddNamespace("soap", SoapNs);
			ns.AddNamespace("wsse", WsseNs);
			ns.AddNamespace("wsu", WsuNs);
			ns.AddNamespace("xenc", EncryptedXml.XmlEncNamespaceUrl);
			ns.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
			XmlElement wsse = (XmlElement)envelope.SelectSingleNode("/soap:Envelope/soap:Header/wsse:Security", ns);
			if (wsse == null)
				return context;

			XmlNode expires = wsse.SelectSingleNode("wsu:Timestamp/wsu:Expires", ns);
			if (expires != null && DateTime.Parse(expires.InnerText, CultureInfo.InvariantCulture,
					DateTimeStyles.AdjustToUniversal) < DateTime.UtcNow)
				throw new ApplicationException("The message has expired");

			foreach (XmlElement binary in wsse.SelectNodes("wsse:BinarySecurityToken", ns))
			{
				X509SecurityToken token = new X509SecurityToken(new X509Certificate(
					new X509Certificate2(Convert.FromBase64String(binary.InnerText))));
				token.Id = binary.GetAttribute("Id", WsuNs);
				context.Security.Tokens.Add(token);
			}

			foreach (XmlElement encrypted in envelope.SelectNodes("/soap:Envelope/soap:Body/xenc:EncryptedData", ns))
				context.Security.Elements.Add(Decrypt(encrypted, store));

			XmlElement body = (XmlElement)envelope.SelectSingleNode("/soap:Envelope/soap:Body", ns);
			foreach (XmlElement xml in wsse.SelectNodes("ds:Signature", ns))
			{
				SignedXml signed = new WsuSignedXml(envelope);
				signed.LoadXml(xml);
				XmlElement uri = (XmlElement)xml.SelectSingleNode("ds:KeyInfo/wsse:SecurityTokenReference/wsse:Reference", ns);
				X509SecurityToken token = null;
				foreach (X509SecurityToken candidate in context.Security.Tokens)
					if (uri != null && "#" + candidate.Id == uri.GetAttribute("URI"))
						token = candidate;
				if (token == null || !signed.CheckSignature(token.Certificate.Certificate, true))
					throw new ApplicationException("A signature in the message does not verify");
				Signature signature = new Signature(token);
				signature.SignatureOptions = SignatureOptions.IncludeNone;
				foreach (Reference reference in signed.SignedInfo.References)
					if (reference.Uri == "#" + body.GetAttribute("Id", WsuNs))
						signature.SignatureOptions = SignatureOptions.IncludeSoapBody;
				context.Security.Elements.Add(signature);
			}
			wsse.ParentNode.RemoveChild(wsse);
			return context;
		}

		static SecurityEncryptedData Decrypt(XmlElement encrypted, X509CertificateStore store)
		{
			System.Security.Cryptography.Xml.EncryptedData data = new System.Security.Cryptography.Xml.EncryptedData();
			data.LoadXml(encrypted);
			EncryptedKey key = null;
			foreach (KeyInfoClause clause in data.KeyInfo)
				if (clause is KeyInfoEncryptedKey)
					key = ((KeyInfoEncryptedKey)clause).EncryptedKey;
			X509CertificateCollection found = new X509CertificateCollection();
			foreach (KeyInfoClause clause in key.KeyInfo)
				if (clause is KeyInfoX509Data && ((KeyInfoX509Data)clause).SubjectKeyIds != null)
					found = store.FindCertificateByKeyIdentifier((byte[])((KeyInfoX509Data)clause).SubjectKeyIds[0]);
			if (found.Count == 0 || !found[0].Certificate.HasPrivateKey)
				throw new ApplicationException("No certificate in the store can decrypt the message");

			using (Aes aes = Aes.Create())
			{
				aes.Key = EncryptedXml.DecryptKey(key.CipherData.CipherValue, (RSA)found[0].Certificate.PrivateKey, true);
				EncryptedXml xml = new EncryptedXml(encrypted.OwnerDocument);
				xml.ReplaceData(encrypted, xml.DecryptData(data, aes));
			}
			return new SecurityEncryptedData(new X509SecurityToken(found[0]));
		}

		/// <summary>SignedXml that also finds the element a reference names by its wsu:Id.</summary>
		class WsuSignedXml : SignedXml
		{
			public WsuSignedXml(XmlDocument document) : base(document)
			{
			}

			public override XmlElement GetIdElement(XmlDocument document, string idValue)
			{
				return base.GetIdElement(document, idValue)
					?? (XmlElement)document.SelectSingleNode("//*[@*[local-name()='Id' and namespace-uri()='" + WsuNs + "'] = '" + idValue + "']");
			}
		}
	}
}
