/*
 * Renders an object as text by serializing it to XML and running it through an XSLT template
 * chosen by the object's runtime type name and a target name. The type-to-target-to-resource table
 * is parsed from the "TemplateMappings" text resource in the constructor and on
 * RefreshTransformMappings. Each template is reloaded and compiled on every call. When fixFileURIs
 * is on, file URIs in the XML are cut to bare filenames before the transform, and afterwards those
 * names are swapped in the output for short "folder\name" paths. Setting DebugXMLOutputDir dumps
 * the XML before and after that step.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace AldeVex.Util
{
	public class TemplateTranslator
	{
		#region Properties
		/// <summary>
		/// Null turns the debug dumps off. Otherwise each dump goes to a new file named from the
		/// object's type name, a fresh GUID and a "-PreURIRemoval.xml" or "-PostURIRemoval.xml"
		/// suffix.
		/// </summary>
		public string DebugXMLOutputDir
		{
			get { return this.mDebugXMLOutputDir; }
			set { this.mDebugXMLOutputDir = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Throws on the first character above 127; an empty name passes.
		/// </summary>
		private static void ValidateASCII(string value)
		{
			foreach (char c in value)
			{
				if (c > 127)
				{
					throw new ApplicationException("TemplateTranslator.ValidateASCII(): Non-ASCII character detected in string \"" + value + "\" - the XSL engine will not properly handle an image filename containing non-ASCII characters");
				}
			}
		}

		private void RemovePaths(XmlNode node, Hashtable paths)
		{
			string innerXml = node.InnerXml;

			if (innerXml == null)
			{
				return;
			}

			if (innerXml.ToUpper().StartsWith("FILE://"))
			{
				string filename = IO.TemporaryFileManager.ExtractFilenameFromURI(innerXml);
				string name = Path.GetFileName(filename);

				ValidateASCII(name);

				innerXml = Path.GetDirectoryName(filename);
				// LastIndexOf returns -1 when the directory has no separator, and -1 + 1 keeps the
				// whole string.
				innerXml = innerXml.Substring(innerXml.LastIndexOf(Path.DirectorySeparatorChar) + 1);
				innerXml = innerXml + "\\" + name;

				// Two URIs with the same filename share one key, so the later one's folder wins.
				paths[name] = innerXml;
				node.InnerText = name;
			}
			
			foreach (XmlNode child in node.ChildNodes)
			{
				RemovePaths(child, paths);
			}
		}

		/// <summary>
		/// Replaces every occurrence of each recorded filename anywhere in the output, including
		/// inside other text, in the Hashtable's key order.
		/// </summary>
		private string ReplacePaths(string output, Hashtable paths)
		{
			string rtnStr = output;

			foreach (string name in paths.Keys)
			{
				string path = (string) paths[name];
				rtnStr = rtnStr.Replace(name, path);
			}

			return rtnStr;
		}

		/// <summary>
		/// Builds the table on first use under the same lock as RefreshTransformMappings. A refresh
		/// assigns a new Hashtable rather than clearing the old one, so a table already returned
		/// here is left as it was.
		/// </summary>
		private Hashtable TransformMappings
		{
			get
			{
				Hashtable rtnHashtable;
				
				lock(this)
				{
					if (this.mTransformMappings == null)
					{
						RefreshTransformMappings();
					}

					rtnHashtable = this.mTransformMappings;
				}

				return rtnHashtable;
			}
		}

		/// <summary>
		/// Looks up by objType.ToString(), the full type name, then by target. Throws
		/// ApplicationException when target is null or either level is missing.
		/// </summary>
		private string GetTemplateFilenameResourceName(Type objType, string target)
		{
			if (target == null)
			{
				throw new ApplicationException("TemplateTranslator.GetTemplateFilenameResourceName(): null target supplied");
			}

			IDictionary targetMappings = (IDictionary) this.TransformMappings[objType.ToString()];

			if (targetMappings == null)
			{
				throw new ApplicationException("TemplateTranslator.GetTemplateFilenameResourceName(): could not find any mappings for object type \"" + objType.ToString() + "\"");
			}

			string templateFilenameResourceName = (string) targetMappings[target];           

			if (templateFilenameResourceName == null)
			{
				throw new ApplicationException("TemplateTranslator.GetTemplateFilenameResourceName(): could not find mapping for target \"" + target + "\" for object type \"" + objType.ToString() + "\"");
			}

			return templateFilenameResourceName;
		}

		private string GetTemplateFileText(string filenameResourceName)
		{
			if (filenameResourceName == null)
			{
				throw new ApplicationException("TemplateTranslator.GetTemplateFileText(): null resource name supplied");
			}

			string templateFileText = mResourceLoader.GetTextFile(filenameResourceName);

			if (templateFileText == null)
			{
				throw new ApplicationException("Could not retrieve text from file based on resource name \"" + filenameResourceName + "\"");
			}

			return templateFileText;
		}

		/// <summary>
		/// o must be non-null. The serializer is built for its runtime type, which is also the type
		/// later used to pick the template.
		/// </summary>
		private string SerializeObject(Object o)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(o.GetType());
			string xmlDoc = null;

			using(StringWriter swData = new StringWriter())
			{
				xmlSerializer.Serialize(swData, o);
				xmlDoc = swData.ToString();
			}

			if (mDebugXMLOutputDir != null)
			{
				string filename = o.GetType().ToString() + System.Guid.NewGuid().ToString() + "-PreURIRemoval.xml";
				string path = Path.Combine(mDebugXMLOutputDir, filename);

				StreamWriter sw = null;
				try
				{
					sw = new StreamWriter(path, false, global::Util.EncodingUtility.PreferredTemplateEncoding);
					sw.Write(xmlDoc);
				}
				finally
				{
					if (sw != null)
					{
						sw.Close();
					}
				}
			}

			return xmlDoc;
		}
		#endregion

		#region Transformation methods
		/// <summary>
		/// Reads every "Mapping" element anywhere in the resource and keeps those having
		/// ObjectType, Target and TemplateFilenameResourceName children; a repeated type and target
		/// pair keeps the last resource name. The field is replaced with an empty table before the
		/// resource is loaded, so if loading or parsing throws, lookups then find no mappings.
		/// </summary>
		public void RefreshTransformMappings()
		{
			lock(this)
			{
				this.mTransformMappings = new Hashtable();
				
				string templateText = null;
				XmlDocument templateDoc = new XmlDocument();
				templateText = this.GetTemplateFileText(MappingFilenameResourceName);
				templateDoc.LoadXml(templateText);

				XmlNodeList nodeList = templateDoc.GetElementsByTagName("Mapping");

				foreach (XmlNode node in nodeList)
				{
					XmlNode objTypeNode = node.SelectSingleNode("ObjectType");
					XmlNode targetNode = node.SelectSingleNode("Target");
					XmlNode templateFilenameResourceNameNode = node.SelectSingleNode("TemplateFilenameResourceName");

					if ((objTypeNode != null) && (targetNode != null) && (templateFilenameResourceNameNode != null))
					{
						string objTypeName = objTypeNode.InnerText;
						string targetName = targetNode.InnerText;
						string templateName = templateFilenameResourceNameNode.InnerText;

						if ((objTypeName != null) && (targetName != null) && (templateName != null))
						{
							IDictionary objTypeHashtable = (IDictionary) this.mTransformMappings[objTypeName];

							if (objTypeHashtable == null)
							{
								objTypeHashtable = new Hashtable();
								this.mTransformMappings[objTypeName] = objTypeHashtable;
							}

							objTypeHashtable[targetName] = templateName;
						}
					}
				}                          
			}
		}

		/// <summary>
		/// Compiles a new XslTransform from the resource text on each call and passes no resolver.
		/// </summary>
		public XslTransform GetTemplate(Type objType, string target)
		{
			string templateFilenameResourceName = null;
			templateFilenameResourceName = this.GetTemplateFilenameResourceName(objType, target);

			string templateText = null;
			XslTransform template = new XslTransform();
			templateText = this.GetTemplateFileText(templateFilenameResourceName);

			StringReader templateReader = new StringReader(templateText);
			XmlTextReader templateTextReader = new XmlTextReader(templateReader);
			template.Load(templateTextReader, null, null);

			return template;
		}

		public XslTransform GetEmailHtmlTemplate(Type objType)
		{
			return this.GetTemplate(objType, TemplateTranslator.EmailHtmlTarget);
		}

		public XslTransform GetEmailTextTemplate(Type objType)
		{
			return this.GetTemplate(objType, TemplateTranslator.EmailTextTarget);
		}

		public XslTransform GetPrintTemplate(Type objType)
		{
			return this.GetTemplate(objType, TemplateTranslator.PrintTarget);
		}

		public XslTransform GetHtmlExportTemplate(Type objType)
		{
			return this.GetTemplate(objType, TemplateTranslator.HtmlExportTarget);
		}

		public string Transform(Object o, string target)
		{
			return this.Transform(o, target, false);
		}

		/// <summary>
		/// RemovePaths fills paths before the transform and ReplacePaths reads it afterwards. With
		/// fixFileURIs false, paths stays empty and the template output is returned as produced.
		/// </summary>
		public string Transform(Object o, string target, bool fixFileURIs)
		{
			string xmlDoc = this.SerializeObject(o);
			Hashtable paths = new Hashtable();

			if (fixFileURIs)
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xmlDoc);

				// The XmlDocument itself is passed as the root, so the walk starts above the
				// document element.
				this.RemovePaths(doc, paths);
				xmlDoc = doc.OuterXml;
			}

			// Written whether or not URIs were removed; without removal it matches the earlier
			// dump.
			if (mDebugXMLOutputDir != null)
			{
				string filename = o.GetType().ToString() + System.Guid.NewGuid().ToString() + "-PostURIRemoval.xml";
				string path = Path.Combine(mDebugXMLOutputDir, filename);

				StreamWriter sw = null;
				try
				{
					sw = new StreamWriter(path, false, global::Util.EncodingUtility.PreferredTemplateEncoding);
					sw.Write(xmlDoc);
				}
				finally
				{
					if (sw != null)
					{
						sw.Close();
					}
				}
			}

			StringReader sr = new StringReader(xmlDoc);
			XPathDocument document = new XPathDocument(sr);
			XPathNavigator navigator = document.CreateNavigator();
			XslTransform template = this.GetTemplate(o.GetType(), target);
			
			string result = null;
			// Do not use the Resolver to avoid potential Security Exceptions
			// Arguments verified to be valid XML data that does not resolve to external data
			using (StringWriter sw = new StringWriter())
			{
				template.Transform(navigator, null, sw, null);
				result = sw.ToString();
			}

			if (fixFileURIs)
			{
				result = this.ReplacePaths(result, paths);
			}
		
			return result;
		}

		public string TransformForHTMLEmail(Object o)
		{
			return this.Transform(o, TemplateTranslator.EmailHtmlTarget);
		}

		public string TransformForTextEmail(Object o)
		{
			return this.Transform(o, TemplateTranslator.EmailTextTarget);
		}

		public string TransformForPrint(Object o)
		{
			return this.Transform(o, TemplateTranslator.PrintTarget);
		}

		/// <summary>
		/// The only target here that turns on file URI handling.
		/// </summary>
		public string TransformForHtmlExport(Object o)
		{
			return this.Transform(o, TemplateTranslator.HtmlExportTarget, true);
		}
		#endregion

		/// <summary>
		/// Mappings load eagerly, so a missing or malformed "TemplateMappings" resource makes
		/// construction throw.
		/// </summary>
		public TemplateTranslator()
		{
			this.mResourceLoader = new global::Util.ResourceLoader(typeof(TemplateTranslator).FullName, typeof(TemplateTranslator));
			this.RefreshTransformMappings();
		}

		#region Variables
		/// <summary>
		/// These values must equal the Target text in the mapping resource.
		/// </summary>
		public static string EmailHtmlTarget = "EmailHTML";
		public static string EmailTextTarget = "EmailText";
		public static string PrintTarget = "Print";
		public static string HtmlExportTarget = "HtmlExport";

		private static string MappingFilenameResourceName = "TemplateMappings";

		private Hashtable mTransformMappings = null;
		private string mDebugXMLOutputDir = null;
		private global::Util.ResourceLoader mResourceLoader = null;
		#endregion
	}
}
