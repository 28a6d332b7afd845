/*
 * Defines a small greet tool and runs it through Foundation.exe in a separate mono process,
 * checking exit codes and standard output. Launch copies the build output into a fresh directory
 * with a config that maps tool names to types, so the launcher finds greet by name.
 */
using System;
using System.Diagnostics;
using System.IO;
using AldeVex.Configuration;
using AldeVex.Tools;
using Xunit;

namespace Foundation.Tests
{
	/// <summary>
	/// ScanOrder puts Name before Times in the usage text, and the default shows there as (default:
	/// 1).
	/// </summary>
	public class GreetSettings : Config
	{
		[Usage("who is greeted"), ScanOrder(1)]
		public string Name;
		[Usage("how often"), DefaultValue("1"), ScanOrder(2)]
		public int Times = 1;
	}

	/// <summary>A tool as a caller of the launcher writes one.</summary>
	public class GreetTool : CommandLineAppBase
	{
		public GreetTool() : base("greet", typeof(GreetSettings)) { }

		public override int Run(string[] args)
		{
			GreetSettings settings = new GreetSettings();
			// A missing name throws UsageException(1), which the launcher turns into exit code 1
			// and the message Expected at least 1 arguments.
			settings.Apply(args);
			if (settings.Name == null)
				throw new UsageException(1);
			for (int i = 0; i < settings.Times; i++)
				Writer.WriteLine("Hello " + settings.Name);
			return 0;
		}
	}

	public class LauncherTests
	{
		/// <summary>Runs Foundation.exe, in the C locale, with a config of its own that lists the greet and read tools.</summary>
		internal static string Launch(out int exitCode, params string[] args)
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			try
			{
				// The test assemblies may be shadow copied: the build output is where their code base is.
				string bin = Path.GetDirectoryName(new Uri(typeof(CommandLineApp).Assembly.CodeBase).LocalPath);
				foreach (string file in Directory.GetFiles(bin, "*.dll"))
					File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
				File.Copy(Path.Combine(bin, "Foundation.exe"), Path.Combine(dir, "Foundation.exe"));
				File.WriteAllText(Path.Combine(dir, "Foundation.exe.config"),
					"<configuration><configSections><section name='AppsFactory' type='AldeVex.Configuration.XmlSerializerSectionHandler, Foundation'/></configSections>"
					+ "<AppsFactory type='AldeVex.Tools.AppsFactory, Foundation'><Apps><AppFactory><AppName>greet</AppName><Description>greets someone</Description>"
					+ "<TypeString>Foundation.Tests.GreetTool, Foundation.Tests</TypeString></AppFactory>"
					+ "<AppFactory><AppName>read</AppName><TypeString>Foundation.Tests.FileTests+ReadItemTool, Foundation.Tests</TypeString></AppFactory></Apps></AppsFactory></configuration>");
				// Arguments are joined with single spaces and no quoting, so each must be free of
				// spaces.
				ProcessStartInfo psi = new ProcessStartInfo("mono", "Foundation.exe " + string.Join(" ", args));
				psi.WorkingDirectory = dir;
				psi.UseShellExecute = false;
				psi.RedirectStandardOutput = true;
				// The C locale keeps the launcher's output from depending on the machine's locale
				// settings.
				psi.EnvironmentVariables["LANG"] = psi.EnvironmentVariables["LC_ALL"] = "C";
				using (Process p = Process.Start(psi))
				{
					// Reading standard output to its end before WaitForExit keeps a full pipe
					// buffer from stalling the child.
					string output = p.StandardOutput.ReadToEnd();
					p.WaitForExit();
					exitCode = p.ExitCode;
					return output;
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void LauncherRunsTheNamedToolWithItsArguments()
		{
			int code;
			string output = Launch(out code, "greet", "name=World", "times=2");
			Assert.Equal(0, code);
			// Carriage returns are stripped so the comparison holds for either line ending.
			Assert.Equal("Hello World\nHello World\n", output.Replace("\r", ""));
		}

		[Fact]
		public void LauncherPrintsUsageForAnUnknownToolOrAMissingArgument()
		{
			int code;
			string output = Launch(out code, "nosuchtool");
			Assert.Equal(1, code);
			// An unknown tool name gets the list of configured tools, each name with its
			// description.
			Assert.Contains("greet    greets someone", output);

			output = Launch(out code, "greet", "times=3");
			Assert.Equal(1, code);
			Assert.Contains("Expected at least 1 arguments.", output);
			Assert.Contains("who is greeted", output);
			Assert.True(output.IndexOf("Name") < output.IndexOf("how often (default: 1)"));
		}
	}
}
