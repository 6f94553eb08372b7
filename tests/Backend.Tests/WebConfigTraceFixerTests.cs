/*
 * Runs the fixwebconfig program in-process by invoking its entry point with the given arguments,
 * and captures what it prints. The tests check that it rewrites the trace input and output
 * attributes of a temporary config file. They also check that a wrong argument count prints usage
 * and leaves the file byte for byte unchanged.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace Backend.Tests
{
	public class WebConfigTraceFixerTests
	{
		static string Run(params string[] args)
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				// The string array is wrapped in an object array because it is passed as the entry
				// point's single argument.
				System.Reflection.Assembly.Load("fixwebconfig").EntryPoint.Invoke(null, new object[] { args });
			}
			finally
			{
				// Restoring in finally keeps an exception from the program from leaving later
				// tests writing into this StringWriter.
				Console.SetOut(console);
			}
			return output.ToString();
		}

		static string WriteConfig()
		{
			// GetTempFileName creates a new empty file with a unique name, and the next line
			// replaces its contents.
			string path = Path.GetTempFileName();
			File.WriteAllText(path, "<configuration><microsoft.web.services><diagnostics>"
				+ "<trace enabled=\"true\" input=\"a.webinfo\" output=\"b.webinfo\" />"
				+ "</diagnostics></microsoft.web.services></configuration>");
			return path;
		}

		[Fact]
		public void SetsBothTraceAttributes()
		{
			string path = WriteConfig();
			Run(path, "in.webinfo", "out.webinfo");
			XmlDocument config = new XmlDocument();
			config.Load(path);
			XmlElement trace = (XmlElement)config.SelectSingleNode("configuration/microsoft.web.services/diagnostics/trace");
			Assert.Equal("in.webinfo", trace.GetAttribute("input"));
			Assert.Equal("out.webinfo", trace.GetAttribute("output"));
		}

		[Fact]
		public void WrongArgumentCountPrintsUsageAndLeavesTheFile()
		{
			string path = WriteConfig();
			string before = File.ReadAllText(path);
			// Two arguments are given where three are expected.
			Assert.Contains("webconfig_file input_trace output_trace", Run(path, "in.webinfo"));
			Assert.Equal(before, File.ReadAllText(path));
		}
	}
}
