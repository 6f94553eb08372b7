// Stand-in for WSE's Microsoft.Web.Services.Security (no registry serves WSE): the tokens and
// the security elements that a SoapContext carries, only the members this project calls.
using System;
using System.Collections;
using Microsoft.Web.Services.Security.X509;

namespace Microsoft.Web.Services.Security
{
	public abstract class SecurityToken
	{
		string id = "SecurityToken-" + Guid.NewGuid().ToString();

		/// <summary>The wsu:Id the token carries in the message.</summary>
		public string Id
		{
			get { return id; }
			set { id = value; }
		}
	}

	public class X509SecurityToken : SecurityToken
	{
		readonly X509Certificate certificate;

		public X509SecurityToken(X509Certificate certificate)
		{
			this.certificate = certificate;
		}

		public X509Certificate Certificate
		{
			get { return certificate; }
		}
	}

	[Flags]
	public enum SignatureOptions
	{
		IncludeNone = 0,
		IncludeSoapBody = 1
	}

	public class Signature
	{
		readonly SecurityToken token;
		SignatureOptions options = SignatureOptions.IncludeSoapBody;

		public Signature(SecurityToken token)
		{
			this.token = token;
		}

		public SecurityToken SecurityToken
		{
			get { return token; }
		}

		public SignatureOptions SignatureOptions
		{
			get { return options; }
			set { options = value; }
		}
	}

	/// <summary>Encrypts the content of the SOAP Body for the token's certificate.</summary>
	public class EncryptedData
	{
		readonly SecurityToken token;

		public EncryptedData(SecurityToken token)
		{
			this.token = token;
		}

		public SecurityToken SecurityToken
		{
			get { return token; }
		}
	}

	public class SecurityTokenCollection : CollectionBase
	{
		public SecurityToken this[int index]
		{
			get { return (SecurityToken)List[index]; }
		}

		public int Add(SecurityToken token)
		{
			return List.Add(token);
		}
	}

	/// <summary>Signatures and EncryptedData, applied in the order they are added.</summary>
	public class SecurityElementCollection : CollectionBase
	{
		public object this[int index]
		{
			get { return List[index]; }
		}

		public int Add(object element)
		{
			return List.Add(element);
		}
	}

	public class Security
	{
		readonly SecurityTokenCollection tokens = new SecurityTokenCollection();
		readonly SecurityElementCollection elements = new SecurityElementCollection();

		public SecurityTokenCollection Tokens
		{
			get { return tokens; }
		}

		public SecurityElementCollection Elements
		{
			get { return elements; }
		}
	}
}
