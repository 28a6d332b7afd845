using System;
using System.Xml;
using System.Configuration;
using System.Reflection;
using System.Collections.Specialized;
using System.IO;
 
using log4net;
using AldeVex.Util;

namespace AldeVex.Configuration 
{
	/// <summary>
	/// AppSettings looks up values from the application's appSettings section,
	/// or, once a sensor configuration file has been set, from the appSettings
	/// loaded out of that sensor specific file.
	/// 
	/// Runtime queries hold only those values that were read from config and
	/// do not account for values that are set directly.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Sensor specific config is loaded one time when the sensor is
	/// set and the file is not watched for changes.
	/// </para>
	/// </remarks>
	public class AppSettings
	{
		/// <summary>
		/// Filled only by GetSetting when a lookup finds a value. Values set elsewhere never appear
		/// here.
		/// </summary>
		protected static NameValueCollection runtimeQueries = new NameValueCollection();
		/// <summary>
		/// Holds the sensor file's appSettings; the first value loaded for each key is the one
		/// kept.
		/// </summary>
		protected static NameValueCollection idSpecificLoad = new NameValueCollection();

		/// <summary>
		/// Gets all of the queries which were loaded at runtime for use by other functions.
		/// </summary>
		public static NameValueCollection RuntimeQueries
		{
			get { return runtimeQueries; }
		}

		/// <summary>
		/// Wraps GetSetting with a default value convert to string
		/// This function was addec to ease the passing if integer or other 
		/// values not wanting to be converted to type string.  Automatically
		/// converts values into the return string type.
		/// </summary>
		/// <param name="name">the string name to query the user's configuration file for</param>
		/// <param name="valueIfMissing">the value to return if name is not found</param>
		/// <returns></returns>
		public static string GetSetting(string name, object valueIfMissing)
		{
			// A null default stays null instead of becoming a string, so a missing setting still
			// comes back as null.
			if(valueIfMissing != null)
				return GetSetting(name, valueIfMissing.ToString());
			else
				return GetSetting(name, (string)null);
		}

		/// <summary>
		/// Queries the application's appSettings for the requested name, or the
		/// sensor specific settings once a sensor configuration has been set.
		/// </summary>
		/// <param name="name">the string name to query the user's configuration file for</param>
		/// <param name="valueIfMissing">the value to return if name is not found</param>
		/// <returns></returns>
		public static string GetSetting(string name, string valueIfMissing)
		{
			string settingValue;

			// Once a sensor configuration is set, the application's appSettings are no longer
			// consulted, even for keys the sensor file lacks.
			if (mID == string.Empty)
			settingValue = ConfigurationSettings.AppSettings[name];
			else
			settingValue = idSpecificLoad[name];

			if(settingValue == null) 
				return valueIfMissing;
			
			// Only found values are recorded; a miss that returns valueIfMissing leaves
			// runtimeQueries untouched.
			runtimeQueries[name] = settingValue; 
			return settingValue;
		}

		private static string mID = string.Empty;

		/// <summary>
		/// Allows sensor ID to be pluged in to be contained for later user when required
		/// </summary>
		/// <param name="value"></param>
		public static void SetLoadedSensorConfiguration (string value)
		{
			// Only the first non-empty value sticks and later calls are ignored. An empty value
			// leaves the slot open for the next call.
			if (mID == string.Empty)
			mID = value;
		}

		/// <summary>
		/// Loads the appSettings of the sensor specific config file.  Keys that
		/// were already loaded keep their values.  Returns an empty string.
		/// </summary>
		public static string LoadSettingsFromIDConfig ()
		{
			// The stored sensor value is used directly as a file path. If no such file exists,
			// nothing is loaded and the empty string is still returned.
			string loadConfig = mID;
			string error = string.Empty;

			if (File.Exists (loadConfig))
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, DTDs and external entities in the file are not fetched.
				doc.XmlResolver = null;
				doc.Load(loadConfig);
				XmlNode appSettings = doc.SelectSingleNode("//configuration/appSettings");

				if (appSettings!=null)
				{
					XmlNode n = null;
					if (appSettings.HasChildNodes)
					{		for (int i=0; i<appSettings.ChildNodes.Count; i++)
						{
							n = appSettings.ChildNodes[i];
							// Comments and elements other than add are skipped. An add lacking a
							// key or value attribute throws NullReferenceException.
							if (n.Name.Equals("add"))
							{
								string key = n.Attributes["key"].Value;
								string value = n.Attributes["value"].Value;

								// Existing keys are not overwritten, so repeated loads or
								// duplicate keys in the file keep the first value.
								if (idSpecificLoad[key] == null)
								{
									idSpecificLoad.Add (key, value);
								}
							}
						}
					}
				}
			}

