/*
 * Wraps the address-book models from the generated REST client in serializable data-contract
 * classes for tags, attribute blocks, full entries and entry summaries. Many properties read
 * through to the wrapped model and return an empty string or a new empty collection when the model
 * or value is null, and their setters create the model on first write. Copy constructors make deep
 * copies, which Clone uses. The summary works out a primary phone number and a count of configured
 * numbers once, at construction.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IO.Swagger.Model;
using IO.Swagger.Client;
using NLog;
using Attribute = IO.Swagger.Model.Attribute;

namespace UccAPI
{
	/// <summary>
	/// Getters turn a missing model or field into an empty string, and setters create an empty Tag
	/// on first write.
	/// </summary>
	[DataContract(Name = "UccAddressbookTag")]
	public class UccAddressbookTag
	{
		Tag m_tag;

		internal UccAddressbookTag(Tag tag)
		{
			m_tag = tag;
		}

		/// <summary>
		/// Copies through the source's getters, so null fields in the source become empty strings
		/// in the copy.
		/// </summary>
		internal UccAddressbookTag(UccAddressbookTag tag)
		{
			m_tag = new Tag();
			m_tag.Id = tag.ID;
			m_tag.Name = tag.Name;
			m_tag.Owner = tag.Owner;
			m_tag.Alias = tag.Alias;
		}

		[DataMember]
		public string ID
		{
			get
			{
				if (m_tag != null)
					return m_tag.Id ?? string.Empty;
				return string.Empty;
			}
			set
			{
				if (m_tag == null)
					m_tag = new Tag();
				m_tag.Id = value;
			}
		}

		[DataMember]
		public string Name
		{
			get
			{
				if (m_tag != null)
					return m_tag.Name ?? string.Empty;
				return string.Empty;
			}
			set
			{
				if (m_tag == null)
					m_tag = new Tag();
				m_tag.Name = value;
			}
		}

		[DataMember]
		public string Owner
		{
			get
			{
				if (m_tag != null)
					return m_tag.Owner ?? string.Empty;
				return string.Empty;
			}
			set
			{
				if (m_tag == null)
					m_tag = new Tag();
				m_tag.Owner = value;
			}
		}

		[DataMember]
		public string Alias
		{
			get
			{
				if (m_tag != null)
					return m_tag.Alias ?? string.Empty;
				return string.Empty;
			}
			set
			{
				if (m_tag == null)
					m_tag = new Tag();
				m_tag.Alias = value;
			}
		}

		/// <summary>
		/// Shows the alias, or an empty string if none is set.
		/// </summary>
		public override string ToString()
		{
			return Alias;
		}
	}

	[DataContract(Name = "UccAddressbookEntryBlock")]
	public class UccAddressbookEntryBlock
	{
		List<UccAddressbookAttribute> m_blockAttributes;

		/// <summary>
		/// A new list is created here and then filled from the block by
		/// UccRestApiWrapper.GetBlockAttributes.
		/// </summary>
		internal UccAddressbookEntryBlock(Block block)
		{
			BlockName = block.Name;

			m_blockAttributes = new List<UccAddressbookAttribute>();
			UccRestApiWrapper.GetBlockAttributes(block, ref m_blockAttributes);
		}

		/// <summary>
		/// Deep copy: each attribute is rebuilt by the attribute copy constructor, so edits to the
		/// copy do not reach the source.
		/// </summary>
		internal UccAddressbookEntryBlock(UccAddressbookEntryBlock block)
		{
			BlockName = block.BlockName;

			m_blockAttributes = new List<UccAddressbookAttribute>();
			if (block.BlockAttributes != null)
			{
				foreach (var blockAttribute in block.BlockAttributes)
				{
					m_blockAttributes.Add(new UccAddressbookAttribute(blockAttribute));
				}
			}
		}

		[DataMember]
		public string BlockName { get; set; }

		/// <summary>
		/// The server names a block by its resource key (e.g. "de.fensavex.cyteren.addressbook.block.phone"),
		/// so the name is the key the client looks the translated name up with.
		/// </summary>
		[IgnoreDataMember]
		public string BlockResourceKey => BlockName;

		[DataMember]
		public List<UccAddressbookAttribute> BlockAttributes
		{
			// When the list is null, a new empty list is returned but not stored, so items added
			// to it are lost.
			get
			{
				if (m_blockAttributes != null)
					return m_blockAttributes;
				return new List<UccAddressbookAttribute>();
			}
			set
			{
				m_blockAttributes = value;
			}
		}
	}

	[DataContract(Name = "UccAddressbookEntry")]
	public class UccAddressbookEntry
	{
		List<UccAddressbookEntryBlock> m_blocks;
		List<UccAddressbookTag> m_tags;

		/// <summary>
		/// Defaults to editable, and both constructors also set it explicitly.
		/// </summary>
		[DataMember]
		public bool Editable { get; set; } = true;

		internal UccAddressbookEntry(string contactId, string loginId)
		{
			ID = contactId;
			LoginId = loginId;
			Editable = true;

			m_blocks = new List<UccAddressbookEntryBlock>();
			m_tags = new List<UccAddressbookTag>();
		}

		/// <summary>
		/// Deep copy used by Clone: each block and tag is rebuilt by its own copy constructor.
		/// </summary>
		internal UccAddressbookEntry(UccAddressbookEntry entry)
		{
			ID = entry.ID;
			LoginId = entry.LoginId;
			Editable = entry.Editable;

			m_blocks = new List<UccAddressbookEntryBlock>();
			m_tags = new List<UccAddressbookTag>();

			if (entry.Blocks != null)
			{
				foreach (var block in entry.Blocks)
				{
					m_blocks.Add(new UccAddressbookEntryBlock(block));
				}
			}
			if (entry.Tags != null)
			{
				foreach (var tag in entry.Tags)
				{
					m_tags.Add(new UccAddressbookTag(tag));
				}
			}
		}

		internal void SetLoginId(string loginId)
		{
			this.LoginId = loginId;
		}

		public UccAddressbookEntry Clone()
		{
			return new UccAddressbookEntry(this);
		}

		[DataMember]
		public string ID { get; set; }

		[DataMember]
		public string LoginId { get; set; }

		/// <summary>
		/// Second name for LoginId: reading or writing either one uses the same value, and both are
		/// serialized.
		/// </summary>
		[DataMember]
		public string JabberId 
		{
			get { return LoginId; }
			set { LoginId = value; }
		}

		[DataMember]
		public List<UccAddressbookEntryBlock> Blocks
		{
			get
			{
				if (m_blocks != null)
					return m_blocks;
				return new List<UccAddressbookEntryBlock>();
			}
			set
			{
				m_blocks = value;
			}
		}

		[DataMember]
		public List<UccAddressbookTag> Tags
		{
			get
			{
				if (m_tags != null)
					return m_tags;
				return new List<UccAddressbookTag>();
			}
			set
			{
				m_tags = value;
			}
		}
	}

	/// <summary>
	/// Wraps a ContactSummary and adds values derived at construction: a count of configured
	/// numbers and the first non-empty number as the primary one.
	/// </summary>
	[DataContract(Name = "UccAddressbookEntrySummary")]
	public class UccAddressbookEntrySummary
	{
		ContactSummary m_contactSummary;
		int m_countConfiguredPhoneNumberValues = 0;
		string m_primaryPhoneNumber;
		string m_internalNumber = string.Empty;
		string m_externalNumber = string.Empty;

		/// <summary>
		/// Order decides the primary number: internal, then external, then each phone number in
		/// list order, taking the first non-empty one. An internal or external key counts even when
		/// its value is empty. Example: INTERNAL_NUMBER "" with PhoneNumberValues ["", "555"] gives
		/// count 2 and primary "555".
		/// </summary>
		internal UccAddressbookEntrySummary(ContactSummary contactSummary)
		{
			m_contactSummary = contactSummary;

			if (contactSummary.AdditionalValues != null)
			{
				// TryGetValue sets the field to null when the key is missing, so InternalNumber
				// (and ExternalNumber below) is then null; it stays empty only when
				// AdditionalValues itself is null.
				if (contactSummary.AdditionalValues.TryGetValue("INTERNAL_NUMBER", out m_internalNumber))
				{
					m_countConfiguredPhoneNumberValues++;

					if (string.IsNullOrEmpty(m_primaryPhoneNumber))
						m_primaryPhoneNumber = m_internalNumber;
				}

				if (contactSummary.AdditionalValues.TryGetValue("EXTERNAL_NUMBER", out m_externalNumber))
				{
					m_countConfiguredPhoneNumberValues++;

					if (string.IsNullOrEmpty(m_primaryPhoneNumber))
						m_primaryPhoneNumber = m_externalNumber;
				}
			}

			// Like the property getters, this loop treats a null PhoneNumberValues as empty.
			foreach (var number in m_contactSummary.PhoneNumberValues ?? new List<string>())
			{
				if (!string.IsNullOrEmpty(number))
				{
					m_countConfiguredPhoneNumberValues++;

					if (string.IsNullOrEmpty(m_primaryPhoneNumber))
						m_primaryPhoneNumber = number;
				}
			}
		}

		[DataMember]
		public string ID
		{
			get
			{
				if (m_contactSummary != null)
					return m_contactSummary.Id ?? string.Empty;
				return string.Empty;
			}
			set
			{
				if (m_contactSummary == null)
					m_contactSummary = new ContactSummary();
				m_contactSummary.Id = value;
			}
		}

		[DataMember]
		public List<string> SummaryValues
		{
			get
			{
				if (m_contactSummary != null)
					return m_contactSummary.SummaryValues ?? new List<string>();
				return new List<string>();
			}
			set
			{
				if (m_contactSummary == null)
					m_contactSummary = new ContactSummary();
				m_contactSummary.SummaryValues = value;
			}
		}

		[DataMember]
		public List<string> PhoneNumbers
		{
			get
			{
				if (m_contactSummary != null)
					return m_contactSummary.PhoneNumberValues ?? new List<string>();
				return new List<string>();
			}
			set
			{
				if (m_contactSummary == null)
					m_contactSummary = new ContactSummary();
				m_contactSummary.PhoneNumberValues = value;
			}
		}

		/// <summary>
		/// Computed once by the constructor; later changes to PhoneNumbers or AdditionalValues
		/// update neither it nor the count.
		/// </summary>
		[DataMember]
		public string PrimaryPhoneNumber
		{
			get
			{
				return m_primaryPhoneNumber;
			}
			set
			{
				m_primaryPhoneNumber = value;
			}
		}

		[DataMember]
		public int CountConfiguredPhoneNumbers
		{
			get
			{
				return m_countConfiguredPhoneNumberValues;
			}
			set
			{
				m_countConfiguredPhoneNumberValues = value;
			}
		}

		[DataMember]
		public Dictionary<string, string> AdditionalValues
		{
			get
			{
				if (m_contactSummary != null)
					return m_contactSummary.AdditionalValues ?? new Dictionary<string, string>();
				return new Dictionary<string, string>();
			}
			set
			{
				if (m_contactSummary == null)
					m_contactSummary = new ContactSummary();
				m_contactSummary.AdditionalValues = value;
			}
		}

		[DataMember]
		public string InternalNumber
		{
			get
			{
				return m_internalNumber;
			}
			set
			{
				m_internalNumber = value;
			}
		}

		[DataMember]
		public string ExternalNumber
		{
			get
			{
				return m_externalNumber;
			}
			set
			{
				m_externalNumber = value;
			}
		}

		/// <summary>
		/// Returns the wrapped model object itself and is left out of serialization.
		/// </summary>
		[IgnoreDataMember]
		public ContactSummary Model
		{
			get
			{
				return m_contactSummary;
			}
		}
	}
}
