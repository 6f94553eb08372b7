// Stand-in for WSE's WebServicesClientProtocol (no registry serves WSE): a SOAP client proxy
// that writes its RequestSoapContext into each request it sends, so a client needs no config.
using System;
using System.IO;
using System.Net;
using System.Xml;

namespace Microsoft.Web.Services
{
	public class WebServicesClientProtocol : System.Web.Services.Protocols.SoapHttpClientProtocol
	{
		readonly SoapContext requestSoapContext = new SoapContext();

		public SoapContext RequestSoapContext
		{
			get { return requestSoapContext; }
		}

		/// <summary>
		/// Only the synchronous GetRequestStream and GetResponse are overridden, so the Begin and
		/// End calls behind the proxy's asynchronous methods never go through Apply, while WSE
		/// secures asynchronous calls too.
		/// </summary>
		protected override WebRequest GetWebRequest(Uri uri)
		{
			return new SecuredRequest(base.GetWebRequest(uri), requestSoapContext);
		}

		/// <summary>Holds the envelope the proxy writes and sends it with the context applied.</summary>
		class SecuredRequest : WebRequest
		{
			readonly WebRequest request;
			readonly SoapContext context;
			MemoryStream envelope;

			public SecuredRequest(WebRequest request, SoapContext context)
			{
				this.request = request;
				this.context = context;
			}

			public override string Method { get { return request.Method; } set { request.Method = value; } }
			public override string ContentType { get { return request.ContentType; } set { request.ContentType = value; } }
			public override WebHeaderCollection Headers { get { return request.Headers; } set { request.Headers = value; } }
			public override ICredentials Credentials { get { return request.Credentials; } set { request.Credentials = value; } }
			public override bool PreAuthenticate { get { return request.PreAuthenticate; } set { request.PreAuthenticate = value; } }
			public override int Timeout { get { return request.Timeout; } set { request.Timeout = value; } }
			public override IWebProxy Proxy { get { return request.Proxy; } set { request.Proxy = value; } }
			public override Uri RequestUri { get { return request.RequestUri; } }

			public override Stream GetRequestStream()
			{
				return envelope = new MemoryStream();
			}

			public override WebResponse GetResponse()
			{
				XmlDocument document = new XmlDocument();
				document.PreserveWhitespace = true;
				document.Load(new MemoryStream(envelope.ToArray()));
				context.Apply(document);
				using (Stream stream = request.GetRequestStream())
					document.Save(stream);
				return request.GetResponse();
			}

			public override void Abort()
			{
				request.Abort();
			}
		}
	}
}