			return error;
		}
	}

	/// <summary>
	/// Config is a base class for concrete Config implementations (e.g. SensorConfig)
	/// Allows loading and application of config values.
	/// Concrete Config implementations must implement ConfigHandler 
	/// automatically deserializes based on current AppDomain configuration file
	/// or an External file (expermimental).
	/// </summary>
	public abstract class Config
	{
		private const  string mFileFormat = "{0}.config";
		private const  string mAppSettingsRedirectKey = "AldeVex.ConfigurationFile";

		private static string mExternalFile;

		private string[] mArguments = new string[]{};

		private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public Config(string[] args)
		{
			mArguments = args;
		}

		/// <summary>
		/// Creates an empty config object.  Objects using empty config constructors can call Load later on to supply
		/// Config values.
		/// </summary>
		public Config()
			: this(false)
		{ }

		/// <summary>
		/// Creates a Config object with the option of loading configuration values when instantiated.  The Load
		/// method will need to be called later on if load is false in order use Config values.
		/// </summary>
		/// <param name="load"></param>
		public Config(bool load)
		{
			if(load)
				Load();
		}

		/// <summary>
		/// Lists the property values of this config
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return PropertyStringReflector.PropertiesToStrings(this, "", ";");
		}

		

		/// <summary>
		/// Load an configuration file and apply after arguments
		/// </summary>
		public void Load()
		{
			Type t = this.GetType();
			Config config = Config.GetConfig(t);

			// Copies every public field and every read/write property from the freshly loaded
			// instance onto this one. Read-only properties keep their current values.
			foreach(FieldInfo fi in t.GetFields())
				fi.SetValue(this, fi.GetValue(config));

			foreach(PropertyInfo pi in t.GetProperties())
			{
				if(pi.CanRead && pi.CanWrite)
					pi.SetValue(this, pi.GetValue(config,null),null);
			}

			// Arguments are applied last so they override values from the file.
			Apply(mArguments);
		}

		/// <summary>
		/// Apply arguments to fields
		/// </summary>
		/// <param name="args"></param>
		public void Apply(params string[] args)
		{
			PropertyStringReflector.ReflectNameValueCollection(this,args);
		}

		/// <summary>
		/// Static, so this guard is shared by all Config instances and all Config types.
		/// </summary>
		static bool tryingLoad = false;
		public bool TryLoad()
		{
			// A call made while another TryLoad is running returns false rather than loading
			// again. The flag is cleared in finally even when Load throws.
			if (tryingLoad)
				return false;
			try
			{
				tryingLoad = true;
				Load();
				return true;
			}
			catch (Exception e)
			{
				log.Debug("Failed to load Config",e);
				return false;
			}
			finally
			{
				tryingLoad = false;
			}
		}

		/// <summary>
		/// Sets a file to get configuration values from when performing Config.GetConfig()
		/// </summary>
		public static string ExternalFile
		{
			get { return mExternalFile;  }
			set { mExternalFile = value; }
		}

		/// <summary>
		/// Gets a configuration object based on configType
		/// </summary>
		/// <param name="configType"></param>
		/// <returns>Config object with deserialized contents of a file.</returns>
		public static Config GetConfig(Type configType)
		{
			// Sources are tried in this order: ExternalFile, then the file found by
			// FindConfigFile, then the application's own config section. A source yields null when
			// its file is missing or has no element named after the type.
			Config c = FromExternalFile(configType);
			if(c == null)
			{
				log.Debug("Failed to get Config from external file, trying AppSettings");
				c = FromApplicationSettings(configType);
			}
			if(c == null)
			{
				log.Debug("Failed to get Config from AppSettings, trying App Config");
				c = FromApplicationConfig(configType);
			}
			
			if(c != null)
				return c;
			else
				log.Debug("Failed to get Config from App Config");

			//nothing worked, giving up;
			throw new ApplicationException(string.Format("Unable to find configuration for {0}",configType.FullName));
		}

	 
		/// <summary>
		/// Gets a configuration object based on configType from the express file give
		/// </summary>
		/// <param name="configType"></param>
		/// <param name="configFile"></param>
		/// <returns>Config object with deserialized contents of a file.</returns>
		public static Config GetConfigFromFile(Type configType,string configFile)
		{
			if(File.Exists(configFile))
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(configFile);
				// The element must sit directly under configuration and carry the type's short
				// name, e.g. a SensorConfig element for SensorConfig.
				XmlNode node = doc.SelectSingleNode(string.Format("//configuration/{0}",configType.Name));
				return (Config)XmlSerializerSectionHandler.Create(node);
			}
			return null;
		}

		/// <summary>
		/// Gets a configuration object based on configType from the config file of userAssembly
		/// </summary>
		/// <param name="configType"></param>
		/// <param name="userAssembly"></param>
		/// <returns></returns>
		public static Config GetConfig(Type configType, Assembly userAssembly)
		{
			return GetConfigFromFile(configType, Config.GetAssemblyConfigFilePath(userAssembly));
		}



		/// <summary>
		/// Gets the Config Path from an Assembly's codebase
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public static string GetAssemblyConfigFilePath(Assembly a)
		{
			if(a==null)
			{
				log.Debug("Assembly is null");
				return null;
			}
			
			string configPath;
			try
			{
				Uri u = new Uri(string.Format(mFileFormat,a.CodeBase));
				configPath = u.LocalPath;
				log.Debug("Looking for "+configPath);
				if(u.IsFile && File.Exists(configPath))
					return configPath;
			}
			catch(Exception e)
			{
				log.Debug("Failed to create path from codebase "+a.CodeBase,e);
			}
			return null;
		}

		/// <summary>
		/// Cascade config path lookup
		/// </summary>
		/// <param name="configType"></param>
		/// <returns></returns>
		public static string FindConfigFile(Type configType)
		{
			string path = null;

			try 
			{
				// The redirect key wins outright, and its path is returned without checking that
				// the file exists.
				path = ConfigurationSettings.AppSettings[mAppSettingsRedirectKey];
				if (path != null) 
					return path;
			}
			catch (Exception e)
			{
				log.Debug("Failed to find config file from AppSettings",e);
			}

			
			path = GetAssemblyConfigFilePath(Assembly.GetAssembly(configType));
			if(path != null)
				return path;

			log.Debug("Failed to find config file from type's declaring assembly");

			path = GetAssemblyConfigFilePath(Assembly.GetCallingAssembly());
			if(path != null)
				return path;

			log.Debug("Failed to find config file from calling assembly");

			// GetEntryAssembly can be null in some hosts; GetAssemblyConfigFilePath turns that
			// into null.
			path = GetAssemblyConfigFilePath(Assembly.GetEntryAssembly());
			if (path != null)
				return path;
			
			log.Debug("Failed to find config file from entry assembly");

			path = GetAssemblyConfigFilePath(Assembly.GetExecutingAssembly());
			if (path != null)
				return path;

			log.Debug("Failed to find config file from executing assembly");

			if(File.Exists(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile))
				return AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;

			log.Debug("Failed to find config file from AppDomain SetupInformation");
			return null;
		}

		private static Config FromApplicationConfig(Type configType)
		{
			try
			{
				return (Config)ConfigurationSettings.GetConfig(configType.Name);
			}
			catch(Exception e)
			{
				// Parse failures are rethrown with the type's assembly-qualified name, while a
				// missing section yields null.
				throw new Exception(string.Format("Failed to parse configuration type {0}:\\n", configType.AssemblyQualifiedName),e);
			}
		}

		private static Config FromApplicationSettings(Type configType)
		{
			string path = FindConfigFile(configType);
			if(path != null)
				return GetConfigFromFile(configType, path);
			return null;
		}

		private static Config FromExternalFile(Type configType)
		{
			if(Config.ExternalFile != null)
				return GetConfigFromFile(configType, ExternalFile);
			return null;
		}

		private static Config FromDirectory(Type configType,string directory)
		{
			// E.g. type SensorConfig with directory C:\cfg gives C:\cfg\SensorConfig.config.
			string configFile = Path.Combine(directory,String.Format(mFileFormat,configType.Name));
			return GetConfigFromFile(configType,configFile);
		}
		
	}
}
