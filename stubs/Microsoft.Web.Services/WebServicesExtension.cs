// Stand-in for WSE's server-side SoapExtension (no registry serves WSE). Registered in a web
// service's web.config, it checks the security of each request (SoapContext.Read, with the
// LocalMachine "My" store for decryption) and puts the result into
// HttpContext.Items["RequestSoapContext"].
using System.IO;
using System.Web;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.Web.Services.Security.X509;

namespace Microsoft.Web.Services
{
	public class WebServicesExtension : SoapExtension
	{
		Stream wire;
		Stream chained;

		public override object GetInitializer(System.Type serviceType)
		{
			return null;
		}

		public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
		{
			return null;
		}

		public override void Initialize(object initializer)
		{
		}

		public override Stream ChainStream(Stream stream)
		{
			wire = stream;
			return chained = new MemoryStream();
		}

		public override void ProcessMessage(SoapMessage message)
		{
			if (message.Stage == SoapMessageStage.AfterSerialize)
			{
				chained.Position = 0;
				chained.CopyTo(wire);
			}
			else if (message.Stage == SoapMessageStage.BeforeDeserialize)
			{
				if (message is SoapServerMessage)
				{
					XmlDocument envelope = new XmlDocument();
					envelope.PreserveWhitespace = true;
					envelope.Load(wire);
					X509CertificateStore store = X509CertificateStore.LocalMachineStore(X509CertificateStore.MyStore);
					store.OpenRead();
					HttpContext.Current.Items["RequestSoapContext"] = SoapContext.Read(envelope, store);
					envelope.Save(chained);
				}
				else
					wire.CopyTo(chained);
				chained.Position = 0;
			}
		}
	}
}
