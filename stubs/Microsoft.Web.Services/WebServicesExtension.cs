// Stand-in for WSE's server-side SoapExtension (no registry serves WSE). Registered in a web
// service's web.config, it checks the security of each request (SoapContext.Read, with the
// LocalMachine "My" store for decryption) and puts the result into
// HttpContext.Items["RequestSoapContext"]. Mono does not run one-way web methods (its
// WorkItem.Post is not implemented), so under Mono the extension runs such a method itself.
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Web.Services.Security.X509;

namespace Microsoft.Web.Services
{
	public class WebServicesExtension : SoapExtension
	{
		static readonly X509CertificateStore store = OpenStore();
		Stream wire;
		Stream chained;

		/// <summary>The store is opened once: each opening pins a handle for as long as the process lives.</summary>
		static X509CertificateStore OpenStore()
		{
			X509CertificateStore machine = X509CertificateStore.LocalMachineStore(X509CertificateStore.MyStore);
			machine.OpenRead();
			return machine;
		}

		public override object GetInitializer(Type serviceType)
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
					HttpContext.Current.Items["RequestSoapContext"] = SoapContext.Read(envelope, store);
					envelope.Save(chained);
					if (message.OneWay && Type.GetType("Mono.Runtime") != null)
						RunOneWay(message.MethodInfo, envelope);
				}
				else
					wire.CopyTo(chained);
				chained.Position = 0;
			}
		}

		/// <summary>Reads the parameters from the Body as a bare document-literal method has them, and calls it.</summary>
		static void RunOneWay(LogicalMethodInfo method, XmlDocument envelope)
		{
			WebServiceAttribute service = (WebServiceAttribute)Attribute.GetCustomAttribute(method.DeclaringType, typeof(WebServiceAttribute));
			XmlReflectionMember[] members = new XmlReflectionMember[method.InParameters.Length];
			for (int i = 0; i < members.Length; i++)
			{
				ParameterInfo parameter = method.InParameters[i];
				XmlAttributes attributes = new XmlAttributes(parameter);
				XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(parameter.ParameterType, typeof(XmlRootAttribute));
				if (attributes.XmlElements.Count == 0 && root != null)
					attributes.XmlElements.Add(new XmlElementAttribute(root.ElementName) { Namespace = root.Namespace });
				members[i] = new XmlReflectionMember { MemberName = parameter.Name, MemberType = parameter.ParameterType, XmlAttributes = attributes };
			}
			XmlMembersMapping mapping = new XmlReflectionImporter().ImportMembersMapping(null,
				service == null ? WebServiceAttribute.DefaultNamespace : service.Namespace, members, false);
			XmlReader body = new XmlNodeReader(envelope.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0]);
			body.ReadStartElement();
			body.MoveToContent();
			object[] values = (object[])XmlSerializer.FromMappings(new XmlMapping[] { mapping })[0].Deserialize(body);
			method.Invoke(Activator.CreateInstance(method.DeclaringType), values);
		}
	}
}
