using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;

using AldeVex.Tools;

namespace AldeVex.Util
{
	/// <summary>
	/// Reads and writes the public fields and properties of an object as name=value strings.
	/// </summary>
	public class PropertyStringReflector
	{
		/// <summary>
		/// Lists "Name=Value" for each public field and readable property, joined by the separator.
		/// </summary>
		public static string PropertiesToStrings(object o, string prefix, string separator)
		{
			ArrayList parts = new ArrayList();
			foreach (MemberInfo mi in Members(o.GetType()))
			{
				PropertyInfo pi = mi as PropertyInfo;
				if (pi != null && !pi.CanRead)
					continue;
				object value = pi != null ? pi.GetValue(o, null) : ((FieldInfo)mi).GetValue(o);
				parts.Add(prefix + mi.Name + "=" + value);
			}
			return string.Join(separator, (string[])parts.ToArray(typeof(string)));
		}

		/// <summary>
		/// Applies name=value arguments to the public fields and writable properties of the same
		/// name (any case), converting each value to the member's type.
		/// </summary>
		public static void ReflectNameValueCollection(object o, string[] args)
		{
			if (args == null)
				return;
			foreach (string arg in args)
			{
				int split = arg.IndexOf('=');
				if (split <= 0)
					continue;
				string name = arg.Substring(0, split).Trim();
				string text = arg.Substring(split + 1);
				foreach (MemberInfo mi in Members(o.GetType()))
				{
					if (string.Compare(mi.Name, name, true, CultureInfo.InvariantCulture) != 0)
						continue;
					PropertyInfo pi = mi as PropertyInfo;
					if (pi == null)
						((FieldInfo)mi).SetValue(o, Convert(text, ((FieldInfo)mi).FieldType));
					else if (pi.CanWrite)
						pi.SetValue(o, Convert(text, pi.PropertyType), null);
				}
			}
		}

		/// <summary>
		/// Option name to help text for each public field and property that carries a Usage
		/// attribute, listed in ScanOrder, with its default value; the notes follow.
		/// </summary>
		public static IDictionary Usage(Type type, DictionaryEntry[] notes)
		{
			SortedList ordered = new SortedList();
			int position = 0;
			foreach (MemberInfo mi in Members(type))
			{
				UsageAttribute usage = (UsageAttribute)Attribute.GetCustomAttribute(mi, typeof(UsageAttribute));
				if (usage == null)
					continue;
				string text = usage.Message;
				DefaultValueAttribute def = (DefaultValueAttribute)Attribute.GetCustomAttribute(mi, typeof(DefaultValueAttribute));
				if (def != null)
					text += " (default: " + def.DefaultValue + ")";
				ScanOrderAttribute order = (ScanOrderAttribute)Attribute.GetCustomAttribute(mi, typeof(ScanOrderAttribute));
				long key = ((long)(order != null ? order.ScanOrder : int.MaxValue) << 32) + position++;
				ordered.Add(key, new DictionaryEntry(mi.Name, text));
			}
			IDictionary dict = new ListDictionary();
			foreach (DictionaryEntry entry in ordered.Values)
				dict[entry.Key] = entry.Value;
			if (notes != null)
				foreach (DictionaryEntry note in notes)
					dict[note.Key] = note.Value;
			return dict;
		}

		private static ArrayList Members(Type type)
		{
			ArrayList members = new ArrayList(type.GetFields(BindingFlags.Public | BindingFlags.Instance));
			foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
				if (pi.GetIndexParameters().Length == 0)
					members.Add(pi);
			return members;
		}

		private static object Convert(string text, Type type)
		{
			if (type == typeof(string))
				return text;
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			return System.ComponentModel.TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
		}
	}
}
