/*
 * Tests loading a Config subclass from an external file section with name=value arguments on top,
 * ConfigurationUpdater edits, layered AppSettings and EncodingUtility. Config.ExternalFile is
 * static, so Dispose clears it and deletes the temporary file after each test. Tests that depend
 * on the application configuration file run in a new AppDomain whose setup names the temporary
 * file. The path reaches the callback through domain data, because the callbacks are static
 * methods and capture nothing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using AldeVex.Configuration;
using Util;
using Xunit;

namespace Foundation.Tests
{
	/// <summary>
	/// Name starts as "unset" so a test can see whether loading touched it. One constructor takes
	/// arguments to apply and one does not.
	/// </summary>
	public class SampleConfig : Config
	{
		public string Name = "unset";
		public int Count;
		public DayOfWeek Day;

		public SampleConfig() { }
		public SampleConfig(string[] args) : base(args) { }
	}

	public class ConfigTests : IDisposable
	{
		/// <summary>
		/// GetTempFileName creates an empty file with a unique name, and each test overwrites it.
		/// </summary>
		private readonly string file = Path.GetTempFileName();

		public void Dispose()
		{
			// ExternalFile is static, so leaving it set would point later tests at a deleted file.
			Config.ExternalFile = null;
			File.Delete(file);
		}

		/// <summary>
		/// The section element is named after the class, and its type attribute holds the
		/// assembly-qualified type from the test assembly.
		/// </summary>
		private const string Sample = "<SampleConfig type='Foundation.Tests.SampleConfig, Foundation.Tests'><Name>from file</Name><Count>3</Count></SampleConfig>";

		/// <summary>Runs a test in an application domain of its own, whose config file is the given one.</summary>
		private static void InDomain(string configFile, CrossAppDomainDelegate test)
		{
			// The child domain starts from the current domain's setup, so it resolves the same
			// assemblies and only the configuration file differs.
			AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
			setup.ConfigurationFile = configFile;
			AppDomain domain = AppDomain.CreateDomain("config test", null, setup);
			try
			{
				// The delegate runs in the other domain, so the path is passed as domain data and
				// read back there through DomainFile.
				domain.SetData("file", configFile);
				domain.DoCallBack(test);
			}
			finally
			{
				// Unloading in finally drops the domain and its static state even when an
				// assertion inside it fails.
				AppDomain.Unload(domain);
			}
		}

		private static string DomainFile
		{
			get { return (string)AppDomain.CurrentDomain.GetData("file"); }
		}

		[Fact]
		public void LoadReadsTheSectionOfItsTypeThenAppliesArguments()
		{
			File.WriteAllText(file, "<configuration>" + Sample + "</configuration>");
			Config.ExternalFile = file;
			SampleConfig config = new SampleConfig(new string[] { "count=7", "Day=friday" });
			config.Load();
			// Arguments override the file: Count goes from 3 to 7. "count" matches whatever the
			// case, "friday" parses to Friday, and Name keeps the file's value.
			Assert.Equal("Name=from file;Count=7;Day=Friday", config.ToString());

			// GetConfigFromFile applies no arguments, so Count is the file's 3. A missing file
			// gives null rather than an exception.
			SampleConfig read = (SampleConfig)Config.GetConfigFromFile(typeof(SampleConfig), file);
			Assert.Equal(3, read.Count);
			Assert.Null(Config.GetConfigFromFile(typeof(SampleConfig), file + ".missing"));
		}

		[Fact]
		public void TryLoadIsFalseWithoutASectionAndBadValuesThrow()
		{
			File.WriteAllText(file, "<configuration/>");
			Config.ExternalFile = file;
			SampleConfig config = new SampleConfig();
			// With no section, TryLoad returns false and leaves the initial values. GetConfig
			// throws ApplicationException instead.
			Assert.False(config.TryLoad());
			Assert.Equal("unset", config.Name);
			Assert.Throws<ApplicationException>(() => Config.GetConfig(typeof(SampleConfig)));
			// A non-number for an int field fails, with any exception type accepted.
			Assert.ThrowsAny<Exception>(() => config.Apply("Count=many"));
		}

		[Fact]
		public void ConfigurationUpdaterEditsSectionsObjectsAndSettings()
		{
			File.WriteAllText(file, "<configuration/>");
			ConfigurationUpdater updater = new ConfigurationUpdater(file);
			// The handler is named by its full type name plus the Foundation assembly.
			updater.AddConfigSection("SampleConfig", typeof(XmlSerializerSectionHandler).FullName + ", Foundation");
			SampleConfig written = new SampleConfig();
			written.Count = 9;
			updater.AddConfigObject(written, true);
			updater.AddKeyValueSettingToDictionary("appSettings", "colour", "blue");
			updater.Save();

			// Reading the saved file back proves the written object survives with Count 9.
			Assert.Equal(9, ((SampleConfig)Config.GetConfigFromFile(typeof(SampleConfig), file)).Count);
			string text = File.ReadAllText(file);
			Assert.Contains("<section name=\"SampleConfig\"", text);
			// The setting is matched in its exact saved form, with double quotes and a space
			// before "/>".
			Assert.Contains("<add key=\"colour\" value=\"blue\" />", text);

			// A fresh updater reloads the saved file. After the removals, neither the section nor
			// an empty appSettings element may remain.
			updater = new ConfigurationUpdater(file);
			updater.RemoveConfigSection("SampleConfig");
			updater.RemoveConfigObject(typeof(SampleConfig));
			updater.RemoveKeyValueSettingFromDictionary("appSettings", "colour");
			updater.Save();
			text = File.ReadAllText(file);
			Assert.DoesNotContain("SampleConfig", text);
			Assert.DoesNotContain("appSettings", text);
			Assert.Throws<ApplicationException>(() => new ConfigurationUpdater(file + ".missing"));
		}

		[Fact]
		public void ConfigurationUpdaterRemovesByKeyOrSectionNameOnly()
		{
			// The decoys are a section whose type is "primary" and adds whose value is "primary".
			// Removal must match only the section name or the key, so every "backup" entry
			// survives.
			File.WriteAllText(file, "<configuration><configSections><section name='primary' type='t'/><section name='backup' type='primary'/></configSections>"
				+ "<add key='primary' value='red'/><add key='backup' value='primary'/>"
				+ "<appSettings><add key='primary' value='red'/><add key='backup' value='primary'/><add key='colour' value='blue'/></appSettings></configuration>");
			ConfigurationUpdater updater = new ConfigurationUpdater(file);
			updater.RemoveConfigSection("primary");
			updater.RemoveKeyValueSetting("primary");
			updater.RemoveKeyValueSettingFromDictionary("appSettings", "primary");
			updater.Save();

			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			// Joins the values of the nodes an XPath query selects with commas, in document order.
			Func<string, string> names = path => string.Join(",", doc.SelectNodes(path).Cast<XmlNode>().Select(n => n.Value));
			Assert.Equal("backup", names("configuration/configSections/section/@name"));
			Assert.Equal("backup", names("configuration/add/@key"));
			Assert.Equal("backup,colour", names("configuration/appSettings/add/@key"));
		}

		[Fact]
		public void AppSettingsComeFromTheAppConfigThenFromTheSensorFile()
		{
			// The application configuration defines colour and size, and the sensor file will
			// later define only colour.
			File.WriteAllText(file, "<configuration><appSettings><add key='colour' value='blue'/><add key='size' value='9'/></appSettings></configuration>");
			InDomain(file, SettingsInDomain);
		}

		private static void SettingsInDomain()
		{
			Assert.Equal("blue", AppSettings.GetSetting("colour", "none"));
			// A missing key returns the default as a string, so the int 5 comes back as "5".
			Assert.Equal("5", AppSettings.GetSetting("missing", 5));

			string sensor = DomainFile + ".sensor";
			File.WriteAllText(sensor, "<configuration><appSettings><add key='colour' value='red'/></appSettings></configuration>");
			try
			{
				AppSettings.SetLoadedSensorConfiguration(sensor);
				// Only the first sensor path set is kept, so this second call changes nothing.
				AppSettings.SetLoadedSensorConfiguration("ignored, the first one stays");
				AppSettings.LoadSettingsFromIDConfig();
				Assert.Equal("red", AppSettings.GetSetting("colour", "none"));
				// After loading the sensor file, size is no longer found, so its settings replace
				// the application ones instead of merging with them.
				Assert.Equal("none", AppSettings.GetSetting("size", "none"));
				// RuntimeQueries holds the latest answer given for colour.
				Assert.Equal("red", AppSettings.RuntimeQueries["colour"]);
			}
			finally
			{
				File.Delete(sensor);
			}
		}

		[Fact]
		public void EncodingUtilityGivesTheEncodingsOfTheAppConfig()
		{
			// The SMTP encoding is configured as "ASCII" and the template encoding as "utf8". The
			// Comm encoding is left out.
			File.WriteAllText(file, "<configuration><configSections><section name='EncodingUtilityConfig' type='AldeVex.Configuration.XmlSerializerSectionHandler, Foundation'/></configSections>"
				+ "<EncodingUtilityConfig type='Util.EncodingUtilityConfig, Foundation'>"
				+ "<PreferredSMTPEncodingProperty>ASCII</PreferredSMTPEncodingProperty><PreferredTemplateEncodingProperty>utf8</PreferredTemplateEncodingProperty>"
				+ "</EncodingUtilityConfig></configuration>");
			InDomain(file, EncodingsInDomain);
		}

		private static void EncodingsInDomain()
		{
			// "ASCII" resolves to us-ascii, and the unconfigured Comm encoding comes back as
			// utf-8.
			Assert.Equal("us-ascii", EncodingUtility.PreferredSMTPEncoding.WebName);
			Assert.Equal("utf-8", EncodingUtility.PreferredCommEncoding.WebName);
			// The configured template value makes the property throw ApplicationException.
			Assert.Throws<ApplicationException>(() => EncodingUtility.PreferredTemplateEncoding);
		}
	}
}
