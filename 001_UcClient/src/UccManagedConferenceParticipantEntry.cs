/*
 * Holds one conference participant's display name, phone numbers, e-mail, ids and moderator and
 * call-out flags. Five internal constructors fill it from different sources: nothing, plain
 * strings, an addressbook user, a managed conference participant, or an addressbook entry merged
 * with a contact summary. Constructors that gather a number list use its first element as the
 * current PhoneNumber. IsEmpty lets callers tell whether an entry has anything a person could be
 * reached by.
 */
using IO.Swagger.Model;

using System;
using System.Collections.Generic;

using UccAPI;

using Attribute = IO.Swagger.Model.Attribute;

namespace UcClient {
    /// <summary>
    /// Single participant entry for a managed conference.
    /// </summary>
    public class UccManagedConferenceParticipantEntry {
        /// <summary>
        /// Addressbook UserId for the conference participant.
        /// </summary>
        public int? UserId;
        /// <summary>
        /// Cyteren id for the participant.
        /// </summary>
        public int? ParticipantId;

        /// <summary>
        /// Name, PhoneNumber and EMailAddress stay null; both ids start at 0 rather than null.
        /// </summary>
        internal UccManagedConferenceParticipantEntry() {
            PhoneNumbers = new List<string>();
            UserId = 0;
            ParticipantId = 0;
            IsModerator = false;
            CallOnStart = false;
        }

        internal UccManagedConferenceParticipantEntry(string name, string phoneNumber, string eMail) {
            Name = name;
            PhoneNumber = phoneNumber;
            EMailAddress = eMail;
            PhoneNumbers = new List<string>();
            UserId = 0;
            ParticipantId = 0;
            IsModerator = false;
            CallOnStart = false;
        }

        /// <summary>
        /// The name is always built as "FamilyName, FirstName", so FamilyName "Doe" and FirstName
        /// "Jane" give "Doe, Jane", and the comma stays even when a part is empty. A user without
        /// an Id gets UserId 0.
        /// </summary>
        internal UccManagedConferenceParticipantEntry(User user, List<string> phoneNumbers) {
            IsModerator = false;
            CallOnStart = false;
            this.Name = user.FamilyName + ", " + user.FirstName;
            this.EMailAddress = user.Email;
            this.UserId = user.Id.GetValueOrDefault();
            this.ParticipantId = 0;
            // The caller's list is stored by reference, so later changes to that list show up in
            // PhoneNumbers.
            this.PhoneNumbers = phoneNumbers;
            // With a null or empty list, PhoneNumber stays null.
            if (PhoneNumbers == null) return;
            if (PhoneNumbers?.Count == 0) return;
            PhoneNumber = PhoneNumbers[0];
        }

