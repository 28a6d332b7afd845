/*
 * Loads an XML configuration file into an in-memory document, edits it, and writes it back.
 * Callers can add or remove section declarations, serialized objects, key/value "add" elements and
 * named dictionaries under the root element. Every edit works on mConfigSkeleton, so
 * LoadConfigFile, which the path constructor runs, must come before any edit. Changes reach disk
 * only through Save, which writes to the path that was loaded. Removals match by element name or
 * by the key or name attribute. Additions check for duplicates only for section declarations and
 * config objects.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace AldeVex.Configuration
{
	/// <summary>
	/// Edits the sections, objects and settings of a configuration file.
	/// </summary>
	public class ConfigurationUpdater
	{
		private XmlDocument mConfigSkeleton = null;
		private string mConfigFile = string.Empty;

		public ConfigurationUpdater()
		{
			
		}


		public ConfigurationUpdater(string configFile)
		{
			mConfigFile = configFile;			
			LoadConfigFile();
		}

		public void LoadConfigFile()
		{
			if (!File.Exists(mConfigFile))
				throw new ApplicationException(string.Format("Configuration file does not exist: {0}",mConfigFile));
		
			FileStream fStream = File.OpenRead(mConfigFile);
			StreamReader stReader = new StreamReader(fStream);
			mConfigSkeleton = new XmlDocument();
			mConfigSkeleton.XmlResolver = null;
			try
			{
				// The whole file is read as text and parsed from the string. The finally block
				// closes the reader and the stream even when parsing fails.
				mConfigSkeleton.LoadXml(stReader.ReadToEnd());
			}
			finally
			{
				stReader.Close();
				fStream.Close();
			}
		}

		/// <summary>
		/// Returns a type's full name and assembly name.
		/// </summary>
		/// <param name="t"></param>
		/// <returns></returns>
		public static string GetTypeAndAssemblyName(Type t)
		{
			string retVal = string.Empty;

			if (t != null)
			{
				retVal = t.FullName;
				retVal += ", ";
				// Keeps only the simple assembly name, the text before the first comma. For
				// example, type Foo.Bar in an assembly whose full name starts "Foo," gives
				// "Foo.Bar, Foo". A null type gives an empty string.
				retVal += t.Assembly.FullName.Split(',')[0];
			}
			return retVal;
		}

		/// <summary>
		/// Adds a new section tag in a config file.  There is no
		/// need to add new tags for built-in .net framework
		/// config handlers.
		/// </summary>
		/// <param name="sectionName">the name of the section</param>
		/// <param name="handlerType">the type that handles the section</param>
		public void AddConfigSection (string sectionName, string handlerType)
		{
			string elementName = "section";
			string[] argNames = new string[] {"name","type"};
			string[] argVals = new string[] {sectionName,handlerType};

			XmlElement newPart = CreateXmlElement(elementName,argNames,argVals);
			// configSections is looked for only as a direct child of the root. If it is absent, it
			// is created and prepended so that it becomes the root's first child.
			XmlNode config = mConfigSkeleton.DocumentElement.SelectSingleNode("configSections");
			if (config == null)
				config = mConfigSkeleton.DocumentElement.PrependChild(mConfigSkeleton.CreateElement("configSections"));
		
			XmlNodeList lookThru = config.ChildNodes;

			foreach (XmlNode node in lookThru)
			{
				// The duplicate test compares the serialized markup. A section with the same name
				// but a different type is still appended.
				if (node.OuterXml.Equals(newPart.OuterXml))
					return;
			}

			config.AppendChild(newPart);
		}

		/// <summary>
		/// Adds a new element to a config file for a config object's type name
		/// </summary>
		/// <param name="configObj"></param>
		/// <param name="includeType"></param>
		public void AddConfigObject(object configObj, bool includeType)
		{
			Type t = configObj.GetType();
			// An existing element with the type's simple name stops the add. UpdateConfigObject
			// removes that element first so the object can be replaced.
			if(mConfigSkeleton.DocumentElement.SelectSingleNode(t.Name) != null)
				return;
			XmlDocument newDoc = new XmlDocument();
			newDoc.LoadXml(SerializeObject(configObj,t));
			XmlNode subSettingPart = newDoc.SelectSingleNode(t.Name);
			
			((XmlElement)subSettingPart).Attributes.RemoveAll();

			if (includeType)
				((XmlElement)subSettingPart).SetAttribute("type", GetTypeAndAssemblyName(t));
		

			XmlDocumentFragment xmlDocSnip = mConfigSkeleton.CreateDocumentFragment();
			// A node owned by newDoc cannot be appended to mConfigSkeleton. Its markup is
			// therefore re-parsed through a fragment that mConfigSkeleton owns.
			xmlDocSnip.InnerXml = subSettingPart.OuterXml;

			mConfigSkeleton.DocumentElement.AppendChild (xmlDocSnip);

		}

		public void AddSingleTagSetting (string tagName, string[] argNames, string[] argValues)
		{
			XmlElement newElement = CreateXmlElement(tagName,argNames,argValues);
			XmlNode elementParent = mConfigSkeleton.SelectSingleNode("configuration");
			elementParent.AppendChild (newElement);
		}


		public void AddKeyValueSetting (string key, string val)
		{
			string elementName = "add";
			string[] argNames = new string[] {"key","value"};
			string[] argVals = new string[] {key,val};
		

			AddSingleTagSetting(elementName, argNames, argVals);
		}

		public void AddKeyValueSettingToDictionary (string dictionaryName, string key, string val)
		{
			// The dictionary element is created at the end of the root on first use. Keys added to
			// it are not checked for duplicates.
			XmlNode newNode = mConfigSkeleton.DocumentElement.SelectSingleNode(dictionaryName);

			if (newNode == null)
			{
				newNode = mConfigSkeleton.CreateElement(dictionaryName);
				XmlNode configurationNode = mConfigSkeleton.SelectSingleNode("configuration");
				configurationNode.AppendChild(newNode);
			}


			string elementName = "add";
			string[] argNames = new string[] {"key","value"};
			string[] argVals = new string[] {key,val};
			
			XmlElement newElement = CreateXmlElement(elementName, argNames, argVals);
			
			newNode.AppendChild (newElement);
		}

		
		/// <summary>
		/// Update a an element in a config file if it already exists.
		/// </summary>
		/// <param name="configObj"></param>
		/// <param name="includeType"></param>
		public void UpdateConfigObject(object configObj, bool includeType)
		{
			RemoveConfigObject(configObj.GetType());
			AddConfigObject(configObj, includeType);
		}

		public void RemoveKeyValueSetting (string keyName)
		{
			// Only "add" elements that are direct children of the root are examined. Elements
			// inside dictionaries are left alone.
			XmlNodeList foundTags = mConfigSkeleton.SelectNodes("configuration/add");
			
			foreach (XmlNode n in foundTags)
			{
				bool remove = false;
				XmlAttributeCollection attribs = n.Attributes;
				foreach (XmlAttribute attrib in attribs)
				{
					// The key match is a case-sensitive string comparison. Every matching element
					// is removed, not only the first.
					if (attrib.Name == "key" && keyName.Equals(attrib.Value))
					{
						remove = true;
						break;
					}
				}

				if (remove)
				{
					mConfigSkeleton.SelectSingleNode ("configuration").RemoveChild (n);
				}
			}
		}

				
		public void RemoveKeyValueSettingFromDictionary (string sectionName, string keyName)
		{
			XmlNodeList foundTags = mConfigSkeleton.SelectNodes("configuration/"+sectionName+"/add");
			
			foreach (XmlNode n in foundTags)
			{
				bool remove = false;
				XmlAttributeCollection attribs = n.Attributes;
				foreach (XmlAttribute attrib in attribs)
				{
					if (attrib.Name == "key" && keyName.Equals(attrib.Value))
					{
						remove = true;
						break;
					}
				}

				if (remove)
				{
					XmlNode parent = n.ParentNode;
					parent.RemoveChild (n);
					//if parent empty remove!			
					if (!parent.HasChildNodes)
						mConfigSkeleton.SelectSingleNode ("configuration").RemoveChild (parent);
				}
			}
		}
		

		public void RemoveSingleTagSetting (string tagName)
		{
			RemoveObjectFromRoot( tagName );
		}


		public void RemoveConfigObject (Type objType)
		{
			// Uses the type's simple Name, the same element name that AddConfigObject writes, so
			// the namespace plays no part in the match.
			RemoveObjectFromRoot( objType.Name );
		}

		public void RemoveDictionary (string dictionaryName)
		{
			RemoveObjectFromRoot( dictionaryName );
		}

		/// <summary>
		/// Removes a section declaration from the configuration
		/// </summary>
		/// <param name="sectionName"></param>
		public void RemoveConfigSection (string sectionName)
		{
			XmlNodeList foundTags = mConfigSkeleton.SelectNodes("configuration/configSections/section");

			foreach (XmlNode n in foundTags)
			{
				bool remove = false;
				XmlAttributeCollection attribs = n.Attributes;
				foreach (XmlAttribute attrib in attribs)
				{
					if (attrib.Name == "name" && sectionName.Equals(attrib.Value))
					{
						remove = true;
						break;
					}
				}

				if (remove)
				{
					XmlNode parent = n.ParentNode;
					parent.RemoveChild (n);
				}
			}
		}

		public void Save()
		{
			mConfigSkeleton.Save(mConfigFile);
		}

		//private members


		private XmlElement CreateXmlElement (string elemName, string[] argNames, string[] argVals)
		{
			// Names and values are paired by index. A length mismatch throws before any element is
			// created.
			if (argNames.Length != argVals.Length)
				throw new ApplicationException("argNames must be same length as argVals!");

			XmlElement retElement = mConfigSkeleton.CreateElement (elemName);

			for (int i=0; i<argNames.Length; i++)
			{
				retElement.SetAttribute (argNames[i], argVals[i]);
			}

			return retElement;
		}
		
		
		private void RemoveObjectFromRoot (string objName)
		{
			// objName is inserted into the XPath expression, so it must be a valid path step.
			// Every direct child of the root with that name is removed.
			XmlNodeList foundTags = mConfigSkeleton.SelectNodes("configuration/"+objName);
			XmlNode configurationNode = mConfigSkeleton.SelectSingleNode("configuration");
			
			foreach (XmlNode node in foundTags)
			{
				configurationNode.RemoveChild(node);
			}
		
		}

		private string SerializeObject(object obj, Type objType)
		{
			StringBuilder xml = new StringBuilder();

			XmlSerializer xSeri = new XmlSerializer(objType);
			StringWriter sWriter = new StringWriter(xml);

			// The XmlSerializer output for the given type is collected in the StringBuilder.
			// AddConfigObject parses this output with LoadXml.
			xSeri.Serialize (sWriter,obj);
		
			return xml.ToString();
		}
	}
}
