using System;

namespace AldeVex.Configuration
{
	/// <summary>
	/// Marks a Config member with the value it takes when no configuration supplies one.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ConfigurationValueAttribute : Attribute
	{
		public string Default;
	}
}
