/*
 * Maps application names to type names and creates instances by reflection. AppsFactory is a
 * Config that holds a list of AppFactory entries. Factory(name) returns a new instance from the
 * first entry with that name, or null if none matches. Usage lists each name with its description
 * for the command-line help, and WriteXml saves the list as XML named after the class.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using AldeVex.Configuration;
using AldeVex.Util;

namespace AldeVex.Tools {
  public class AppFactory {
    public string AppName;
    public string Description;
    public string TypeString;
    public AppFactory() {
    }
    public AppFactory(string name, string typeString, string description) {
      AppName = name;
      TypeString = typeString;
      Description = description;
    }
    public object Factory() {
      // With throwOnError true, a name that cannot be resolved throws instead of returning null;
      // the type needs a public parameterless constructor.
      return Activator.CreateInstance(System.Type.GetType(TypeString, true));
    }
  }

  public class AppsFactory : Config, IUsageProvider {
    public AppFactory[] Apps;

    public object Factory(string name) {
      // Names are compared exactly and case-sensitively, and a null name matches only an entry
      // whose AppName is null.
      foreach (AppFactory af in Apps)
        if (af.AppName == name)
          return af.Factory();
      return null;
    }

    public AppsFactory(bool load) : base(load) {
    }

    public AppsFactory() : base(false) {
    }

    public void WriteXml(string path) {
      // The file is named after the runtime class, for example AppsFactory.xml, and File.Create
      // overwrites any existing file.
      using (FileStream fs = File.Create(Path.Combine(path, this.GetType().Name + ".xml"))) {
        XmlSerializer xs = new XmlSerializer(this.GetType());
        xs.Serialize(fs, this);
      }
    }

    [XmlIgnore]
    public string DisplayName {
      get {
        return string.Empty;
      }
    }

    [XmlIgnore]
    public System.Collections.IDictionary Usage {
      get {
        // SortedList keeps the help sorted by app name; a repeated name keeps the last
        // description.
        IDictionary dict = new SortedList();
        foreach (AppFactory af in Apps)
          dict[af.AppName] = af.Description;
        return dict;
      }
    }
  }
}
