/*
 * Sets the input and output attributes of the diagnostics trace element in an XML config file to
 * the second and third arguments, then writes the result back over the same file.
 */
using System;
using System.Xml;
namespace fixwebconfig
{
	class WebConfigTraceFixer
	{
		[STAThread]
		static void Main(string[] args)
		{
			if (args.Length != 3)
				Console.WriteLine(" 3 arguments only, \n webconfig_file input_trace output_trace");
			else
			{
				Console.WriteLine("args[0] {0}   args[1] {1}  args[2] {2}", args[0],args[1],args[2]);
				XmlDocument xmldoc= new XmlDocument();
				xmldoc.XmlResolver = null;
				xmldoc.Load(args[0]);

				// If the trace attribute is missing, SelectSingleNode returns null and this
				// assignment throws, so the file is never saved.
				xmldoc.SelectSingleNode(@"configuration/microsoft.web.services/diagnostics/trace/@input").InnerText = args[1];
				xmldoc.SelectSingleNode(@"configuration/microsoft.web.services/diagnostics/trace/@output").InnerText = args[2];
				xmldoc.Save(args[0]);
				Console.WriteLine("Completed");
			}
		}
	}
}
