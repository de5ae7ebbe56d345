/*
 * Wraps a REST-client Attribute for data-contract serialization, exposing its name, display key,
 * localized display name, value and extra values. Reads fall back to empty values only when the
 * wrapped model is missing. The copy constructor duplicates the extra-values dictionary so the
 * copy owns its own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IO.Swagger.Model;

namespace UccAPI
{
	[DataContract(Name = "UccAddressbookAttribute")]
	public class UccAddressbookAttribute
	{
		Attribute m_attr;

		internal UccAddressbookAttribute(Attribute attr)
		{
			m_attr = attr;
		}

		/// <summary>
		/// Builds a new model from the source's getters, and copies the extra values into a new
		/// dictionary, or creates an empty one when the source has none.
		/// </summary>
		internal UccAddressbookAttribute(UccAddressbookAttribute attr)
		{
			m_attr = new Attribute();
			m_attr.Name = attr.Name;
			m_attr.DisplayKey = attr.DisplayKey;
			m_attr.I18nDisplayName = attr.I18nDisplayName;
			m_attr.Value = attr.Value;

			if (attr.AdditionalValues == null)
				m_attr.AdditionalValues = new Dictionary<string, string>();
			else
				m_attr.AdditionalValues = new Dictionary<string, string>(attr.AdditionalValues);
		}

		[DataMember]
		public string Name
		{
			get
			{
				if (m_attr != null)
					return m_attr.Name;
				return string.Empty;
			}
			set
			{
				if (m_attr == null)
					m_attr = new Attribute();
				m_attr.Name = value;
			}
		}

		/// <summary>
		/// Serialized as the EnumMember text of DisplayKey rather than the enum name. The setter
		/// discards its input, so deserializing leaves DisplayKey unchanged.
		/// </summary>
		[DataMember]
		public string DisplayKeyValue
		{
			get
			{
				if (m_attr != null)
					return GetEnumMemberAttrValue(m_attr.DisplayKey);
				return string.Empty;
			}
			set { }
		}

		[IgnoreDataMember]
		public Attribute.DisplayKeyEnum DisplayKey
		{
			get
			{
				return m_attr.DisplayKey;
			}
			set
			{
				m_attr.DisplayKey = value;
			}
		}

		[DataMember]
		public string I18nDisplayName
		{
			get
			{
				if (m_attr != null)
					return m_attr.I18nDisplayName;
				return string.Empty;
			}
			set
			{
				m_attr.I18nDisplayName = value;
			}
		}

		[DataMember]
		public string Value
		{
			get
			{
				if (m_attr != null)
					return m_attr.Value;
				return string.Empty;
			}
			set
			{
				if (m_attr == null)
					m_attr = new Attribute();
				m_attr.Value = value;
			}
		}

		[DataMember]
		public Dictionary<string, string> AdditionalValues
		{
			get
			{
				if (m_attr != null)
					return m_attr.AdditionalValues;
				return new Dictionary<string, string>();
			}
			set
			{
				if (m_attr == null)
					m_attr = new Attribute();
				m_attr.AdditionalValues = value;
			}
		}

		/// <summary>
		/// Finds the DisplayKeyEnum member whose name matches enumVal's text and returns its
		/// EnumMember Value, or null when that member has no such attribute.
		/// </summary>
		public string GetEnumMemberAttrValue(object enumVal)
		{
			var enumType = typeof(Attribute.DisplayKeyEnum);
			return enumType.GetMember(enumVal.ToString())[0].GetCustomAttributes(false).OfType<EnumMemberAttribute>().FirstOrDefault()?.Value;
		}
	}
}