        /// <summary>
        /// Unlike the other constructors, UserId and ParticipantId are copied as nullable values
        /// and can stay null. PhoneNumbers starts empty and does not hold PhoneNumber. Missing
        /// moderator and call-on-start flags become false.
        /// </summary>
        internal UccManagedConferenceParticipantEntry(IO.Swagger.Model.ManagedConferenceParticipant participant) {
            Name = participant.DisplayName;
            EMailAddress = participant.EMailAddress;
            UserId = participant.UserId;
            ParticipantId = participant.ParticipantId;
            PhoneNumber = participant.PhoneNumber;
            PhoneNumbers = new List<string>();
            IsModerator = participant.IsModerator.GetValueOrDefault(false);
            CallOnStart = participant.CallOnStart.GetValueOrDefault(false);
        }
        internal UccManagedConferenceParticipantEntry(UccAPI.UccAddressbookEntry addressbookEntry, ContactSummary contactSummary) {
            string name = string.Empty;
            string firstName = string.Empty;
            string lastName = string.Empty;
            string company = string.Empty;
            string email = string.Empty;
            List<string> numbers = new List<string>();

            string internalNumber = string.Empty;
            string externalNumber = string.Empty;
            string userAccountId = string.Empty;

            int userId = 0;

            // Contact summary numbers come first, internal before external, so they take
            // precedence for PhoneNumber. A missing key leaves its out value null, which the
            // IsNullOrEmpty checks skip. A USER_ACCOUNT_ID that does not parse leaves userId at 0.
            if (contactSummary != null) {
                contactSummary.AdditionalValues.TryGetValue("INTERNAL_NUMBER", out internalNumber);
                if (!string.IsNullOrEmpty(internalNumber)) numbers.Add(internalNumber);
                contactSummary.AdditionalValues.TryGetValue("EXTERNAL_NUMBER", out externalNumber);
                if (!string.IsNullOrEmpty(externalNumber)) numbers.Add(externalNumber);
                contactSummary.AdditionalValues.TryGetValue("USER_ACCOUNT_ID", out userAccountId);
                if (!string.IsNullOrEmpty(userAccountId)) int.TryParse(userAccountId, out userId);
            }

            // Later blocks overwrite the first name, last name and company read from earlier
            // blocks.
            foreach (UccAddressbookEntryBlock block in addressbookEntry.Blocks) {
                // An exception while reading a block drops the rest of that block's attributes but
                // keeps values already read.
                try {
                    foreach (UccAddressbookAttribute attr in block.BlockAttributes) {
                        switch (attr.DisplayKey) {
                            case Attribute.DisplayKeyEnum.FIRSTNAME:
                                firstName = attr.Value;
                                break;
                            case Attribute.DisplayKeyEnum.LASTNAME:
                                lastName = attr.Value;
                                break;
                            case Attribute.DisplayKeyEnum.BUSINESSEMAIL:
                                // Only the first non-empty business e-mail across all blocks is
                                // kept.
                                if (!string.IsNullOrEmpty(email)) break;
                                email = attr.Value;
                                break;
                            case Attribute.DisplayKeyEnum.COMPANYNAME1:
                                company = attr.Value;
                                break;
                            case Attribute.DisplayKeyEnum.USERTYPEID:
                                break;
                            case Attribute.DisplayKeyEnum.COMMENT:
                                break;
                            // These four number kinds are appended in the order found, skipping
                            // empty values and values already in the list.
                            case Attribute.DisplayKeyEnum.BUSINESSNUMBER:
                            case Attribute.DisplayKeyEnum.HOMENUMBER:
                            case Attribute.DisplayKeyEnum.MOBILE:
                            case Attribute.DisplayKeyEnum.BUSINESSFAX:
                                if (!string.IsNullOrEmpty(attr.Value) && !numbers.Contains(attr.Value))
                                    numbers.Add(attr.Value);
                                break;
                            default:
                                break;
                        }
                    }
                } catch (Exception) { }
            }
            // Example: lastName "Doe", firstName "Jane" and company "Acme" give "Doe, Jane
            // (Acme)". With only a company, the name is "Acme".
            if (!string.IsNullOrEmpty(lastName) && !string.IsNullOrEmpty(firstName))
                name = lastName + ", " + firstName;
            else if (!string.IsNullOrEmpty(lastName))
                name = lastName;
            else if (!string.IsNullOrEmpty(firstName))
                name = firstName;

            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(company))
                name = name + " (" + company + ")";
            else if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(company))
                name = company;

            // With no name parts and no company, the e-mail becomes the name, which may itself be
            // empty.
            if (string.IsNullOrEmpty(name))
                name = email;
            this.Name = name;
            this.EMailAddress = email;
            this.UserId = userId;
            this.ParticipantId = 0;
            this.IsModerator = false;
            this.CallOnStart = false;
            // The numbers list is never null here, so only the empty case skips setting
            // PhoneNumber.
            this.PhoneNumbers = numbers;
            if (PhoneNumbers?.Count == 0) return;
            PhoneNumber = PhoneNumbers[0];
        }

        /// <summary>
        /// Participant has the display name
        /// </summary>
        public string Name {
            get;
            set;
        }

        /// <summary>
        /// The current phonenumber of the participant.
        /// </summary>
        public string PhoneNumber {
            // Constructors that collect several numbers set this to the first of PhoneNumbers. It
            // is not kept in sync when either property changes later.
            get; set;
        }

        /// <summary>
        /// All phonenumbers of the participant: Company, mobile, phone, etc.
        /// </summary>
        public List<string> PhoneNumbers {
            get; set;
        }

        /// <summary>
        /// E-Mail address of the participant.
        /// </summary>
        public string EMailAddress {
            get; set;
        }

        /// <summary>
        /// Participant has moderator status.
        /// </summary>
        public bool IsModerator {
            get; set;
        }

        /// <summary>
        /// Cyteren will call the participant instead the conference will wait for dial-in of the participant.
        /// </summary>
        public bool CallOnStart {
            get; set;
        }

        /// <summary>
        /// Returns true only when Name, PhoneNumber and EMailAddress are all null or empty. The
        /// ids, the PhoneNumbers list and the flags are not considered.
        /// </summary>
        internal bool IsEmpty() {
            if (!string.IsNullOrEmpty(Name)) return false;
            if (!string.IsNullOrEmpty(PhoneNumber)) return false;
            if (!string.IsNullOrEmpty(EMailAddress)) return false;
            return true;
        }
    }
}
