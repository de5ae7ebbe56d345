using System;
using System.Collections.Generic;
using IO.Swagger.Model;

namespace UccAPI
{
    /// <summary>
    /// Outcome of an asynchronous REST call, handed to its CallbackAsyncRestApiResult. The
    /// subclasses add what the call returned.
    /// </summary>
    public class RestApiResult
    {
        /// <summary>
        /// The call succeeded.
        /// </summary>
        public RestApiResult()
        {
            ErrorMessage = string.Empty;
        }

        /// <summary>
        /// The call failed with this exception; an ApiException gives the HTTP status code and the
        /// server's message.
        /// </summary>
        public RestApiResult(Exception ex)
        {
            Ex = ex;
            var apiException = ex as IO.Swagger.Client.ApiException;
            ErrorCode = apiException?.ErrorCode ?? 0;
            ErrorMessage = apiException != null ? UccRestApiWrapper.GetErrorMessageFromApiException(apiException) : ex?.Message ?? string.Empty;
        }

        public RestApiResult(Exception ex, int errorCode, string errorMessage)
        {
            Ex = ex;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage ?? string.Empty;
        }

        /// <summary>Null when the call succeeded.</summary>
        public Exception Ex { get; }

        /// <summary>HTTP status code of a failed call; 0 otherwise.</summary>
        public int ErrorCode { get; }

        public string ErrorMessage { get; }

        public bool Succeeded => Ex == null;
    }

    public class RestApiResultGetAccountList : RestApiResult
    {
        public RestApiResultGetAccountList(List<Account> result)
        {
            Result = result;
        }

        public List<Account> Result { get; }
    }

    public class RestApiResultGetUser : RestApiResult
    {
        public RestApiResultGetUser(User result) : this(result, new List<string>())
        {
        }

        /// <param name="result">The user</param>
        /// <param name="phoneNumbers">The user's numbers, internal ones first</param>
        public RestApiResultGetUser(User result, List<string> phoneNumbers)
        {
            Result = result;
            PhoneNumbers = phoneNumbers;
        }

        public User Result { get; }

        public List<string> PhoneNumbers { get; }
    }

    public class RestApiResultGetUserList : RestApiResult
    {
        public RestApiResultGetUserList(List<User> result)
        {
            Result = result;
        }

        public List<User> Result { get; }
    }

    public class RestApiResultManagedConferenceSummaries : RestApiResult
    {
        public RestApiResultManagedConferenceSummaries(List<ManagedConferenceSummary> result)
        {
            Result = result;
        }

        public List<ManagedConferenceSummary> Result { get; }
    }

    public class RestApiResultManagedConference : RestApiResult
    {
        public RestApiResultManagedConference(ManagedConference result)
        {
            Result = result;
        }

        public ManagedConference Result { get; }
    }

    public class RestApiResultConferenceConfiguration : RestApiResult
    {
        public RestApiResultConferenceConfiguration(ConferenceConfiguration result)
        {
            Result = result;
        }

        public ConferenceConfiguration Result { get; }
    }

    public class RestApiResultGetTags : RestApiResult
    {
        public RestApiResultGetTags(List<UccAddressbookTag> result, Exception ex, int errorCode, string errorMessage) : base(ex, errorCode, errorMessage)
        {
            Result = result;
        }

        public List<UccAddressbookTag> Result { get; }
    }

    /// <summary>
    /// An address book contact that was read, written or created.
    /// </summary>
    public class RestApiResultAddressBookEntry : RestApiResult
    {
        public RestApiResultAddressBookEntry(string contactId, UccAddressbookEntry contact) : this(contactId, contact, false, null, 0, string.Empty)
        {
        }

        /// <param name="isExistingContact">Creating found a contact with the number instead</param>
        public RestApiResultAddressBookEntry(string contactId, UccAddressbookEntry contact, bool isExistingContact, Exception ex, int errorCode, string errorMessage)
            : base(ex, errorCode, errorMessage)
        {
            ContactId = contactId;
            Contact = contact;
            IsExistingContact = isExistingContact;
        }

        public string ContactId { get; }

        public UccAddressbookEntry Contact { get; }

        public bool IsExistingContact { get; }
    }
}
