using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IDefaultApi : IApiAccessor
    {
        void ChangePassword (PasswordChange passwordChange);
        ApiResponse<Object> ChangePasswordWithHttpInfo (PasswordChange passwordChange);

        void DeleteAvatar (int? userId);
        ApiResponse<Object> DeleteAvatarWithHttpInfo (int? userId);

        void DeleteContact (string contactId, string userId = null);
        ApiResponse<Object> DeleteContactWithHttpInfo (string contactId, string userId = null);

        void DeleteFunctionKey (string fkSetId, string fkId, string actOnBehalfOf = null);
        ApiResponse<Object> DeleteFunctionKeyWithHttpInfo (string fkSetId, string fkId, string actOnBehalfOf = null);

        ApiResponse<object> DeleteGroupWithHttpInfo (int? groupid);
        System.Threading.Tasks.Task DeleteGroupAsync (int? groupid);
        System.Threading.Tasks.Task<ApiResponse<object>> DeleteGroupAsyncWithHttpInfo (int? groupid);

        void DeleteManagedConference (int? userId, int? conferenceId);
        ApiResponse<object> DeleteManagedConferenceWithHttpInfo (int? userId, int? conferenceId);
        System.Threading.Tasks.Task DeleteManagedConferenceAsync (int? userId, int? conferenceId);
        System.Threading.Tasks.Task<ApiResponse<object>> DeleteManagedConferenceAsyncWithHttpInfo (int? userId, int? conferenceId);

        void DeletePhoneAssignment (int? userId, int? phoneId);
        ApiResponse<object> DeletePhoneAssignmentWithHttpInfo (int? userId, int? phoneId);
        System.Threading.Tasks.Task DeletePhoneAssignmentAsync (int? userId, int? phoneId);
        System.Threading.Tasks.Task<ApiResponse<object>> DeletePhoneAssignmentAsyncWithHttpInfo (int? userId, int? phoneId);

        void DeletePhoneNumberAssignment (int? userId, int? phoneNumberId);
        ApiResponse<object> DeletePhoneNumberAssignmentWithHttpInfo (int? userId, int? phoneNumberId);
        System.Threading.Tasks.Task DeletePhoneNumberAssignmentAsync (int? userId, int? phoneNumberId);
        System.Threading.Tasks.Task<ApiResponse<object>> DeletePhoneNumberAssignmentAsyncWithHttpInfo (int? userId, int? phoneNumberId);

        void DeletePhoneNumberAssignments (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments);
        ApiResponse<object> DeletePhoneNumberAssignmentsWithHttpInfo (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments);
        System.Threading.Tasks.Task DeletePhoneNumberAssignmentsAsync (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments);
        System.Threading.Tasks.Task<ApiResponse<Object>> DeletePhoneNumberAssignmentsAsyncWithHttpInfo (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments);

        List<Account> GetAccountsList ();
        ApiResponse<List<Account>> GetAccountsListWithHttpInfo ();

        ConferenceConfiguration GetConferenceConfiguration (int? userId = null);
        ApiResponse<ConferenceConfiguration> GetConferenceConfigurationWithHttpInfo (int? userId = null);

        Contact GetContact (string contactId, string userId = null);
        ApiResponse<Contact> GetContactWithHttpInfo (string contactId, string userId = null);

        ContactList GetContactList (string userId = null, List<string> tag = null, string searchTerm = null, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);
        ApiResponse<ContactList> GetContactListWithHttpInfo (string userId = null, List<string> tag = null, string searchTerm = null, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);

        EditFunctionKey GetEditFunctionKey (string fkSetId, string fkId);
        ApiResponse<EditFunctionKey> GetEditFunctionKeyWithHttpInfo (string fkSetId, string fkId);

        EditFunctionKey GetEditFunctionKeyDefaults ();
        ApiResponse<EditFunctionKey> GetEditFunctionKeyDefaultsWithHttpInfo ();

        List<FunctionKey> GetFunctionKeys (string fkSetId, string actOnBehalfOf = null);
        ApiResponse<List<FunctionKey>> GetFunctionKeysWithHttpInfo (string fkSetId, string actOnBehalfOf = null);

        System.Threading.Tasks.Task<ApiResponse<Group>> GetGroupAsyncWithHttpInfo (int? groupid);

        List<GroupListItem> GetGroups (string searchTerm = null);
        ApiResponse<List<GroupListItem>> GetGroupsWithHttpInfo (string searchTerm = null);
        System.Threading.Tasks.Task<List<GroupListItem>> GetGroupsAsync (string searchTerm = null);
        System.Threading.Tasks.Task<ApiResponse<List<GroupListItem>>> GetGroupsAsyncWithHttpInfo (string searchTerm = null);

        Login GetLogin ();
        ApiResponse<Login> GetLoginWithHttpInfo ();
        System.Threading.Tasks.Task<Login> GetLoginAsync ();
        System.Threading.Tasks.Task<ApiResponse<Login>> GetLoginAsyncWithHttpInfo ();

        ManagedConference GetManagedConference (int? userId, int? conferenceId);
        ApiResponse<ManagedConference> GetManagedConferenceWithHttpInfo (int? userId, int? conferenceId);
        System.Threading.Tasks.Task<ManagedConference> GetManagedConferenceAsync (int? userId, int? conferenceId);
        System.Threading.Tasks.Task<ApiResponse<ManagedConference>> GetManagedConferenceAsyncWithHttpInfo (int? userId, int? conferenceId);

        List<ManagedConferenceSummary> GetManagedConferenceList (int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);
        ApiResponse<List<ManagedConferenceSummary>> GetManagedConferenceListWithHttpInfo (int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);
        System.Threading.Tasks.Task<List<ManagedConferenceSummary>> GetManagedConferenceListAsync (int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);
        System.Threading.Tasks.Task<ApiResponse<List<ManagedConferenceSummary>>> GetManagedConferenceListAsyncWithHttpInfo (int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null);

        List<NumberForPhoneAssignment> GetNumbersForAssignedPhone (int? userId, int? phoneId);
        ApiResponse<List<NumberForPhoneAssignment>> GetNumbersForAssignedPhoneWithHttpInfo (int? userId, int? phoneId);

        PhoneNumber GetPhoneNumber (int? phoneNumberId);
        ApiResponse<PhoneNumber> GetPhoneNumberWithHttpInfo (int? phoneNumberId);

        List<PhoneNumber> GetPhoneNumberConfig (int? userId);
        ApiResponse<List<PhoneNumber>> GetPhoneNumberConfigWithHttpInfo (int? userId);

        List<string> GetPhonesForFunctionKeySet (string fkSetId);
        ApiResponse<List<string>> GetPhonesForFunctionKeySetWithHttpInfo (string fkSetId);

        ContactsScheme GetScheme (string userId = null);
        ApiResponse<ContactsScheme> GetSchemeWithHttpInfo (string userId = null);

        List<Tag> GetTagList (string userId = null, int? page = null, int? pagesize = null);
        ApiResponse<List<Tag>> GetTagListWithHttpInfo (string userId = null, int? page = null, int? pagesize = null);

        User GetUser (int? userId);
        ApiResponse<User> GetUserWithHttpInfo (int? userId);

        List<User> GetUsers (string searchTerm = null);
        ApiResponse<List<User>> GetUsersWithHttpInfo (string searchTerm = null);

        List<PhoneNumberAssignment> ListPhoneNumberAssignment (int? userId);
        ApiResponse<List<PhoneNumberAssignment>> ListPhoneNumberAssignmentWithHttpInfo (int? userId);

        AuthToken Login (Login login);
        ApiResponse<AuthToken> LoginWithHttpInfo (Login login);

        void Logout (string authToken);
        ApiResponse<Object> LogoutWithHttpInfo (string authToken);

        void PostContact (Contact contact, string userId = null);
        ApiResponse<Object> PostContactWithHttpInfo (Contact contact, string userId = null);

        void PostManagedConference (int? userId, ManagedConference managedConference);
        ApiResponse<Object> PostManagedConferenceWithHttpInfo (int? userId, ManagedConference managedConference);

        void PutAvatar (byte[] image, int? userId);
        ApiResponse<Object> PutAvatarWithHttpInfo (byte[] image, int? userId);
        System.Threading.Tasks.Task PutAvatarAsync (byte[] image, int? userId);
        System.Threading.Tasks.Task<ApiResponse<Object>> PutAvatarAsyncWithHttpInfo (byte[] image, int? userId);

        void PutConferenceConfiguration (int? userId, ConferenceConfiguration conferenceConfiguration);
        ApiResponse<Object> PutConferenceConfigurationWithHttpInfo (int? userId, ConferenceConfiguration conferenceConfiguration);
        System.Threading.Tasks.Task PutConferenceConfigurationAsync (int? userId, ConferenceConfiguration conferenceConfiguration);
        System.Threading.Tasks.Task<ApiResponse<Object>> PutConferenceConfigurationAsyncWithHttpInfo (int? userId, ConferenceConfiguration conferenceConfiguration);

        void PutContact (string contactId, Contact contact, string userId = null);
        ApiResponse<Object> PutContactWithHttpInfo (string contactId, Contact contact, string userId = null);
        System.Threading.Tasks.Task PutContactAsync (string contactId, Contact contact, string userId = null);
        System.Threading.Tasks.Task<ApiResponse<Object>> PutContactAsyncWithHttpInfo (string contactId, Contact contact, string userId = null);

        void PutFmcPhone (string fmcId, FmcPhone fmcPhone, string userId = null);
        ApiResponse<Object> PutFmcPhoneWithHttpInfo (string fmcId, FmcPhone fmcPhone, string userId = null);
        System.Threading.Tasks.Task PutFmcPhoneAsync (string fmcId, FmcPhone fmcPhone, string userId = null);
        System.Threading.Tasks.Task<ApiResponse<Object>> PutFmcPhoneAsyncWithHttpInfo (string fmcId, FmcPhone fmcPhone, string userId = null);

        void PutFunctionKeySetOnPhone (string fkSetId, string phone, string actOnBehalfOf = null);
        ApiResponse<Object> PutFunctionKeySetOnPhoneWithHttpInfo (string fkSetId, string phone, string actOnBehalfOf = null);
        System.Threading.Tasks.Task PutFunctionKeySetOnPhoneAsync (string fkSetId, string phone, string actOnBehalfOf = null);
        System.Threading.Tasks.Task<ApiResponse<Object>> PutFunctionKeySetOnPhoneAsyncWithHttpInfo (string fkSetId, string phone, string actOnBehalfOf = null);

        void PutManagedConference (int? userId, int? conferenceId, ManagedConference managedConference);
        ApiResponse<Object> PutManagedConferenceWithHttpInfo (int? userId, int? conferenceId, ManagedConference managedConference);

        void PutUser (int? userId, User user);
        ApiResponse<Object> PutUserWithHttpInfo (int? userId, User user);

        void StartManagedConference (int? userId, int? conferenceId);
        ApiResponse<Object> StartManagedConferenceWithHttpInfo (int? userId, int? conferenceId);

        void UpdateFunctionKey (string fkSetId, string fkId, FunctionKey functionKey, string actOnBehalfOf = null);
        ApiResponse<Object> UpdateFunctionKeyWithHttpInfo (string fkSetId, string fkId, FunctionKey functionKey, string actOnBehalfOf = null);

        void UpdateFunctionKeySet (string fkSetId, List<FunctionKey> functionKeys);
        ApiResponse<Object> UpdateFunctionKeySetWithHttpInfo (string fkSetId, List<FunctionKey> functionKeys);

        User UsersMeGet ();
        ApiResponse<User> UsersMeGetWithHttpInfo ();
    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public partial class DefaultApi : IDefaultApi, IApiAccessor
    {
        private IO.Swagger.Client.ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultApi"/> class.
        /// </summary>
        /// <returns></returns>
        public DefaultApi(String basePath)
        {
            this.Configuration = new Configuration(new ApiClient(basePath));

            ExceptionFactory = IO.Swagger.Client.Configuration.DefaultExceptionFactory;

            // ensure API client has configuration ready
            if (Configuration.ApiClient.Configuration == null)
            {
                this.Configuration.ApiClient.Configuration = this.Configuration;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultApi"/> class
        /// using Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration</param>
        /// <returns></returns>
        public DefaultApi(Configuration configuration = null)
        {
            if (configuration == null) // use the default one in Configuration
                this.Configuration = Configuration.Default;
            else
                this.Configuration = configuration;

            ExceptionFactory = IO.Swagger.Client.Configuration.DefaultExceptionFactory;

            // ensure API client has configuration ready
            if (Configuration.ApiClient.Configuration == null)
            {
                this.Configuration.ApiClient.Configuration = this.Configuration;
            }
        }

        /// <summary>
        /// Gets the base path of the API client.
        /// </summary>
        /// <value>The base path</value>
        public String GetBasePath()
        {
            return this.Configuration.ApiClient.RestClient.BaseUrl.ToString();
        }

        /// <summary>
        /// Gets or sets the configuration object
        /// </summary>
        /// <value>An instance of the Configuration</value>
        public Configuration Configuration {get; set;}

        /// <summary>
        /// Provides a factory method hook for the creation of exceptions.
        /// </summary>
        public IO.Swagger.Client.ExceptionFactory ExceptionFactory
        {
            get
            {
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                return _exceptionFactory;
            }
            set { _exceptionFactory = value; }
        }

        /// <summary>
        /// Changes the password of the user the secret proves; the secret is built from the current password and a nonce of GET /login, so no session is needed.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="passwordChange"></param>
        /// <returns></returns>
        public void ChangePassword (PasswordChange passwordChange)
        {
             ChangePasswordWithHttpInfo(passwordChange);
        }

        /// <summary>
        /// Changes the password of the user the secret proves; the secret is built from the current password and a nonce of GET /login, so no session is needed.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="passwordChange"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ApiResponse< Object > ChangePasswordWithHttpInfo (PasswordChange passwordChange)
        {
            // verify the required parameter 'passwordChange' is set
            if (passwordChange == null)
                throw new ApiException(400, "Missing required parameter 'passwordChange' when calling DefaultApi->ChangePassword");

            var path = "/password";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (passwordChange != null && passwordChange.GetType() != typeof(byte[]))
            {
                postBody = this.Configuration.ApiClient.Serialize(passwordChange); // http body (model) parameter
            }
            else
            {
                postBody = passwordChange; // byte array
            }

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.PUT, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ChangePassword", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<Object>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                null);
        }

        /// <summary>
        /// Removes the avatar picture of a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <returns></returns>
        public void DeleteAvatar (int? userId)
        {
             DeleteAvatarWithHttpInfo(userId);
        }

        /// <summary>
        /// Removes the avatar picture of a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ApiResponse< Object > DeleteAvatarWithHttpInfo (int? userId)
        {
            // verify the required parameter 'userId' is set
            if (userId == null)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->DeleteAvatar");

            var path = "/users/{userId}/avatar";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (userId != null) pathParams.Add("userId", this.Configuration.ApiClient.ParameterToString(userId)); // path parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.DELETE, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DeleteAvatar", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<Object>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                null);
        }

        /// <summary>
        /// Deletes a contact.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contactId"></param>
        /// <param name="userId">Acts for this user instead of the logged-in one (optional)</param>
        /// <returns></returns>
        public void DeleteContact (string contactId, string userId = null)
        {
             DeleteContactWithHttpInfo(contactId, userId);
        }

        /// <summary>
        /// Deletes a contact.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contactId"></param>
        /// <param name="userId">Acts for this user instead of the logged-in one (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ApiResponse< Object > DeleteContactWithHttpInfo (string contactId, string userId = null)
        {
            // verify the required parameter 'contactId' is set
            if (contactId == null)
                throw new ApiException(400, "Missing required parameter 'contactId' when calling DefaultApi->DeleteContact");

            var path = "/contacts/{contactId}";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (contactId != null) pathParams.Add("contactId", this.Configuration.ApiClient.ParameterToString(contactId)); // path parameter
            if (userId != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "userId", userId)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.DELETE, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DeleteContact", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<Object>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                null);
        }

        /// <summary>
        /// Deletes a function key from a function key set.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="fkSetId">Function key set, 0 for the set of the user</param>
        /// <param name="fkId"></param>
        /// <param name="actOnBehalfOf"> (optional)</param>
        /// <returns></returns>
        public void DeleteFunctionKey (string fkSetId, string fkId, string actOnBehalfOf = null)
        {
             DeleteFunctionKeyWithHttpInfo(fkSetId, fkId, actOnBehalfOf);
        }

        /// <summary>
        /// Deletes a function key from a function key set.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="fkSetId">Function key set, 0 for the set of the user</param>
        /// <param name="fkId"></param>
        /// <param name="actOnBehalfOf"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ApiResponse< Object > DeleteFunctionKeyWithHttpInfo (string fkSetId, string fkId, string actOnBehalfOf = null)
        {
            // verify the required parameter 'fkSetId' is set
            if (fkSetId == null)
                throw new ApiException(400, "Missing required parameter 'fkSetId' when calling DefaultApi->DeleteFunctionKey");
            // verify the required parameter 'fkId' is set
            if (fkId == null)
                throw new ApiException(400, "Missing required parameter 'fkId' when calling DefaultApi->DeleteFunctionKey");

            var path = "/functionkeysets/{fkSetId}/functionkeys/{fkId}";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (fkSetId != null) pathParams.Add("fkSetId", this.Configuration.ApiClient.ParameterToString(fkSetId)); // path parameter
            if (fkId != null) pathParams.Add("fkId", this.Configuration.ApiClient.ParameterToString(fkId)); // path parameter
            if (actOnBehalfOf != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "actOnBehalfOf", actOnBehalfOf)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.DELETE, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DeleteFunctionKey", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<Object>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                null);
        }

        /// <summary>
        /// Delete extension numbers  for a user.  User might have multiple numbers in multiple switch cluster.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="phoneNumberAssignments"></param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ApiResponse<Object>> DeletePhoneNumberAssignmentsAsyncWithHttpInfo (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments)
        {
            // verify the required parameter 'userId' is set
            if (userId == null)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->DeletePhoneNumberAssignments");
            // verify the required parameter 'phoneNumberAssignments' is set
            if (phoneNumberAssignments == null)
                throw new ApiException(400, "Missing required parameter 'phoneNumberAssignments' when calling DefaultApi->DeletePhoneNumberAssignments");

            var path = "/users/{userId}/phonenumberconfig/phonenumbers/delete";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (userId != null) pathParams.Add("userId", this.Configuration.ApiClient.ParameterToString(userId)); // path parameter
            if (phoneNumberAssignments != null && phoneNumberAssignments.GetType() != typeof(byte[]))
            {
                postBody = this.Configuration.ApiClient.Serialize(phoneNumberAssignments); // http body (model) parameter
            }
            else
            {
                postBody = phoneNumberAssignments; // byte array
            }

            // make the HTTP request
            IRestResponse response = (IRestResponse) await this.Configuration.ApiClient.CallApiAsync(path,
                Method.POST, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DeletePhoneNumberAssignments", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<Object>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                null);
        }

        /// <summary>
        /// Gets the accounts (user lines) that function keys can monitor.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List<Account></returns>
        public List<Account> GetAccountsList ()
        {
             ApiResponse<List<Account>> localVarResponse = GetAccountsListWithHttpInfo();
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets the accounts (user lines) that function keys can monitor.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List<Account></returns>
        public ApiResponse< List<Account> > GetAccountsListWithHttpInfo ()
        {

            var path = "/accounts";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);


            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetAccountsList", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<List<Account>>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (List<Account>) Configuration.ApiClient.Deserialize(response, typeof(List<Account>)));
        }

        /// <summary>
        /// Gets the conference configuration of a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">The user whose configuration is read; the logged-in user when left out. (optional)</param>
        /// <returns>ConferenceConfiguration</returns>
        public ConferenceConfiguration GetConferenceConfiguration (int? userId = null)
        {
             ApiResponse<ConferenceConfiguration> localVarResponse = GetConferenceConfigurationWithHttpInfo(userId);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets the conference configuration of a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">The user whose configuration is read; the logged-in user when left out. (optional)</param>
        /// <returns>ApiResponse of ConferenceConfiguration</returns>
        public ApiResponse< ConferenceConfiguration > GetConferenceConfigurationWithHttpInfo (int? userId = null)
        {

            var path = "/conferenceConfiguration";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (userId != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "userId", userId)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetConferenceConfiguration", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<ConferenceConfiguration>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (ConferenceConfiguration) Configuration.ApiClient.Deserialize(response, typeof(ConferenceConfiguration)));
        }

        /// <summary>
        /// Gets a contact.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contactId"></param>
        /// <param name="userId">Acts for this user instead of the logged-in one (optional)</param>
        /// <returns>Contact</returns>
        public Contact GetContact (string contactId, string userId = null)
        {
             ApiResponse<Contact> localVarResponse = GetContactWithHttpInfo(contactId, userId);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets a contact.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contactId"></param>
        /// <param name="userId">Acts for this user instead of the logged-in one (optional)</param>
        /// <returns>ApiResponse of Contact</returns>
        public ApiResponse< Contact > GetContactWithHttpInfo (string contactId, string userId = null)
        {
            // verify the required parameter 'contactId' is set
            if (contactId == null)
                throw new ApiException(400, "Missing required parameter 'contactId' when calling DefaultApi->GetContact");

            var path = "/contacts/{contactId}";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (contactId != null) pathParams.Add("contactId", this.Configuration.ApiClient.ParameterToString(contactId)); // path parameter
            if (userId != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "userId", userId)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetContact", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<Contact>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (Contact) Configuration.ApiClient.Deserialize(response, typeof(Contact)));
        }

        /// <summary>
        /// Gets one page of the contacts that carry the given tags and match the search term.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Acts for this user instead of the logged-in one (optional)</param>
        /// <param name="tag">Tag ids a contact must carry (optional)</param>
        /// <param name="searchTerm"> (optional)</param>
        /// <param name="page">The page to start at when paging (0 is the first) (optional)</param>
        /// <param name="pagesize">The number of items on the page when paging (optional)</param>
        /// <param name="sort">The attribute to sort on (optional)</param>
        /// <param name="sortdirection">ASC or DESC (optional)</param>
        /// <returns>ContactList</returns>
        public ContactList GetContactList (string userId = null, List<string> tag = null, string searchTerm = null, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null)
        {
             ApiResponse<ContactList> localVarResponse = GetContactListWithHttpInfo(userId, tag, searchTerm, page, pagesize, sort, sortdirection);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets one page of the contacts that carry the given tags and match the search term.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Acts for this user instead of the logged-in one (optional)</param>
        /// <param name="tag">Tag ids a contact must carry (optional)</param>
        /// <param name="searchTerm"> (optional)</param>
        /// <param name="page">The page to start at when paging (0 is the first) (optional)</param>
        /// <param name="pagesize">The number of items on the page when paging (optional)</param>
        /// <param name="sort">The attribute to sort on (optional)</param>
        /// <param name="sortdirection">ASC or DESC (optional)</param>
        /// <returns>ApiResponse of ContactList</returns>
        public ApiResponse< ContactList > GetContactListWithHttpInfo (string userId = null, List<string> tag = null, string searchTerm = null, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null)
        {

            var path = "/contacts";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (userId != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "userId", userId)); // query parameter
            if (tag != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("multi", "tag", tag)); // query parameter
            if (searchTerm != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "searchTerm", searchTerm)); // query parameter
            if (page != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "page", page)); // query parameter
            if (pagesize != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "pagesize", pagesize)); // query parameter
            if (sort != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "sort", sort)); // query parameter
            if (sortdirection != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "sortdirection", sortdirection)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetContactList", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<ContactList>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (ContactList) Configuration.ApiClient.Deserialize(response, typeof(ContactList)));
        }

        /// <summary>
        /// Gets a function key prepared for editing.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="fkSetId"></param>
        /// <param name="fkId"></param>
        /// <returns>EditFunctionKey</returns>
        public EditFunctionKey GetEditFunctionKey (string fkSetId, string fkId)
        {
             ApiResponse<EditFunctionKey> localVarResponse = GetEditFunctionKeyWithHttpInfo(fkSetId, fkId);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets a function key prepared for editing.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="fkSetId"></param>
        /// <param name="fkId"></param>
        /// <returns>ApiResponse of EditFunctionKey</returns>
        public ApiResponse< EditFunctionKey > GetEditFunctionKeyWithHttpInfo (string fkSetId, string fkId)
        {
            // verify the required parameter 'fkSetId' is set
            if (fkSetId == null)
                throw new ApiException(400, "Missing required parameter 'fkSetId' when calling DefaultApi->GetEditFunctionKey");
            // verify the required parameter 'fkId' is set
            if (fkId == null)
                throw new ApiException(400, "Missing required parameter 'fkId' when calling DefaultApi->GetEditFunctionKey");

            var path = "/functionkeysets/{fkSetId}/functionkeys/{fkId}/edit";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (fkSetId != null) pathParams.Add("fkSetId", this.Configuration.ApiClient.ParameterToString(fkSetId)); // path parameter
            if (fkId != null) pathParams.Add("fkId", this.Configuration.ApiClient.ParameterToString(fkId)); // path parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetEditFunctionKey", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<EditFunctionKey>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (EditFunctionKey) Configuration.ApiClient.Deserialize(response, typeof(EditFunctionKey)));
        }

        /// <summary>
        /// Gets a new function key with its defaults, prepared for editing.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>EditFunctionKey</returns>
        public EditFunctionKey GetEditFunctionKeyDefaults ()
        {
             ApiResponse<EditFunctionKey> localVarResponse = GetEditFunctionKeyDefaultsWithHttpInfo();
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets a new function key with its defaults, prepared for editing.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of EditFunctionKey</returns>
        public ApiResponse< EditFunctionKey > GetEditFunctionKeyDefaultsWithHttpInfo ()
        {

            var path = "/functionkeydefaults";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);


            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetEditFunctionKeyDefaults", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<EditFunctionKey>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (EditFunctionKey) Configuration.ApiClient.Deserialize(response, typeof(EditFunctionKey)));
        }

        /// <summary>
        /// Gets the function keys of a function key set.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="fkSetId"></param>
        /// <param name="actOnBehalfOf"> (optional)</param>
        /// <returns>List<FunctionKey></returns>
        public List<FunctionKey> GetFunctionKeys (string fkSetId, string actOnBehalfOf = null)
        {
             ApiResponse<List<FunctionKey>> localVarResponse = GetFunctionKeysWithHttpInfo(fkSetId, actOnBehalfOf);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets the function keys of a function key set.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="fkSetId"></param>
        /// <param name="actOnBehalfOf"> (optional)</param>
        /// <returns>ApiResponse of List<FunctionKey></returns>
        public ApiResponse< List<FunctionKey> > GetFunctionKeysWithHttpInfo (string fkSetId, string actOnBehalfOf = null)
        {
            // verify the required parameter 'fkSetId' is set
            if (fkSetId == null)
                throw new ApiException(400, "Missing required parameter 'fkSetId' when calling DefaultApi->GetFunctionKeys");

            var path = "/functionkeysets/{fkSetId}/functionkeys";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (fkSetId != null) pathParams.Add("fkSetId", this.Configuration.ApiClient.ParameterToString(fkSetId)); // path parameter
            if (actOnBehalfOf != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "actOnBehalfOf", actOnBehalfOf)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetFunctionKeys", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<List<FunctionKey>>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (List<FunctionKey>) Configuration.ApiClient.Deserialize(response, typeof(List<FunctionKey>)));
        }

        /// <summary>
        /// Gets a list of direct numbers for a user where each number is marked as to whether or not the specified phone is assigned this number.  Only returns numbers for the user&#39;s group.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="phoneId">Unique identifier of a phone</param>
        /// <returns>ApiResponse of List<NumberForPhoneAssignment></returns>
        public ApiResponse< List<NumberForPhoneAssignment> > GetNumbersForAssignedPhoneWithHttpInfo (int? userId, int? phoneId)
        {
            // verify the required parameter 'userId' is set
            if (userId == null)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->GetNumbersForAssignedPhone");
            // verify the required parameter 'phoneId' is set
            if (phoneId == null)
                throw new ApiException(400, "Missing required parameter 'phoneId' when calling DefaultApi->GetNumbersForAssignedPhone");

            var path = "/users/{userId}/phoneconfig/phones/{phoneId}/phonenumbers";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (userId != null) pathParams.Add("userId", this.Configuration.ApiClient.ParameterToString(userId)); // path parameter
            if (phoneId != null) pathParams.Add("phoneId", this.Configuration.ApiClient.ParameterToString(phoneId)); // path parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetNumbersForAssignedPhone", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<List<NumberForPhoneAssignment>>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (List<NumberForPhoneAssignment>) Configuration.ApiClient.Deserialize(response, typeof(List<NumberForPhoneAssignment>)));
        }

        /// <summary>
        /// Gets a phone number.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="phoneNumberId"></param>
        /// <returns>PhoneNumber</returns>
        public PhoneNumber GetPhoneNumber (int? phoneNumberId)
        {
             ApiResponse<PhoneNumber> localVarResponse = GetPhoneNumberWithHttpInfo(phoneNumberId);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets a phone number.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="phoneNumberId"></param>
        /// <returns>ApiResponse of PhoneNumber</returns>
        public ApiResponse< PhoneNumber > GetPhoneNumberWithHttpInfo (int? phoneNumberId)
        {
            // verify the required parameter 'phoneNumberId' is set
            if (phoneNumberId == null)
                throw new ApiException(400, "Missing required parameter 'phoneNumberId' when calling DefaultApi->GetPhoneNumber");

            var path = "/phonenumbers/{phoneNumberId}";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (phoneNumberId != null) pathParams.Add("phoneNumberId", this.Configuration.ApiClient.ParameterToString(phoneNumberId)); // path parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetPhoneNumber", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<PhoneNumber>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (PhoneNumber) Configuration.ApiClient.Deserialize(response, typeof(PhoneNumber)));
        }

        /// <summary>
        /// Gets the phone numbers a user can be assigned: the own ones and the free ones.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <returns>List<PhoneNumber></returns>
        public List<PhoneNumber> GetPhoneNumberConfig (int? userId)
        {
             ApiResponse<List<PhoneNumber>> localVarResponse = GetPhoneNumberConfigWithHttpInfo(userId);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets the phone numbers a user can be assigned: the own ones and the free ones.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <returns>ApiResponse of List<PhoneNumber></returns>
        public ApiResponse< List<PhoneNumber> > GetPhoneNumberConfigWithHttpInfo (int? userId)
        {
            // verify the required parameter 'userId' is set
            if (userId == null)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->GetPhoneNumberConfig");

            var path = "/users/{userId}/phonenumberconfig";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (userId != null) pathParams.Add("userId", this.Configuration.ApiClient.ParameterToString(userId)); // path parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetPhoneNumberConfig", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<List<PhoneNumber>>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (List<PhoneNumber>) Configuration.ApiClient.Deserialize(response, typeof(List<PhoneNumber>)));
        }

        /// <summary>
        /// Gets the phones a function key set can be provisioned on.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="fkSetId"></param>
        /// <returns>List<string></returns>
        public List<string> GetPhonesForFunctionKeySet (string fkSetId)
        {
             ApiResponse<List<string>> localVarResponse = GetPhonesForFunctionKeySetWithHttpInfo(fkSetId);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets the phones a function key set can be provisioned on.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="fkSetId"></param>
        /// <returns>ApiResponse of List<string></returns>
        public ApiResponse< List<string> > GetPhonesForFunctionKeySetWithHttpInfo (string fkSetId)
        {
            // verify the required parameter 'fkSetId' is set
            if (fkSetId == null)
                throw new ApiException(400, "Missing required parameter 'fkSetId' when calling DefaultApi->GetPhonesForFunctionKeySet");

            var path = "/functionkeysets/{fkSetId}/phones";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (fkSetId != null) pathParams.Add("fkSetId", this.Configuration.ApiClient.ParameterToString(fkSetId)); // path parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetPhonesForFunctionKeySet", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<List<string>>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (List<string>) Configuration.ApiClient.Deserialize(response, typeof(List<string>)));
        }

        /// <summary>
        /// Gets the blocks and attributes a contact is made of.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Acts for this user instead of the logged-in one (optional)</param>
        /// <returns>ContactsScheme</returns>
        public ContactsScheme GetScheme (string userId = null)
        {
             ApiResponse<ContactsScheme> localVarResponse = GetSchemeWithHttpInfo(userId);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets the blocks and attributes a contact is made of.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Acts for this user instead of the logged-in one (optional)</param>
        /// <returns>ApiResponse of ContactsScheme</returns>
        public ApiResponse< ContactsScheme > GetSchemeWithHttpInfo (string userId = null)
        {

            var path = "/contactsScheme";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (userId != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "userId", userId)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetScheme", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<ContactsScheme>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (ContactsScheme) Configuration.ApiClient.Deserialize(response, typeof(ContactsScheme)));
        }

        /// <summary>
        /// Gets the address-book tags (folders) the user can see.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Acts for this user instead of the logged-in one (optional)</param>
        /// <param name="page">The page to start at when paging (0 is the first) (optional)</param>
        /// <param name="pagesize">The number of items on the page when paging (optional)</param>
        /// <returns>List<Tag></returns>
        public List<Tag> GetTagList (string userId = null, int? page = null, int? pagesize = null)
        {
             ApiResponse<List<Tag>> localVarResponse = GetTagListWithHttpInfo(userId, page, pagesize);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets the address-book tags (folders) the user can see.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Acts for this user instead of the logged-in one (optional)</param>
        /// <param name="page">The page to start at when paging (0 is the first) (optional)</param>
        /// <param name="pagesize">The number of items on the page when paging (optional)</param>
        /// <returns>ApiResponse of List<Tag></returns>
        public ApiResponse< List<Tag> > GetTagListWithHttpInfo (string userId = null, int? page = null, int? pagesize = null)
        {

            var path = "/tags";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (userId != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "userId", userId)); // query parameter
            if (page != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "page", page)); // query parameter
            if (pagesize != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "pagesize", pagesize)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetTagList", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<List<Tag>>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (List<Tag>) Configuration.ApiClient.Deserialize(response, typeof(List<Tag>)));
        }

        /// <summary>
        /// Gets a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <returns>User</returns>
        public User GetUser (int? userId)
        {
             ApiResponse<User> localVarResponse = GetUserWithHttpInfo(userId);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <returns>ApiResponse of User</returns>
        public ApiResponse< User > GetUserWithHttpInfo (int? userId)
        {
            // verify the required parameter 'userId' is set
            if (userId == null)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->GetUser");

            var path = "/users/{userId}";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (userId != null) pathParams.Add("userId", this.Configuration.ApiClient.ParameterToString(userId)); // path parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetUser", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<User>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (User) Configuration.ApiClient.Deserialize(response, typeof(User)));
        }

        /// <summary>
        /// Gets the users, optionally only those matching a search term.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="searchTerm"> (optional)</param>
        /// <returns>List<User></returns>
        public List<User> GetUsers (string searchTerm = null)
        {
             ApiResponse<List<User>> localVarResponse = GetUsersWithHttpInfo(searchTerm);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets the users, optionally only those matching a search term.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="searchTerm"> (optional)</param>
        /// <returns>ApiResponse of List<User></returns>
        public ApiResponse< List<User> > GetUsersWithHttpInfo (string searchTerm = null)
        {

            var path = "/users";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (searchTerm != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "searchTerm", searchTerm)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetUsers", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<List<User>>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (List<User>) Configuration.ApiClient.Deserialize(response, typeof(List<User>)));
        }

        /// <summary>
        /// Gets the phone numbers assigned to a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <returns>List<PhoneNumberAssignment></returns>
        public List<PhoneNumberAssignment> ListPhoneNumberAssignment (int? userId)
        {
             ApiResponse<List<PhoneNumberAssignment>> localVarResponse = ListPhoneNumberAssignmentWithHttpInfo(userId);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets the phone numbers assigned to a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <returns>ApiResponse of List<PhoneNumberAssignment></returns>
        public ApiResponse< List<PhoneNumberAssignment> > ListPhoneNumberAssignmentWithHttpInfo (int? userId)
        {
            // verify the required parameter 'userId' is set
            if (userId == null)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->ListPhoneNumberAssignment");

            var path = "/users/{userId}/phonenumberconfig/phonenumbers";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (userId != null) pathParams.Add("userId", this.Configuration.ApiClient.ParameterToString(userId)); // path parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ListPhoneNumberAssignment", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<List<PhoneNumberAssignment>>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (List<PhoneNumberAssignment>) Configuration.ApiClient.Deserialize(response, typeof(List<PhoneNumberAssignment>)));
        }

        /// <summary>
        /// Logs in with the nonce of the login object and the secret built from it.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="login"></param>
        /// <returns>AuthToken</returns>
        public AuthToken Login (Login login)
        {
             ApiResponse<AuthToken> localVarResponse = LoginWithHttpInfo(login);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Logs in with the nonce of the login object and the secret built from it.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="login"></param>
        /// <returns>ApiResponse of AuthToken</returns>
        public ApiResponse< AuthToken > LoginWithHttpInfo (Login login)
        {
            // verify the required parameter 'login' is set
            if (login == null)
                throw new ApiException(400, "Missing required parameter 'login' when calling DefaultApi->Login");

            var path = "/login";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (login != null && login.GetType() != typeof(byte[]))
            {
                postBody = this.Configuration.ApiClient.Serialize(login); // http body (model) parameter
            }
            else
            {
                postBody = login; // byte array
            }

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.POST, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("Login", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<AuthToken>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (AuthToken) Configuration.ApiClient.Deserialize(response, typeof(AuthToken)));
        }

        /// <summary>
        /// Ends the session of a token.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="authToken"></param>
        /// <returns></returns>
        public void Logout (string authToken)
        {
             LogoutWithHttpInfo(authToken);
        }

        /// <summary>
        /// Ends the session of a token.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="authToken"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ApiResponse< Object > LogoutWithHttpInfo (string authToken)
        {
            // verify the required parameter 'authToken' is set
            if (authToken == null)
                throw new ApiException(400, "Missing required parameter 'authToken' when calling DefaultApi->Logout");

            var path = "/logout";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (authToken != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "authToken", authToken)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.POST, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("Logout", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<Object>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                null);
        }

        /// <summary>
        /// Creates a contact.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contact"></param>
        /// <param name="userId">Acts for this user instead of the logged-in one (optional)</param>
        /// <returns></returns>
        public void PostContact (Contact contact, string userId = null)
        {
             PostContactWithHttpInfo(contact, userId);
        }

        /// <summary>
        /// Creates a contact.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="contact"></param>
        /// <param name="userId">Acts for this user instead of the logged-in one (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ApiResponse< Object > PostContactWithHttpInfo (Contact contact, string userId = null)
        {
            // verify the required parameter 'contact' is set
            if (contact == null)
                throw new ApiException(400, "Missing required parameter 'contact' when calling DefaultApi->PostContact");

            var path = "/contacts";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (contact != null && contact.GetType() != typeof(byte[]))
            {
                postBody = this.Configuration.ApiClient.Serialize(contact); // http body (model) parameter
            }
            else
            {
                postBody = contact; // byte array
            }
            if (userId != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "userId", userId)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.POST, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("PostContact", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<Object>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                null);
        }

        /// <summary>
        /// Creates a managed conference for a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="managedConference"></param>
        /// <returns></returns>
        public void PostManagedConference (int? userId, ManagedConference managedConference)
        {
             PostManagedConferenceWithHttpInfo(userId, managedConference);
        }

        /// <summary>
        /// Creates a managed conference for a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="managedConference"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ApiResponse< Object > PostManagedConferenceWithHttpInfo (int? userId, ManagedConference managedConference)
        {
            // verify the required parameter 'userId' is set
            if (userId == null)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->PostManagedConference");
            // verify the required parameter 'managedConference' is set
            if (managedConference == null)
                throw new ApiException(400, "Missing required parameter 'managedConference' when calling DefaultApi->PostManagedConference");

            var path = "/users/{userId}/managedConferences";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (userId != null) pathParams.Add("userId", this.Configuration.ApiClient.ParameterToString(userId)); // path parameter
            if (managedConference != null && managedConference.GetType() != typeof(byte[]))
            {
                postBody = this.Configuration.ApiClient.Serialize(managedConference); // http body (model) parameter
            }
            else
            {
                postBody = managedConference; // byte array
            }

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.POST, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("PostManagedConference", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<Object>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                null);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="image"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public void PutAvatar (byte[] image, int? userId)
        {
             PutAvatarWithHttpInfo(image, userId);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="fkSetId"></param>
        /// <param name="phone"></param>
        /// <param name="actOnBehalfOf"> (optional)</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ApiResponse<Object>> PutFunctionKeySetOnPhoneAsyncWithHttpInfo (string fkSetId, string phone, string actOnBehalfOf = null)
        {
            // verify the required parameter 'fkSetId' is set
            if (fkSetId == null)
                throw new ApiException(400, "Missing required parameter 'fkSetId' when calling DefaultApi->PutFunctionKeySetOnPhone");
            // verify the required parameter 'phone' is set
            if (phone == null)
                throw new ApiException(400, "Missing required parameter 'phone' when calling DefaultApi->PutFunctionKeySetOnPhone");

            var path = "/functionkeysets/{fkSetId}/phone";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (fkSetId != null) pathParams.Add("fkSetId", this.Configuration.ApiClient.ParameterToString(fkSetId)); // path parameter
            if (phone != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "phone", phone)); // query parameter
            if (actOnBehalfOf != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "actOnBehalfOf", actOnBehalfOf)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) await this.Configuration.ApiClient.CallApiAsync(path,
                Method.PUT, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("PutFunctionKeySetOnPhone", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<Object>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                null);
        }

        /// <summary>
        /// Changes a managed conference of a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="conferenceId">Unique identifier of a conference.</param>
        /// <param name="managedConference"></param>
        /// <returns></returns>
        public void PutManagedConference (int? userId, int? conferenceId, ManagedConference managedConference)
        {
             PutManagedConferenceWithHttpInfo(userId, conferenceId, managedConference);
        }

        /// <summary>
        /// Changes a managed conference of a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="conferenceId">Unique identifier of a conference.</param>
        /// <param name="managedConference"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ApiResponse< Object > PutManagedConferenceWithHttpInfo (int? userId, int? conferenceId, ManagedConference managedConference)
        {
            // verify the required parameter 'userId' is set
            if (userId == null)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->PutManagedConference");
            // verify the required parameter 'conferenceId' is set
            if (conferenceId == null)
                throw new ApiException(400, "Missing required parameter 'conferenceId' when calling DefaultApi->PutManagedConference");
            // verify the required parameter 'managedConference' is set
            if (managedConference == null)
                throw new ApiException(400, "Missing required parameter 'managedConference' when calling DefaultApi->PutManagedConference");

            var path = "/users/{userId}/managedConferences/{conferenceId}";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (userId != null) pathParams.Add("userId", this.Configuration.ApiClient.ParameterToString(userId)); // path parameter
            if (conferenceId != null) pathParams.Add("conferenceId", this.Configuration.ApiClient.ParameterToString(conferenceId)); // path parameter
            if (managedConference != null && managedConference.GetType() != typeof(byte[]))
            {
                postBody = this.Configuration.ApiClient.Serialize(managedConference); // http body (model) parameter
            }
            else
            {
                postBody = managedConference; // byte array
            }

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.PUT, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("PutManagedConference", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<Object>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                null);
        }

        /// <summary>
        /// Changes a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="user"></param>
        /// <returns></returns>
        public void PutUser (int? userId, User user)
        {
             PutUserWithHttpInfo(userId, user);
        }

        /// <summary>
        /// Changes a user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="user"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ApiResponse< Object > PutUserWithHttpInfo (int? userId, User user)
        {
            // verify the required parameter 'userId' is set
            if (userId == null)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->PutUser");
            // verify the required parameter 'user' is set
            if (user == null)
                throw new ApiException(400, "Missing required parameter 'user' when calling DefaultApi->PutUser");

            var path = "/users/{userId}";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (userId != null) pathParams.Add("userId", this.Configuration.ApiClient.ParameterToString(userId)); // path parameter
            if (user != null && user.GetType() != typeof(byte[]))
            {
                postBody = this.Configuration.ApiClient.Serialize(user); // http body (model) parameter
            }
            else
            {
                postBody = user; // byte array
            }

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.PUT, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("PutUser", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<Object>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                null);
        }

        /// <summary>
        /// Starts a managed conference: participants marked to be called on start are called.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="conferenceId">Unique identifier of a conference.</param>
        /// <returns></returns>
        public void StartManagedConference (int? userId, int? conferenceId)
        {
             StartManagedConferenceWithHttpInfo(userId, conferenceId);
        }

        /// <summary>
        /// Starts a managed conference: participants marked to be called on start are called.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="conferenceId">Unique identifier of a conference.</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ApiResponse< Object > StartManagedConferenceWithHttpInfo (int? userId, int? conferenceId)
        {
            // verify the required parameter 'userId' is set
            if (userId == null)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->StartManagedConference");
            // verify the required parameter 'conferenceId' is set
            if (conferenceId == null)
                throw new ApiException(400, "Missing required parameter 'conferenceId' when calling DefaultApi->StartManagedConference");

            var path = "/users/{userId}/managedConferences/{conferenceId}/start";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (userId != null) pathParams.Add("userId", this.Configuration.ApiClient.ParameterToString(userId)); // path parameter
            if (conferenceId != null) pathParams.Add("conferenceId", this.Configuration.ApiClient.ParameterToString(conferenceId)); // path parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.POST, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("StartManagedConference", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<Object>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                null);
        }

        /// <summary>
        /// Creates or changes one function key of a function key set.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="fkSetId"></param>
        /// <param name="fkId"></param>
        /// <param name="functionKey"></param>
        /// <param name="actOnBehalfOf"> (optional)</param>
        /// <returns></returns>
        public void UpdateFunctionKey (string fkSetId, string fkId, FunctionKey functionKey, string actOnBehalfOf = null)
        {
             UpdateFunctionKeyWithHttpInfo(fkSetId, fkId, functionKey, actOnBehalfOf);
        }

        /// <summary>
        /// Creates or changes one function key of a function key set.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="fkSetId"></param>
        /// <param name="fkId"></param>
        /// <param name="functionKey"></param>
        /// <param name="actOnBehalfOf"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ApiResponse< Object > UpdateFunctionKeyWithHttpInfo (string fkSetId, string fkId, FunctionKey functionKey, string actOnBehalfOf = null)
        {
            // verify the required parameter 'fkSetId' is set
            if (fkSetId == null)
                throw new ApiException(400, "Missing required parameter 'fkSetId' when calling DefaultApi->UpdateFunctionKey");
            // verify the required parameter 'fkId' is set
            if (fkId == null)
                throw new ApiException(400, "Missing required parameter 'fkId' when calling DefaultApi->UpdateFunctionKey");
            // verify the required parameter 'functionKey' is set
            if (functionKey == null)
                throw new ApiException(400, "Missing required parameter 'functionKey' when calling DefaultApi->UpdateFunctionKey");

            var path = "/functionkeysets/{fkSetId}/functionkeys/{fkId}";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (fkSetId != null) pathParams.Add("fkSetId", this.Configuration.ApiClient.ParameterToString(fkSetId)); // path parameter
            if (fkId != null) pathParams.Add("fkId", this.Configuration.ApiClient.ParameterToString(fkId)); // path parameter
            if (functionKey != null && functionKey.GetType() != typeof(byte[]))
            {
                postBody = this.Configuration.ApiClient.Serialize(functionKey); // http body (model) parameter
            }
            else
            {
                postBody = functionKey; // byte array
            }
            if (actOnBehalfOf != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "actOnBehalfOf", actOnBehalfOf)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.PUT, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("UpdateFunctionKey", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<Object>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                null);
        }

        /// <summary>
        /// Replaces the keys of a function key set. A refused set answers 400 with a list of FunctionKeySetError.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="fkSetId"></param>
        /// <param name="functionKeys"></param>
        /// <returns></returns>
        public void UpdateFunctionKeySet (string fkSetId, List<FunctionKey> functionKeys)
        {
             UpdateFunctionKeySetWithHttpInfo(fkSetId, functionKeys);
        }

        /// <summary>
        /// Replaces the keys of a function key set. A refused set answers 400 with a list of FunctionKeySetError.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="fkSetId"></param>
        /// <param name="functionKeys"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ApiResponse< Object > UpdateFunctionKeySetWithHttpInfo (string fkSetId, List<FunctionKey> functionKeys)
        {
            // verify the required parameter 'fkSetId' is set
            if (fkSetId == null)
                throw new ApiException(400, "Missing required parameter 'fkSetId' when calling DefaultApi->UpdateFunctionKeySet");
            // verify the required parameter 'functionKeys' is set
            if (functionKeys == null)
                throw new ApiException(400, "Missing required parameter 'functionKeys' when calling DefaultApi->UpdateFunctionKeySet");

            var path = "/functionkeysets/{fkSetId}";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            if (fkSetId != null) pathParams.Add("fkSetId", this.Configuration.ApiClient.ParameterToString(fkSetId)); // path parameter
            if (functionKeys != null && functionKeys.GetType() != typeof(byte[]))
            {
                postBody = this.Configuration.ApiClient.Serialize(functionKeys); // http body (model) parameter
            }
            else
            {
                postBody = functionKeys; // byte array
            }

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.PUT, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("UpdateFunctionKeySet", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<Object>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                null);
        }

        /// <summary>
        /// Gets the logged-in user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>User</returns>
        public User UsersMeGet ()
        {
             ApiResponse<User> localVarResponse = UsersMeGetWithHttpInfo();
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets the logged-in user.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of User</returns>
        public ApiResponse< User > UsersMeGetWithHttpInfo ()
        {

            var path = "/users/me";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] httpContentTypes = new String[] {
                "application/json"
            };
            String httpContentType = this.Configuration.ApiClient.SelectHeaderContentType(httpContentTypes);

            // to determine the Accept header
            String[] httpHeaderAccepts = new String[] {
                "application/json"
            };
            String httpHeaderAccept = this.Configuration.ApiClient.SelectHeaderAccept(httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);


            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path,
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("UsersMeGet", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<User>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (User) Configuration.ApiClient.Deserialize(response, typeof(User)));
        }
    }
}
