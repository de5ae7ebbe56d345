using IO.Swagger.Model;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Forms;

namespace UccAPI
{
    public partial class UccRestApiWrapper : UccSequentialActionProcessor
    {
        /// <summary>
        /// Gets the currently in use base URI
        /// </summary>
        public string RestInterfacePath
        {
            get
            {
                return m_lastRestInterfacePath;
            }
            internal set
            {
                m_lastRestInterfacePath = value;
            }
        }

        /// <summary>
        /// The token is empty whenever no session exists. Connect empties it before each attempt,
        /// and Disconnect empties it whatever the outcome of the logout call.
        /// </summary>
        private string m_authToken = string.Empty;

        private string m_lastRestInterfacePath = string.Empty;

        /// <summary>
        /// The login ID and password from the last Connect are stored so that any request that
        /// receives a 401 can log in again without asking the caller.
        /// </summary>
        private string m_lastLoginId = string.Empty;

        /// <summary>
        /// This holds the caller's SecureString instance, not a copy. If the caller disposes or
        /// clears it, later automatic re-logins use whatever it then contains.
        /// </summary>
        private SecureString m_lastSecurePassword = new SecureString();

        /// <summary>
        /// Set true to enable a quiet operation without dialogs for error popups and no dialogs that importunately ask for something which can break a headless client operation
        /// </summary>
        internal bool IsHeadlessClient
        {
            get;
        }

        /// <summary>
        /// Constructor for a REST wrapper with ucApi logging capability
        /// </summary>
        /// <param name="isHeadlessClient">If this is set true no error popups and no dialogs like file/folder selectors are shown by this wrapper => A headless operation can occur</param>
        /// <param name="loggerName">A logger name to be used (necessary for multiple instance logs)</param>
        public UccRestApiWrapper(bool isHeadlessClient, string loggerName)
        {
            // A headless client gets a logger with the caller's name so that several instances can
            // write to separate logs. Otherwise all instances share the class logger.
            IsHeadlessClient = isHeadlessClient;
            m_logger = IsHeadlessClient ? NLog.LogManager.GetLogger(loggerName) : NLog.LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// A callback handler which is called when the REST client tried to connect to the designated service
        /// </summary>
        /// <param name="connected">If connection could be estalished</param>
        /// <param name="ex">An exception as cause for a connection failure</param>
        /// <param name="errorCode">> 0 if there was an unexpected result delivered from any REST-API function</param>
        /// <param name="errorMessage">An error message if there was an unexpected result delivered from any REST-API function</param>
        public delegate void CallbackRestClientConnectResult(bool connected, Exception ex, int errorCode, string errorMessage);

        /// <summary>
        /// Callback of the asynchronous REST-API operations
        /// </summary>
        /// <param name="restApiResult">Contains the kind of exception which occurred during executing the GET operation</param>
        public delegate void CallbackAsyncRestApiResult(RestApiResult restApiResult);

        /// <summary>
        /// Callback of the <c>PutUserAndAvatar</c> operation
        /// </summary>
        /// <param name="ex">If != null an exception occurred during the operation</param>
        /// <param name="errorCode">> 0 if there was an unexpected result delivered from any REST-API function</param>
        /// <param name="errorMessage">An error message if there was an unexpected result delivered from any REST-API function</param>
        public delegate void CallbackAsyncResult(Exception ex, int errorCode, string errorMessage);

        /// <summary>
        /// Callback of the <c>GetTags</c> operation
        /// </summary>
        /// <param name="tagList">List of <c>UccAddressbookTag</c> retrieved from REST interface</param>
        /// <param name="ex">If != null an exception occurred during retrieval</param>
        /// <param name="errorCode">> 0 if there was an unexpected result delivered from any REST-API function</param>
        /// <param name="errorMessage">An error message if there was an unexpected result delivered from any REST-API function</param>
        public delegate void CallbackAddressbookTagsReceived(List<UccAddressbookTag> tagList, Exception ex, int errorCode, string errorMessage);

        /// <summary>
        /// Callback for the <c>GetSummaryTable</c> query
        /// </summary>
        /// <param name="tagId">The ID of the tag on which the query was executed</param>
        /// <param name="searchTerm">The search term applied to the query, null if not applied</param>
        /// <param name="summaryAttributes">List of attributes which can be used in the summary table</param>
        /// <param name="phoneNumberAttributes">List of attributes which can be used to handle phone numbers</param>
        /// <param name="contactSummaries">The contacts matching the requested summary</param>
        /// <param name="ex">If != null an exception occurred during retrieval</param>
        /// <param name="errorCode">> 0 if there was an unexpected result delivered from any REST-API function</param>
        /// <param name="errorMessage">An error message if there was an unexpected result delivered from any REST-API function</param>
        public delegate void CallbackAddressbookSummaryReceived(string tagId, string searchTerm,
                                                                List<UccAddressbookAttribute> summaryAttributes, List<UccAddressbookAttribute> phoneNumberAttributes,
                                                                List<UccAddressbookEntrySummary> contactSummaries, Exception ex, int errorCode, string errorMessage);

        /// <summary>
        /// Callback for the <c>GetContactDetails</c> query
        /// </summary>
        /// <param name="contactId">The contacts ID which was requested to be read</param>
        /// <param name="contact">The contacts detail record</param>
        /// <param name="ex">If != null an exception occurred during retrieval</param>
        /// <param name="errorCode">> 0 if there was an unexpected result delivered from any REST-API function</param>
        /// <param name="errorMessage">An error message if there was an unexpected result delivered from any REST-API function</param>
        public delegate void CallbackAddressbookEntryReceived(string contactId, UccAddressbookEntry contact, Exception ex, int errorCode, string errorMessage);

        /// <summary>
        /// Callback for the <c>PutContactDetails</c> operation
        /// </summary>
        /// <param name="contactId">The contacts ID which was requested to be written</param>
        /// <param name="contact">The contacts detail record</param>
        /// <param name="ex">If != null an exception occurred during retrieval</param>
        /// <param name="errorCode">> 0 if there was an unexpected result delivered from any REST-API function</param>
        /// <param name="errorMessage">An error message if there was an unexpected result delivered from any REST-API function</param>
        public delegate void CallbackAddressbookEntryWritten(string contactId, UccAddressbookEntry contact, Exception ex, int errorCode, string errorMessage);

        /// <summary>
        /// Callback for the <c>DeleteContacts</c> operation
        /// </summary>
        /// <param name="contactIdsRequested">The IDs of the contacts</param>
        /// <param name="contactIdsDeleted">The IDs of actually deleted entries</param>
        /// <param name="ex">If != null an exception occurred during retrieval</param>
        /// <param name="errorCode">> 0 if there was an unexpected result delivered from any REST-API function</param>
        /// <param name="errorMessage">An error message if there was an unexpected result delivered from any REST-API function</param>
        public delegate void CallbackAddressbookEntriesDeleted(List<string> contactIdsRequested, List<string> contactIdsDeleted, Exception ex, int errorCode, string errorMessage);

        /// <summary>
        /// Callback for the <c>CreateContact</c> operation
        /// </summary>
        /// <param name="contactId">The contacts ID for the newly created address entry</param>
        /// <param name="contact">The contacts detail record</param>
        /// <param name="isExistingContact">True if the contact creation process finds an existing contact instead of really creating a new one</param>
        /// <param name="ex">If != null an exception occurred during retrieval</param>
        /// <param name="errorCode">> 0 if there was an unexpected result delivered from any REST-API function</param>
        /// <param name="errorMessage">An error message if there was an unexpected result delivered from any REST-API function</param>
        public delegate void CallbackAddressbookEntryCreated(string contactId, UccAddressbookEntry contact, bool isExistingContact, Exception ex, int errorCode, string errorMessage);

        /// <summary>
        /// Callback for the <c>GetFunctionKeys</c> operation
        /// </summary>
        /// <param name="functionKeys">Function keys</param>
        /// <param name="ex">If != null an exception occurred during retrieval</param>
        /// <param name="errorCode">> 0 if there was an unexpected result delivered from any REST-API function</param>
        /// <param name="errorMessage">An error message if there was an unexpected result delivered from any REST-API function</param>
        public delegate void CallbackFunctionKeysGetAllFunctionKeys(List<FunctionKey> functionKeys, Exception ex, int errorCode, string errorMessage);

        /// <summary>
        /// Callback for the <c>GetEditFunctionKey</c> operation
        /// </summary>
        /// <param name="functionKeyId">Function key ID</param>
        /// <param name="editFunctionKey">Edit function key</param>
        /// <param name="ex">If != null an exception occurred during retrieval</param>
        /// <param name="errorCode">> 0 if there was an unexpected result delivered from any REST-API function</param>
        /// <param name="errorMessage">An error message if there was an unexpected result delivered from any REST-API function</param>
        public delegate void CallbackFunctionKeysGetEditFunctionKey(string functionKeyId, EditFunctionKey editFunctionKey, Exception ex, int errorCode, string errorMessage);

        /// <summary>
        /// Callback for the <c>GetEditFunctionKeyDefaults</c> operation
        /// </summary>
        /// <param name="editFunctionKey">Edit function key</param>
        /// <param name="ex">If != null an exception occurred during retrieval</param>
        /// <param name="errorCode">> 0 if there was an unexpected result delivered from any REST-API function</param>
        /// <param name="errorMessage">An error message if there was an unexpected result delivered from any REST-API function</param>
        public delegate void CallbackFunctionKeysGetEditFunctionKeyDefaults(EditFunctionKey editFunctionKey, Exception ex, int errorCode, string errorMessage);

        /// <summary>
        /// Callback for the <c>UpdateFunctionKeySet</c> operation
        /// </summary>
        /// <param name="functionKeySetError">Error descriptors when functionKeys param of method UpdateFunctionKeySet contained a faulty data set</param>
        /// <param name="functionKeys">Set of changed function keys</param>
        /// <param name="ex">If != null an exception occurred during retrieval</param>
        /// <param name="errorCode">> 0 if there was an unexpected result delivered from any REST-API function</param>
        /// <param name="errorMessage">An error message if there was an unexpected result delivered from any REST-API function</param>
        public delegate void CallbackFunctionKeysUpdateFunctionKeySet(List<FunctionKey> functionKeys, Exception ex, int errorCode, string errorMessage, List<FunctionKeySetError> functionKeySetError, DialogResult dialogResult);

        /// <summary>
        /// Callback for the <c>ProvisionFunctionKeySet</c> operation
        /// </summary>
        /// <param name="phoneId">Phone ID, for which the Function keys should be provisioned</param>
        /// <param name="ex">If != null an exception occurred during retrieval</param>
        /// <param name="errorCode">> 0 if there was an unexpected result delivered from any REST-API function</param>
        /// <param name="errorMessage">An error message if there was an unexpected result delivered from any REST-API function</param>
        public delegate void CallbackFunctionKeysProvisioned(string phoneId, Exception ex, int errorCode, string errorMessage, DialogResult dialogResult);

        /// <summary>
        /// Callback for the <c>GetPhonesForFunctionKeySet</c> operation
        /// </summary>
        /// <param name="phones">Phones</param>
        /// <param name="ex">If != null an exception occurred during retrieval</param>
        /// <param name="errorCode">> 0 if there was an unexpected result delivered from any REST-API function</param>
        /// <param name="errorMessage">An error message if there was an unexpected result delivered from any REST-API function</param>
        public delegate void CallbackFunctionKeysGetPhones(List<string> phones, Exception ex, int errorCode, string errorMessage);

        /// <summary>
        /// Retrieves a UccAddressbookAttribute object list for a given block. The list contains details about the attributes specified by the server.
        /// It contains the attributes name, displayKey and i18nDisplayName.
        /// </summary>
        /// <param name="block"></param>
        /// <param name="blockAttributes"></param>
        internal static void GetBlockAttributes(Block block, ref List<UccAddressbookAttribute> blockAttributes)
        {
            // Errors are only logged. The caller may get a list that is empty or only partly
            // filled, never an exception.
            try
            {
                // The caller's list is reused and cleared when one is passed in. Otherwise a new
                // list is created, so after the call the ref argument is never null.
                if (blockAttributes == null)
                {
                    blockAttributes = new List<UccAddressbookAttribute>();
                }
                else
                {
                    blockAttributes.Clear();
                }
                // A null block or a block without attributes leaves the list empty.
                var attributes = block?.Attributes;
                if (attributes != null)
                {
                    foreach (var attribute in attributes)
                    {
                        m_loggerStatic.Trace($"Attribute name: {attribute.Name}, display key: {attribute.DisplayKey}, localization: {attribute.I18nDisplayName}");
                        blockAttributes.Add(new UccAddressbookAttribute(attribute));
                    }
                }
            }
            catch (Exception exception)
            {
                m_loggerStatic.ErrorException("", exception);
            }
        }

        /// <summary>
        /// This logger is static, so the static helpers can log without an instance. It is always
        /// the class logger, even for headless instances.
        /// </summary>
        private static readonly NLog.Logger m_loggerStatic = NLog.LogManager.GetCurrentClassLogger();

        ///////////////
        // INTERNALS //
        ///////////////

        internal static string GetErrorMessageFromApiException(IO.Swagger.Client.ApiException apiException)
        {
            // The message is read from the "message" field of the JSON error body. If the body is
            // not JSON or has no such field, the exception's own Message is returned instead. For
            // example, {"message":"Access denied"} gives "Access denied".
            string result = string.Empty;
            try
            {
                dynamic x = JObject.Parse(apiException.ErrorContent.ToString());
                if (x != null)
                {
                    // A missing "message" key makes this throw. The catch below then falls back to
                    // the exception message.
                    result = x["message"].ToString();
                }
            }
            catch (Exception)
            {
                result = apiException.Message;
            }
            return result;
        }
    }

    // Main wrapper, addressbook
    public partial class UccRestApiWrapper : UccSequentialActionProcessor
    {
        /// <summary>
        /// This is null while no session exists. Every request method checks it, or calls through
        /// it null-conditionally, before using it.
        /// </summary>
        private IO.Swagger.Api.DefaultApi m_defaultApi;

        /// <summary>
        /// The user ID is taken from the "me" user at login and is the owner ID for all
        /// managed-conference calls. It stays 0 until the first successful login, and it keeps its
        /// old value if a login returns no user.
        /// </summary>
        private int m_ownUserId;

        /// <summary>
        /// This is a cache of the logged-in user. It is refreshed by Connect, by PutUserAndAvatar
        /// and by GetUserMe, and it is cleared at the start of every Connect.
        /// </summary>
        private IO.Swagger.Model.User m_userMe;

        private readonly NLog.Logger m_logger;

        /// <summary>
        /// Event that shows when a REST client tried to connect and said connection was established or failed
        /// </summary>
        public event CallbackRestClientConnectResult RestClientConnectResult;

        /// <summary>
        /// Initializes the Swagger REST-client against a designated REST-API endpoint.
        /// </summary>
        /// <param name="restInterfaceBasePath">A base path for the REST-API endpoint, e.g. https://pbx.example:443/api/addressbook/2</param>
        /// <param name="loginId">The login ID of the user</param>
        /// <param name="securePassword">The password of the user</param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void ConnectAsync(string restInterfaceBasePath, string loginId, SecureString securePassword)
        {
            // The connect is queued like any other request, so it never overlaps a running
            // request. Requests queued after it run against the new session.
            EnqueueSequentialAction(() =>
            {
                Connect(restInterfaceBasePath, loginId, securePassword);
            }, "Connect", false);
        }

        /// <summary>
        /// Initializes the Swagger REST-client against a designated REST-API endpoint.
        /// </summary>
        /// <param name="restInterfaceBasePath">A base path for the REST-API endpoint, e.g. https://pbx.example:443/api/addressbook/2</param>
        /// <param name="loginId">The login ID of the user</param>
        /// <param name="securePassword">The password of the user</param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void Connect(string restInterfaceBasePath, string loginId, SecureString securePassword)
        {
            // An empty path returns before any state changes. The previous session and the stored
            // credentials stay as they were, and no connect event is raised.
            if (string.IsNullOrEmpty(restInterfaceBasePath))
            {
                return;
            }
            m_logger.Trace($"Addressbook base path: {restInterfaceBasePath}, login id: {loginId}");

            try
            {
                // The credentials are stored before the attempt, so that a later 401 retries with
                // these values even if this login fails.
                m_lastRestInterfacePath = restInterfaceBasePath;
                m_lastLoginId = loginId;
                m_lastSecurePassword = securePassword;
                // Session state is cleared before the attempt. If the login fails, the wrapper is
                // left logged out rather than holding the old token.
                m_authToken = string.Empty;
                m_userMe = null;
                IsLoggedIn = false;
                // TryConnect builds a fresh API client. The field is only replaced on success, so
                // after a failure m_defaultApi may still point to the old client while IsLoggedIn
                // is false.
                if (TryConnect(m_logger, restInterfaceBasePath, loginId, securePassword, out IO.Swagger.Api.DefaultApi defaultApi, out string resultAuthToken, out IO.Swagger.Model.User userMe, out int resultErrorCode, out Exception resultException, out string resultErrorMessage))
                {
                    m_defaultApi = defaultApi;
                    m_authToken = resultAuthToken;
                    IsLoggedIn = true;
                    m_userMe = userMe;
                    if (m_userMe != null)
                    {
                        m_ownUserId = m_userMe.Id.GetValueOrDefault(0);
                    }
                }
                // The event fires after every attempt, whether it succeeded or failed. The
                // automatic re-logins after a 401 go through here too, so subscribers see them as
                // well.
                RestClientConnectResult?.Invoke(IsLoggedIn, resultException, resultErrorCode, resultErrorMessage);
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
            }
        }

        /// <summary>
        /// This performs a full login against a new client without touching any instance state. It
        /// returns true only when a non-empty token was received and no exception occurred. The out
        /// values carry either the new session or the error details.
        /// </summary>
        private static bool TryConnect(NLog.Logger logger, string restInterfaceBasePath, string loginId, SecureString securePassword, out IO.Swagger.Api.DefaultApi defaultApi, out string resultAuthToken, out IO.Swagger.Model.User userMe, out int resultErrorCode, out Exception resultException, out string resultErrorMessage)
        {
            logger.Trace($"Addressbook base path: {restInterfaceBasePath}, login id: {loginId}");
            defaultApi = null;
            resultAuthToken = string.Empty;
            userMe = null;
            resultErrorCode = 0;
            resultErrorMessage = string.Empty;
            resultException = null;

            // Every out value is already set, so an empty path simply reports failure without an
            // error.
            if (string.IsNullOrEmpty(restInterfaceBasePath))
            {
                return false;
            }
            bool success = false;
            try
            {
                defaultApi = new IO.Swagger.Api.DefaultApi(restInterfaceBasePath);
                resultAuthToken = string.Empty;
                // Set protocol version 2 (important for JSON de/serialization of datetime values)
                defaultApi.Configuration.AddDefaultHeader("X-Version", "2");
                // The default headers must be set before the first request, because every call
                // made through this client sends them.
                defaultApi.Configuration.AddDefaultHeader("accept", "application/json");

                Login loginObj = null;
                try
                {
                    // The server's login object supplies the nonce and the login type. For Active
                    // Directory logins the secret is built differently.
                    loginObj = defaultApi.GetLogin();
                    var activeDirectory = (loginObj.LoginType == Login.LoginTypeEnum.ActiveDirectory);
                    loginObj.Secret = UcClient.PasswordEncryption.GetRestSecret(loginId, loginObj.Nonce, securePassword, activeDirectory);
                }
                catch (IO.Swagger.Client.ApiException apiException)
                {
                    // If the login object cannot be fetched, a local random nonce and an internal
                    // login type are used instead. The login below is then attempted anyway, and
                    // it is that login's result that counts.
                    logger.Error($"Could not get login object. Error: {apiException.ErrorCode}, {apiException.Message}, {apiException.ErrorContent}");

                    loginObj = new Login()
                    {
                        LoginType = Login.LoginTypeEnum.Internal,
                        Nonce = Guid.NewGuid().ToString()
                    };
                    logger.Trace("Fallback with local nonce");
                    loginObj.Secret = UcClient.PasswordEncryption.GetRestSecret(loginId, loginObj.Nonce, securePassword, false);
                }
                catch (Exception exception)
                {
                    logger.ErrorException("Could not get login object.", exception);

                    loginObj = new Login()
                    {
                        LoginType = Login.LoginTypeEnum.Internal,
                        Nonce = Guid.NewGuid().ToString()
                    };
                    logger.Trace("Fallback with local nonce");
                    loginObj.Secret = UcClient.PasswordEncryption.GetRestSecret(loginId, loginObj.Nonce, securePassword, false);
                }

                // A null response ends the attempt as a failure without setting any error details.
                var authToken = defaultApi.Login(loginObj);
                if (authToken == null)
                {
                    return false;
                }
                resultAuthToken = authToken.Token;
                logger.Trace($"AuthToken received: {!string.IsNullOrEmpty(resultAuthToken)}");
                // Success depends only on a non-empty token. The call that reads the user below
                // can still throw, and the catch then turns the result into a failure.
                success = !string.IsNullOrEmpty(resultAuthToken);

                // The token header must be added after the login call, because the login request
                // itself is sent without a token.
                defaultApi.Configuration.AddDefaultHeader("authToken", resultAuthToken);

                // Redirects are followed from here on, for every later request made through this
                // client.
                defaultApi.Configuration.ApiClient.RestClient.FollowRedirects = true;

                // Might consume the token, thus we read 'ME'
                userMe = defaultApi.UsersMeGet();
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                logger.Error($"Could not login. Error: {apiException.ErrorCode}, {apiException.Message}, {apiException.ErrorContent}");
                resultException = apiException;
                resultErrorCode = apiException.ErrorCode;
                resultErrorMessage = GetErrorMessageFromApiException(apiException);
                // On any failure the client and the token are discarded, so the caller never
                // receives a half-initialised client.
                defaultApi = null;
                resultAuthToken = string.Empty;
                success = false;
            }
            catch (Exception exception)
            {
                logger.ErrorException("", exception);
                resultException = exception;
                defaultApi = null;
                resultAuthToken = string.Empty;
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Reads if client is currently logged in.
        /// </summary>
        public bool IsLoggedIn
        {
            get; private set;
        }

        /// <summary>
        /// Disconnects the Swagger REST-client.
        /// </summary>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void DisconnectAsync()
        {
            // Disconnect is queued as essential, unlike the ordinary requests. What that flag
            // changes is decided by the base processor.
            EnqueueSequentialAction(Disconnect, "Disconnect", true);
        }

        /// <summary>
        /// Disconnects the Swagger REST-client.
        /// </summary>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void Disconnect()
        {
            m_logger.Trace("");
            // Without a client or a token there is nothing to log out of, and the state is left
            // unchanged.
            if (m_defaultApi == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(m_authToken))
            {
                return;
            }
            try
            {
                // Logout errors are only logged. The finally block below clears the session in
                // every case.
                m_defaultApi.Logout(m_authToken);
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
            }
            finally
            {
                IsLoggedIn = false;
                m_authToken = string.Empty;
                m_defaultApi = null;
            }
        }

        /// <summary>
        /// Retrieves a list of addressbook tags.
        /// Tags are used to structure addressbooks for example by department.
        /// A tag might be the term "Sales department" that is applied on all contact detail records that belong to the sales department.
        /// When browsing a sales department's employees the UI applies this tag as a selection for the search query.
        /// </summary>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void GetTagsAsync(CallbackAddressbookTagsReceived handler, string languageId)
        {
            m_logger.Trace("");
            EnqueueSequentialAction(() =>
            {
                GetTags(true, handler, languageId);
            }, "GetTags", false);
        }

        /// <summary>
        /// Retrieves the list of addressbook tags; the handler receives a RestApiResultGetTags.
        /// </summary>
        public void GetTagsAsync(CallbackAsyncRestApiResult handler, string languageId)
        {
            GetTagsAsync((tagList, ex, errorCode, errorMessage) => handler?.Invoke(new RestApiResultGetTags(tagList, ex, errorCode, errorMessage)), languageId);
        }

        /// <summary>
        /// This reads all address book tags and replaces their aliases with localized texts. The UI
        /// thread's culture for this call is set from languageId. When withEvent is false, nothing
        /// is reported to the handler and only the returned list counts. If the client is not
        /// logged in, the list is empty.
        /// </summary>
        internal List<UccAddressbookTag> GetTags(bool withEvent, CallbackAddressbookTagsReceived handler, string languageId)
        {
            m_logger.Trace("");

            List<UccAddressbookTag> uccAddressbookTags = new List<UccAddressbookTag>();
            Exception ex = null;
            int errorCode = 0;
            string errorMessage = string.Empty;

            // Set language that is used for the localization of texts that are sent with the http request
            try
            {
                // The culture is changed on the thread that runs the request. An unknown or null
                // languageId is ignored and the previous culture stays.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(languageId);
            }
            catch (Exception)
            {
            }

            // This is the localized "all folders" text in the current UI culture. A tag whose
            // alias equals it is mapped to the fixed "all" folder resource below.
            string defaultTagName = UccUtils.GetString("AddressbookTabPageAllFolders");

            try
            {
                if ((m_defaultApi != null) && IsLoggedIn)
                {
                    List<Tag> tagList = null;
                    var firstRun = true;
                    var redo = false;
                    // The retry loop: a 401 on the first run triggers one re-login and one repeat.
                    // "continue" in a do-while goes to the condition check, and redo is true, so
                    // the call runs again. A second 401, a failed re-login or any other error ends
                    // the loop with the error recorded.
                    do
                    {
                        redo = false;
                        try
                        {
                            // At most 999 tags are requested, starting at offset 0.
                            tagList = m_defaultApi.GetTagList(null, 0, 999);
                        }
                        catch (IO.Swagger.Client.ApiException apiException1)
                        {
                            if (firstRun && (apiException1.ErrorCode == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                firstRun = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastSecurePassword);
                                if ((m_defaultApi != null) && IsLoggedIn)
                                {
                                    m_logger.Info("Login successful. Retry GetTagList");
                                    firstRun = false;
                                    redo = true;
                                    continue;
                                }
                            }
                            m_logger.Error($"Error: {apiException1.ErrorCode}, {apiException1.Message}");
                            ex = apiException1;
                            errorCode = apiException1.ErrorCode;
                            errorMessage = GetErrorMessageFromApiException(apiException1);
                        }
                        catch (Exception generalException)
                        {
                            m_logger.ErrorException("", generalException);
                            ex = generalException;
                        }
                    } while (redo);
                    if (tagList != null)
                    {
                        foreach (var tag in tagList)
                        {
                            m_logger.Trace($"Tag name: {tag.Name}, ID: {tag.Id}, Alias: {tag.Alias}, Owner: {tag.Owner}");
                            // An alias containing this prefix is turned into a resource key by
                            // replacing every '.' with '_'. The localized string for that key
                            // replaces the alias.
                            if (tag.Alias.Contains("de.fensavex.cyteren.addressbook.folder"))
                            {
                                tag.Alias = UccUtils.GetString(tag.Alias.Replace('.', '_'));
                            }
                            else if (tag.Alias == defaultTagName)
                            {
                                tag.Alias = UccUtils.GetString("de_fensavex_cyteren_addressbook_folder_all");
                            }
                            uccAddressbookTags.Add(new UccAddressbookTag(tag));
                        }
                    }
                }
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                ex = apiException;
                errorCode = apiException.ErrorCode;
                errorMessage = GetErrorMessageFromApiException(apiException);
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
                ex = exception;
            }

            // Errors are reported through the handler only, with whatever tags were collected. The
            // method itself never throws.
            if (withEvent && (handler != null))
            {
                handler.Invoke(uccAddressbookTags, ex, errorCode, errorMessage);
            }
            return uccAddressbookTags;
        }

        /// <summary>
        /// Host the summary, attributeList and the contacts that span the total result of the query.
        /// </summary>
        /// <param name="tagId">The address book entry ID</param>
        /// <param name="searchTerm">Text for searching in the entries.</param>
        /// <param name="page">Page index in results (0-n)</param>
        /// <param name="pageSize">Address count per result page</param>
        /// <param name="sortBy">Attribute by which to sort</param>
        /// <param name="ascending">Sort by descending or ascending</param>
        /// <param name="handler">Response handler</param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void GetSummaryTableAsync(string tagId, string searchTerm, int page, int pageSize,
                                        string sortBy, bool ascending, CallbackAddressbookSummaryReceived handler)
        {
            // These locals only satisfy the out parameters. The results reach the caller through
            // the handler.
            List<UccAddressbookAttribute> summaryAttributes = null;
            List<UccAddressbookAttribute> phoneNumberAttributes = null;
            List<UccAddressbookEntrySummary> contactSummaries = null;
            EnqueueSequentialAction(() =>
            {
                GetSummaryTable(tagId, searchTerm, page, pageSize, sortBy, ascending, out summaryAttributes, out phoneNumberAttributes, out contactSummaries, true, handler);
            }, "GetSummaryTable", false);
        }

        /// <summary>
        /// This runs one page of the contact query and fills the attribute lists and summaries.
        /// Every out list is non-null, and the lists stay empty if the call fails or the client is
        /// not logged in.
        /// </summary>
        public void GetSummaryTable(string tagId, string searchTerm, int page, int pageSize,
                                        string sortBy, bool ascending,
                                        out List<UccAddressbookAttribute> summaryAttributes, out List<UccAddressbookAttribute> phoneNumberAttributes, out List<UccAddressbookEntrySummary> contactSummaries,
                                        bool withEvent, CallbackAddressbookSummaryReceived handler)
        {
            m_logger.Trace($"Tag ID: {tagId}, search term: {searchTerm}");
            Exception ex = null;
            int errorCode = 0;
            string errorMessage = string.Empty;
            contactSummaries = new List<UccAddressbookEntrySummary>();
            summaryAttributes = new List<UccAddressbookAttribute>();
            phoneNumberAttributes = new List<UccAddressbookAttribute>();
            try
            {
                if ((m_defaultApi != null) && IsLoggedIn)
                {
                    List<string> selectTag = null;
                    // An empty tagId sends no tag filter, so the query covers all folders.
                    if (!string.IsNullOrEmpty(tagId))
                    {
                        selectTag = new List<string>() { tagId };
                    }
                    string term = null;
                    // A null or empty term sends no search filter. A term made only of spaces is
                    // trimmed to an empty string and is still sent.
                    if (!string.IsNullOrEmpty(searchTerm))
                    {
                        term = searchTerm.Trim();
                    }
                    ContactList contactList = null;
                    var firstRun = true;
                    var redo = false;
                    do
                    {
                        redo = false;
                        try
                        {
                            // The sort order is mapped from the bool to the server's "ASC" or
                            // "DESC" text.
                            contactList = m_defaultApi.GetContactList(string.Empty, selectTag, term, page, pageSize, sortBy, ascending ? "ASC" : "DESC");
                        }
                        catch (IO.Swagger.Client.ApiException apiException1)
                        {
                            if (firstRun && (apiException1.ErrorCode == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                firstRun = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastSecurePassword);
                                if ((m_defaultApi != null) && IsLoggedIn)
                                {
                                    m_logger.Info("Login successful. Retry GetContactList");
                                    firstRun = false;
                                    redo = true;
                                    continue;
                                }
                            }
                            m_logger.Error($"Error: {apiException1.ErrorCode}, {apiException1.Message}");
                            ex = apiException1;
                            errorCode = apiException1.ErrorCode;
                            errorMessage = GetErrorMessageFromApiException(apiException1);
                        }
                        catch (Exception generalException)
                        {
                            m_logger.ErrorException("", generalException);
                            ex = generalException;
                        }
                    } while (redo);
                    if (contactList != null)
                    {
                        // The attribute lists describe the columns of the result. They are
                        // refilled on every call.
                        GetBlockAttributes(contactList.SummaryBlockSchema, ref summaryAttributes);
                        GetBlockAttributes(contactList.PhoneNumbersBlockSchema, ref phoneNumberAttributes);

                        foreach (ContactSummary summary in contactList.Contacts)
                        {
                            contactSummaries.Add(new UccAddressbookEntrySummary(summary));
                        }
                    }
                }
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                ex = apiException;
                errorCode = apiException.ErrorCode;
                errorMessage = GetErrorMessageFromApiException(apiException);
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
                ex = exception;
            }
            // The handler receives the original, untrimmed search term.
            if (withEvent && (handler != null))
            {
                handler.Invoke(tagId, searchTerm, summaryAttributes, phoneNumberAttributes,
                                contactSummaries, ex, errorCode, errorMessage);
            }
        }

        /// <summary>
        /// Retrieves a contacts detail record on a contact ID.
        /// void getContact(contactId, options, callback): Gets a contact.
        /// </summary>
        /// <param name="contactId">The contactId, usually a GUID</param>
        /// <param name="handler">Response handler</param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void GetContactDetailsAsync(string contactId, CallbackAddressbookEntryReceived handler)
        {
            m_logger.Trace("");
            UccAddressbookEntry addressbookEntry = null;
            EnqueueSequentialAction(() =>
            {
                GetContactDetails(contactId, out addressbookEntry, handler);
            }, "GetContactDetails", false);
        }

        /// <summary>
        /// Retrieves a contacts detail record on a contact ID; the handler receives a RestApiResultAddressBookEntry.
        /// </summary>
        public void GetContactDetailsAsync(string contactId, CallbackAsyncRestApiResult handler)
        {
            GetContactDetailsAsync(contactId, (id, contact, ex, errorCode, errorMessage) => handler?.Invoke(new RestApiResultAddressBookEntry(id, contact, false, ex, errorCode, errorMessage)));
        }

        /// <summary>
        /// Retrieves a contacts detail record on a contact ID.
        /// </summary>
        /// <param name="contactId">The contactId, usually a GUID</param>
        /// <param name="addressbookEntry">Retrieved object with addressbook entry details</param>
        /// <param name="handler">Response handler</param>
        public void GetContactDetails(string contactId, out UccAddressbookEntry addressbookEntry, CallbackAddressbookEntryReceived handler)
        {
            m_logger.Trace($"ID: {contactId}");
            Exception ex = null;
            int errorCode = 0;
            string errorMessage = string.Empty;
            // The returned entry is never null. If the read fails, it holds only the requested ID
            // with empty tags and blocks.
            addressbookEntry = new UccAddressbookEntry(contactId, string.Empty);

            try
            {
                if ((m_defaultApi != null) && IsLoggedIn)
                {
                    // This is used to map the default folder alias, as in GetTags. It depends on
                    // the current thread culture.
                    string defaultTagName = UccUtils.GetString("AddressbookTabPageAllFolders");

                    Contact addressbookEntryTemp = null;
                    var firstRun = true;
                    var redo = false;
                    do
                    {
                        redo = false;
                        try
                        {
                            addressbookEntryTemp = m_defaultApi.GetContact(contactId);
                        }
                        catch (IO.Swagger.Client.ApiException apiException1)
                        {
                            if (firstRun && (apiException1.ErrorCode == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                firstRun = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastSecurePassword);
                                if ((m_defaultApi != null) && IsLoggedIn)
                                {
                                    m_logger.Info("Login successful. Retry GetContact");
                                    firstRun = false;
                                    redo = true;
                                    continue;
                                }
                            }
                            m_logger.Error($"Error: {apiException1.ErrorCode}, {apiException1.Message}");
                            ex = apiException1;
                            errorCode = apiException1.ErrorCode;
                            errorMessage = GetErrorMessageFromApiException(apiException1);
                        }
                        catch (Exception generalException)
                        {
                            m_logger.ErrorException("", generalException);
                            ex = generalException;
                        }
                    } while (redo);
                    if (addressbookEntryTemp != null)
                    {
                        // Editable keeps the entry's default when the server leaves it unset.
                        if (addressbookEntryTemp.Editable.HasValue)
                        {
                            addressbookEntry.Editable = addressbookEntryTemp.Editable.Value;
                        }
                        addressbookEntry.JabberId = addressbookEntryTemp.JabberId;
                        if (addressbookEntryTemp.Tags != null)
                        {
                            foreach (Tag tag in addressbookEntryTemp.Tags)
                            {
                                if (tag.Alias.Contains("de.fensavex.cyteren.addressbook.folder"))
                                {
                                    tag.Alias = UccUtils.GetString(tag.Alias.Replace('.', '_'));
                                }
                                else if (tag.Alias == defaultTagName)
                                {
                                    tag.Alias = UccUtils.GetString("de_fensavex_cyteren_addressbook_folder_all");
                                }
                                addressbookEntry.Tags.Add(new UccAddressbookTag(tag));
                            }
                        }
                        if (addressbookEntryTemp.Blocks != null)
                        {
                            foreach (Block block in addressbookEntryTemp.Blocks)
                            {
                                addressbookEntry.Blocks.Add(new UccAddressbookEntryBlock(block));
                            }
                        }

                        // The login ID is taken from the Jabber ID only when one is present.
                        if (!string.IsNullOrEmpty(addressbookEntryTemp.JabberId))
                        {
                            addressbookEntry.SetLoginId(addressbookEntryTemp.JabberId);
                        }
                    }
                }
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                ex = apiException;
                errorCode = apiException.ErrorCode;
                errorMessage = GetErrorMessageFromApiException(apiException);
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
                ex = exception;
            }
            // This handler is called even when the client is not logged in. It then receives the
            // empty entry and no error.
            if (handler != null)
            {
                handler.Invoke(contactId, addressbookEntry, ex, errorCode, errorMessage);
            }
        }

        /// <summary>
        /// Saves a contacts detail record with a given contact ID.
        /// void postContact(contact, createNewContact, options, callback): Posts a contact.
        /// void putContact(contactId, contact, options, callback): Puts a contact.
        /// </summary>
        /// <param name="addressbookEntry"></param>
        /// <param name="createNewContact"></param>
        /// <param name="handler">Response handler</param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void PutContactDetailsAsync(UccAddressbookEntry addressbookEntry, bool createNewContact, CallbackAddressbookEntryWritten handler)
        {
            m_logger.Trace("");
            EnqueueSequentialAction(() =>
            {
                PutContactDetails(addressbookEntry, createNewContact, handler);
            }, "PutContactDetails", false);
        }

        /// <summary>
        /// Saves a contacts detail record; the handler receives a RestApiResultAddressBookEntry.
        /// </summary>
        public void PutContactDetailsAsync(UccAddressbookEntry addressbookEntry, bool createNewContact, CallbackAsyncRestApiResult handler)
        {
            PutContactDetailsAsync(addressbookEntry, createNewContact, (id, contact, ex, errorCode, errorMessage) => handler?.Invoke(new RestApiResultAddressBookEntry(id, contact, false, ex, errorCode, errorMessage)));
        }

        /// <summary>
        /// Saves a contacts detail record with a given contact ID.
        /// </summary>
        /// <param name="addressbookEntry"></param>
        /// <param name="createNewContact"></param>
        /// <param name="handler">Response handler</param>
        public void PutContactDetails(UccAddressbookEntry addressbookEntry, bool createNewContact, CallbackAddressbookEntryWritten handler)
        {
            // addressbookEntry must not be null. It is dereferenced here, outside the try block.
            m_logger.Trace($"ID: {addressbookEntry.ID}, is new contact: {createNewContact}");
            Exception ex = null;
            int errorCode = 0;
            string errorMessage = string.Empty;
            try
            {
                if ((m_defaultApi != null) && IsLoggedIn)
                {
                    // The server model is rebuilt from the wrapper entry. Tags and blocks are
                    // always sent as lists, empty when the entry has none.
                    var contact = new Contact()
                    {
                        Id = addressbookEntry.ID,
                        Editable = addressbookEntry.Editable,
                        Tags = new List<Tag>(),
                        Blocks = new List<Block>()
                    };
                    if (addressbookEntry.Tags != null)
                    {
                        foreach (var uccTag in addressbookEntry.Tags)
                        {
                            Tag tempTag = new Tag()
                            {
                                Id = uccTag.ID,
                                Name = uccTag.Name,
                                Owner = uccTag.Owner,
                                Alias = uccTag.Alias
                            };
                            contact.Tags.Add(tempTag);
                            m_logger.Trace($"Tag: {tempTag.Id}, {tempTag.Name}, {tempTag.Alias}");
                        }
                    }
                    if (addressbookEntry.Blocks != null)
                    {
                        foreach (var uccBlock in addressbookEntry.Blocks)
                        {
                            Block tempBlock = new Block()
                            {
                                Name = uccBlock.BlockName,
                                Attributes = new List<IO.Swagger.Model.Attribute>()
                            };
                            m_logger.Trace($"Block: {tempBlock.Name}");
                            foreach (var uccAttribute in uccBlock.BlockAttributes)
                            {
                                IO.Swagger.Model.Attribute tempAttribute = new IO.Swagger.Model.Attribute()
                                {
                                    Name = uccAttribute.Name,
                                    DisplayKey = uccAttribute.DisplayKey,
                                    I18nDisplayName = uccAttribute.I18nDisplayName,
                                    Value = uccAttribute.Value
                                };
                                m_logger.Trace($"Atribute: {tempAttribute.Name} = {tempAttribute.Value}, {tempAttribute.DisplayKey}, {tempAttribute.I18nDisplayName}");
                                if (uccAttribute.AdditionalValues != null)
                                {
                                    // The additional values are copied into a new dictionary, so
                                    // later changes to the wrapper entry do not alter the request.
                                    tempAttribute.AdditionalValues = new Dictionary<string, string>(uccAttribute.AdditionalValues);
                                }
                                tempBlock.Attributes.Add(tempAttribute);
                            }
                            contact.Blocks.Add(tempBlock);
                        }
                    }

                    // The request body is built once, before the retry loop, so a retry after
                    // re-login sends the same contact.
                    var firstRun = true;
                    var redo = false;
                    do
                    {
                        redo = false;
                        try
                        {
                            // A new contact is posted. An existing one is replaced under its ID.
                            if (createNewContact)
                            {
                                m_defaultApi.PostContact(contact);
                            }
                            else
                            {
                                m_defaultApi.PutContact(contact.Id, contact);
                            }
                        }
                        catch (IO.Swagger.Client.ApiException apiException1)
                        {
                            if (firstRun && (apiException1.ErrorCode == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                firstRun = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastSecurePassword);
                                if ((m_defaultApi != null) && IsLoggedIn)
                                {
                                    m_logger.Info("Login successful. Retry PostContact/PutContact");
                                    firstRun = false;
                                    redo = true;
                                    continue;
                                }
                            }
                            m_logger.Error($"Error: {apiException1.ErrorCode}, {apiException1.Message}");
                            ex = apiException1;
                            errorCode = apiException1.ErrorCode;
                            errorMessage = GetErrorMessageFromApiException(apiException1);
                        }
                        catch (Exception generalException)
                        {
                            m_logger.ErrorException("", generalException);
                            ex = generalException;
                        }
                    } while (redo);
                }
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                ex = apiException;
                errorCode = apiException.ErrorCode;
                errorMessage = GetErrorMessageFromApiException(apiException);
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
                ex = exception;
            }

            if (handler != null)
            {
                // The handler receives the caller's entry as it was passed in, not a server echo.
                handler.Invoke(addressbookEntry.ID, addressbookEntry, ex, errorCode, errorMessage);
            }
        }

        /// <summary>
        /// Creates a contacts detail record with a given contact ID.
        /// </summary>
        /// <param name="contactId"></param>
        /// <param name="handler">Response handler</param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void CreateContactAsync(string contactId, string firstName, string lastName, string phoneNumber,
                                        bool searchForExistingContact, string tagId, CallbackAddressbookEntryCreated handler,
                                        string languageId)
        {
            m_logger.Trace("");
            UccAddressbookEntry addressbookEntry = null;
            EnqueueSequentialAction(() =>
            {
                CreateContact(contactId, firstName, lastName, phoneNumber, searchForExistingContact, tagId, out addressbookEntry, handler, languageId);
            }, "CreateContact", false);
        }

        /// <summary>
        /// Creates a contacts detail record; the handler receives a RestApiResultAddressBookEntry.
        /// </summary>
        public void CreateContactAsync(string contactId, string firstName, string lastName, string phoneNumber,
                                        bool searchForExistingContact, string tagId, CallbackAsyncRestApiResult handler,
                                        string languageId)
        {
            CreateContactAsync(contactId, firstName, lastName, phoneNumber, searchForExistingContact, tagId,
                               (id, contact, isExistingContact, ex, errorCode, errorMessage) => handler?.Invoke(new RestApiResultAddressBookEntry(id, contact, isExistingContact, ex, errorCode, errorMessage)),
                               languageId);
        }

        /// <summary>
        /// This sets the value of the first attribute with the given display key, searching block
        /// by block in order. It returns false if no block has such an attribute. Only the first
        /// match is changed.
        /// </summary>
        private static bool SetValue(List<UccAddressbookEntryBlock> blocks, IO.Swagger.Model.Attribute.DisplayKeyEnum displayKey, string value)
        {
            if (blocks == null)
            {
                return false;
            }

            foreach (UccAddressbookEntryBlock block in blocks)
            {
                if (block.BlockAttributes != null)
                {
                    foreach (var attribute in block.BlockAttributes)
                    {
                        if (attribute.DisplayKey == displayKey)
                        {
                            attribute.Value = value;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a contacts detail record with a given contact ID.
        /// </summary>
        /// <param name="contactId"></param>
        /// <param name="addressbookEntry"></param>
        /// <param name="handler">Response handler</param>
        internal void CreateContact(string contactId, string firstName, string lastName, string phoneNumber,
                                    bool searchForExistingContact, string tagId, out UccAddressbookEntry addressbookEntry, CallbackAddressbookEntryCreated handler,
                                    string languageId)
        {
            m_logger.Trace($"Requested contact ID: {contactId}, first name: {firstName}, last name: {lastName}, phone number: {phoneNumber}");
            Exception ex = null;
            int errorCode = 0;
            string errorMessage = string.Empty;
            bool isExistingContact = false;

            // The duplicate search runs only when a phone number is given. Its failure is logged
            // and creation goes on as if nothing was found.
            if (searchForExistingContact && !string.IsNullOrEmpty(phoneNumber))
            {
                try
                {
                    List<UccAddressbookAttribute> summaryAttributes = null;
                    List<UccAddressbookAttribute> phoneNumberAttributes = null;
                    List<UccAddressbookEntrySummary> contactSummaries = null;
                    // Only the first 5 matches, sorted by family name, are fetched. The first of
                    // them is taken as the existing contact.
                    GetSummaryTable(string.Empty, phoneNumber, 0, 5, "familyname", true,
                                    out summaryAttributes, out phoneNumberAttributes, out contactSummaries,
                                    false, null);
                    if (contactSummaries.Count > 0)
                    {
                        m_logger.Trace($"Found {contactSummaries.Count} existing contact(s) for phone number {phoneNumber}");
                        GetContactDetails(contactSummaries[0].ID, out addressbookEntry, null);
                        // This path always calls the handler and always flags the result as an
                        // existing contact.
                        handler.Invoke(addressbookEntry.ID, addressbookEntry, true, null, 0, string.Empty);
                        return;
                    }
                }
                catch (Exception exception)
                {
                    m_logger.ErrorException("", exception);
                }
            }

            // A missing ID is replaced by a new GUID, so the entry always has an ID.
            if (string.IsNullOrEmpty(contactId))
            {
                contactId = Guid.NewGuid().ToString();
            }
            addressbookEntry = new UccAddressbookEntry(contactId, string.Empty);
            m_logger.Trace($"ID: {contactId}");

            try
            {
                if ((m_defaultApi != null) && IsLoggedIn)
                {
                    // Get tags and read default tag
                    var tagList = GetTags(false, null, languageId);
                    if (tagList != null)
                    {
                        // Find and set a default tag
                        UccAddressbookTag tag = null;
                        // Tag preference: first the requested ID, then "folder/all", then the
                        // first name starting with "folder/private", then the first tag other than
                        // "folder/users". The entry gets at most one tag.
                        if (!string.IsNullOrEmpty(tagId))
                        {
                            // Search for requested tag
                            foreach (var t in tagList)
                            {
                                if (tagId == t.ID)
                                {
                                    tag = t;
                                    m_logger.Trace($"Use requested tag: {t.ID}, {t.Name}, {t.Alias}");
                                    break;
                                }
                            }
                        }
                        if (tag == null)
                        {
                            // Search for 'folder all'
                            foreach (var t in tagList)
                            {
                                if (t.Name == "folder/all")
                                {
                                    tag = t;
                                    m_logger.Trace($"Use 'all' tag: {t.ID}, {t.Name}, {t.Alias}");
                                    break;
                                }
                            }
                        }
                        if (tag == null)
                        {
                            // Search for 'folder users/private'
                            foreach (var t in tagList)
                            {
                                if (t.Name.IndexOf("folder/private") == 0)
                                {
                                    tag = t;
                                    m_logger.Trace($"Use users private tag: {t.ID}, {t.Name}, {t.Alias}");
                                    break;
                                }
                            }
                        }
                        if (tag == null)
                        {
                            // Search for first available tag
                            foreach (var t in tagList)
                            {
                                if (t.Name != "folder/users")
                                {
                                    tag = t;
                                    m_logger.Trace($"Use first available tag: {t.ID}, {t.Name}, {t.Alias}");
                                    break;
                                }
                            }
                        }
                        if (tag != null)
                        {
                            addressbookEntry.Tags.Add(new UccAddressbookTag(tag));
                        }
                        else
                        {
                            m_logger.Warn("Could not preselect any tag.");
                        }
                    }

                    // The scheme defines which blocks and attributes a new contact has. Without it
                    // the entry stays without blocks and the given names and number are dropped.
                    ContactsScheme scheme = null;
                    var firstRun = true;
                    var redo = false;
                    do
                    {
                        redo = false;
                        try
                        {
                            scheme = m_defaultApi.GetScheme();
                        }
                        catch (IO.Swagger.Client.ApiException apiException1)
                        {
                            if (firstRun && (apiException1.ErrorCode == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                firstRun = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastSecurePassword);
                                if ((m_defaultApi != null) && IsLoggedIn)
                                {
                                    m_logger.Info("Login successful. Retry GetScheme");
                                    firstRun = false;
                                    redo = true;
                                    continue;
                                }
                            }
                            m_logger.Error($"Error: {apiException1.ErrorCode}, {apiException1.Message}");
                            ex = apiException1;
                            errorCode = apiException1.ErrorCode;
                            errorMessage = GetErrorMessageFromApiException(apiException1);
                        }
                        catch (Exception generalException)
                        {
                            m_logger.ErrorException("", generalException);
                            ex = generalException;
                        }
                    } while (redo);
                    if (scheme?.DetailBlocks != null)
                    {
                        foreach (var block in scheme.DetailBlocks)
                        {
                            addressbookEntry.Blocks.Add(new UccAddressbookEntryBlock(block));
                        }
                        if (!string.IsNullOrEmpty(firstName))
                        {
                            m_logger.Trace($"Set first name: {firstName}");
                            SetValue(addressbookEntry.Blocks, IO.Swagger.Model.Attribute.DisplayKeyEnum.NAME, firstName);
                        }
                        if (!string.IsNullOrEmpty(lastName))
                        {
                            m_logger.Trace($"Set last name: {lastName}");
                            SetValue(addressbookEntry.Blocks, IO.Swagger.Model.Attribute.DisplayKeyEnum.SURNAME, lastName);
                        }
                        if (!string.IsNullOrEmpty(phoneNumber))
                        {
                            m_logger.Trace($"Set phone number: {phoneNumber}");
                            m_logger.Trace("Try PHONE_NUMBER");
                            // The number goes into the first phone attribute that exists, in the
                            // order general, office, private, mobile. It is written only once.
                            if (!SetValue(addressbookEntry.Blocks, IO.Swagger.Model.Attribute.DisplayKeyEnum.PHONENUMBER, phoneNumber))
                            {
                                m_logger.Trace("PHONE_NUMBER attribute not found");
                                m_logger.Trace("Try OFFICE_PHONE_NUMBER");
                                if (!SetValue(addressbookEntry.Blocks, IO.Swagger.Model.Attribute.DisplayKeyEnum.OFFICEPHONENUMBER, phoneNumber))
                                {
                                    m_logger.Trace("OFFICE_PHONE_NUMBER not found");
                                    m_logger.Trace("Try PRIVATE_PHONE_NUMBER");
                                    if (!SetValue(addressbookEntry.Blocks, IO.Swagger.Model.Attribute.DisplayKeyEnum.PRIVATEPHONENUMBER, phoneNumber))
                                    {
                                        m_logger.Trace("PRIVATE_PHONE_NUMBER not found");
                                        m_logger.Trace("Try MOBILE_PHONE_NUMBER");
                                        if (!SetValue(addressbookEntry.Blocks, IO.Swagger.Model.Attribute.DisplayKeyEnum.MOBILEPHONENUMBER, phoneNumber))
                                        {
                                            m_logger.Trace("MOBILE_PHONE_NUMBER not found");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                ex = apiException;
                errorCode = apiException.ErrorCode;
                errorMessage = GetErrorMessageFromApiException(apiException);
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
                ex = exception;
            }

            if (handler != null)
            {
                // When the duplicate search finds nothing, isExistingContact stays false here.
                handler.Invoke(contactId, addressbookEntry, isExistingContact, ex, errorCode, errorMessage);
            }
        }

        /// <summary>
        /// Deletes contacts by their contact IDs.
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="handler">Response handler</param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void DeleteContactsAsync(List<string> ids, CallbackAddressbookEntriesDeleted handler)
        {
            m_logger.Trace("");
            EnqueueSequentialAction(() =>
            {
                DeleteContacts(ids, handler);
            }, "DeleteContacts", false);
        }

        /// <summary>
        /// Deletes contacts by their contact IDs.
        /// </summary>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void DeleteContacts(List<string> ids, CallbackAddressbookEntriesDeleted handler)
        {
            // A null list returns without calling the handler. An empty list reports two empty
            // lists.
            if (ids == null)
            {
                return;
            }
            List<string> idsDeleted = new List<string>();
            Exception ex = null;
            int errorCode = 0;
            string errorMessage = string.Empty;

            try
            {
                // This early return, and the one below it, skip the handler entirely.
                if (m_defaultApi == null)
                {
                    return;
                }
                if (!IsLoggedIn)
                {
                    return;
                }
                // This flag is shared by all IDs, so a single call logs in again at most once. A
                // second 401 on a later ID is reported as an error.
                var firstRun = true;
                // Deletion goes on after a failed ID. Only the last error in the loop is reported,
                // and idsDeleted lists only the IDs that succeeded.
                foreach (var id in ids)
                {
                    m_logger.Trace($"Delete contact with ID {id}");
                    try
                    {
                        var redo = false;
                        do
                        {
                            redo = false;
                            try
                            {
                                m_defaultApi?.DeleteContact(id);
                                // An ID is added only after DeleteContact returned without
                                // throwing.
                                idsDeleted.Add(id);
                            }
                            catch (IO.Swagger.Client.ApiException apiException1)
                            {
                                if (firstRun && (apiException1.ErrorCode == 401))
                                {
                                    m_logger.Warn("Auth token became invalid. Login again.");
                                    firstRun = false;
                                    Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastSecurePassword);
                                    if ((m_defaultApi != null) && IsLoggedIn)
                                    {
                                        m_logger.Info("Login successful. Retry DeleteContact");
                                        firstRun = false;
                                        redo = true;
                                        continue;
                                    }
                                }
                                m_logger.Error($"Error: {apiException1.ErrorCode}, {apiException1.Message}");
                                ex = apiException1;
                                errorCode = apiException1.ErrorCode;
                                errorMessage = GetErrorMessageFromApiException(apiException1);
                            }
                            catch (Exception generalException)
                            {
                                m_logger.ErrorException("", generalException);
                                ex = generalException;
                            }
                        } while (redo);
                    }
                    catch (IO.Swagger.Client.ApiException apiException)
                    {
                        m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                        if (ex == null)
                        {
                            ex = apiException;
                            errorCode = apiException.ErrorCode;
                            errorMessage = GetErrorMessageFromApiException(apiException);
                        }
                    }
                    catch (Exception exception)
                    {
                        m_logger.ErrorException("", exception);
                        if (ex == null)
                        {
                            ex = exception;
                        }
                    }
                }
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                if (ex == null)
                {
                    ex = apiException;
                    errorCode = apiException.ErrorCode;
                    errorMessage = GetErrorMessageFromApiException(apiException);
                }
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
                if (ex == null)
                {
                    ex = exception;
                }
            }

            if (handler != null)
            {
                handler.Invoke(ids, idsDeleted, ex, errorCode, errorMessage);
            }
        }

        /// <summary>
        /// Retrieve all function keys from the server.
        /// </summary>
        /// <param name="handler">Response handler</param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void GetFunctionKeysAsync(CallbackFunctionKeysGetAllFunctionKeys handler)
        {
            m_logger.Trace("");
            EnqueueSequentialAction(() =>
            {
                GetFunctionKeys(handler);
            }, "GetFunctionKeys", false);
        }

        /// <summary>
        /// Retrieve all function keys from the server.
        /// </summary>
        /// <param name="handler">Response handler</param>
        internal void GetFunctionKeys(CallbackFunctionKeysGetAllFunctionKeys handler)
        {
            // This reads all function keys and passes them to the handler. Without a client or
            // session, it returns without calling the handler.
            Exception ex = null;
            int errorCode = 0;
            string errorMessage = string.Empty;
            List<FunctionKey> functionKeys = null;
            try
            {
                if (m_defaultApi == null)
                {
                    return;
                }
                if (!IsLoggedIn)
                {
                    return;
                }
                var firstRun = true;
                try
                {
                    var redo = false;
                    do
                    {
                        redo = false;
                        try
                        {
                            if (m_defaultApi == null)
                            {
                                break;
                            }
                            // This call and the other function key calls pass the fixed argument
                            // "0" and, where the API asks for one, an empty string. They are kept
                            // the same across all of these calls.
                            functionKeys = m_defaultApi.GetFunctionKeys("0", string.Empty);
                        }
                        catch (IO.Swagger.Client.ApiException apiException1)
                        {
                            if (firstRun && (apiException1.ErrorCode == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                firstRun = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastSecurePassword);
                                if ((m_defaultApi != null) && IsLoggedIn)
                                {
                                    m_logger.Info("Login successful. Retry.");
                                    firstRun = false;
                                    redo = true;
                                    continue;
                                }
                            }
                            m_logger.Error($"Error: {apiException1.ErrorCode}, {apiException1.Message}");
                            ex = apiException1;
                            errorCode = apiException1.ErrorCode;
                            errorMessage = GetErrorMessageFromApiException(apiException1);
                        }
                        catch (Exception generalException)
                        {
                            m_logger.ErrorException("", generalException);
                            ex = generalException;
                        }
                    } while (redo);
                }
                catch (IO.Swagger.Client.ApiException apiException)
                {
                    m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                    if (ex == null)
                    {
                        ex = apiException;
                        errorCode = apiException.ErrorCode;
                        errorMessage = GetErrorMessageFromApiException(apiException);
                    }
                }
                catch (Exception exception)
                {
                    m_logger.ErrorException("", exception);
                    if (ex == null)
                    {
                        ex = exception;
                    }
                }
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                if (ex == null)
                {
                    ex = apiException;
                    errorCode = apiException.ErrorCode;
                    errorMessage = GetErrorMessageFromApiException(apiException);
                }
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
                if (ex == null)
                {
                    ex = exception;
                }
            }

            if (handler != null)
            {
                handler.Invoke(functionKeys, ex, errorCode, errorMessage);
            }
        }

        /// <summary>
        /// Retrieve a specific function key from the server.
        /// </summary>
        /// <param name="functionKeyId"></param>
        /// <param name="handler">Response handler</param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void GetEditFunctionKeyAsync(string functionKeyId, CallbackFunctionKeysGetEditFunctionKey handler)
        {
            m_logger.Trace("");
            EnqueueSequentialAction(() =>
            {
                GetEditFunctionKey(functionKeyId, handler);
            }, "GetEditFunctionKey", false);
        }

        /// <summary>
        /// Retrieve a specific function key from the server.
        /// </summary>
        /// <param name="functionKeyId"></param>
        /// <param name="handler">Response handler</param>
        internal void GetEditFunctionKey(string functionKeyId, CallbackFunctionKeysGetEditFunctionKey handler)
        {
            // This works like GetFunctionKeys for one key. On failure the handler gets a null key
            // together with the error.
            Exception ex = null;
            int errorCode = 0;
            string errorMessage = string.Empty;
            EditFunctionKey editFunctionKey = null;
            try
            {
                if (m_defaultApi == null)
                {
                    return;
                }
                if (!IsLoggedIn)
                {
                    return;
                }
                var firstRun = true;
                try
                {
                    var redo = false;
                    do
                    {
                        redo = false;
                        try
                        {
                            if (m_defaultApi == null)
                            {
                                break;
                            }
                            editFunctionKey = m_defaultApi.GetEditFunctionKey("0", functionKeyId);
                        }
                        catch (IO.Swagger.Client.ApiException apiException1)
                        {
                            if (firstRun && (apiException1.ErrorCode == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                firstRun = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastSecurePassword);
                                if ((m_defaultApi != null) && IsLoggedIn)
                                {
                                    m_logger.Info("Login successful. Retry.");
                                    firstRun = false;
                                    redo = true;
                                    continue;
                                }
                            }
                            m_logger.Error($"Error: {apiException1.ErrorCode}, {apiException1.Message}");
                            ex = apiException1;
                            errorCode = apiException1.ErrorCode;
                            errorMessage = GetErrorMessageFromApiException(apiException1);
                        }
                        catch (Exception generalException)
                        {
                            m_logger.ErrorException("", generalException);
                            ex = generalException;
                        }
                    } while (redo);
                }
                catch (IO.Swagger.Client.ApiException apiException)
                {
                    m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                    if (ex == null)
                    {
                        ex = apiException;
                        errorCode = apiException.ErrorCode;
                        errorMessage = GetErrorMessageFromApiException(apiException);
                    }
                }
                catch (Exception exception)
                {
                    m_logger.ErrorException("", exception);
                    if (ex == null)
                    {
                        ex = exception;
                    }
                }
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                if (ex == null)
                {
                    ex = apiException;
                    errorCode = apiException.ErrorCode;
                    errorMessage = GetErrorMessageFromApiException(apiException);
                }
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
                if (ex == null)
                {
                    ex = exception;
                }
            }

            if (handler != null)
            {
                handler.Invoke(functionKeyId, editFunctionKey, ex, errorCode, errorMessage);
            }
        }

        /// <summary>
        /// Retrieve specific function key defaults from the server.
        /// </summary>
        /// <param name="handler">Response handler</param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void GetEditFunctionKeyDefaultsAsync(CallbackFunctionKeysGetEditFunctionKeyDefaults handler)
        {
            m_logger.Trace("");
            EnqueueSequentialAction(() =>
            {
                GetEditFunctionKeyDefaults(handler);
            }, "GetEditFunctionKeyDefaults", false);
        }

        /// <summary>
        /// Retrieve specific function key defaults from the server.
        /// </summary>
        /// <param name="handler">Response handler</param>
        internal void GetEditFunctionKeyDefaults(CallbackFunctionKeysGetEditFunctionKeyDefaults handler)
        {
            // This works like GetFunctionKeys, for the default values of a new key.
            Exception ex = null;
            int errorCode = 0;
            string errorMessage = string.Empty;
            EditFunctionKey editFunctionKey = null;
            try
            {
                if (m_defaultApi == null)
                {
                    return;
                }
                if (!IsLoggedIn)
                {
                    return;
                }
                var firstRun = true;
                try
                {
                    var redo = false;
                    do
                    {
                        redo = false;
                        try
                        {
                            if (m_defaultApi == null)
                            {
                                break;
                            }
                            editFunctionKey = m_defaultApi.GetEditFunctionKeyDefaults();
                        }
                        catch (IO.Swagger.Client.ApiException apiException1)
                        {
                            if (firstRun && (apiException1.ErrorCode == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                firstRun = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastSecurePassword);
                                if ((m_defaultApi != null) && IsLoggedIn)
                                {
                                    m_logger.Info("Login successful. Retry.");
                                    firstRun = false;
                                    redo = true;
                                    continue;
                                }
                            }
                            m_logger.Error($"Error: {apiException1.ErrorCode}, {apiException1.Message}");
                            ex = apiException1;
                            errorCode = apiException1.ErrorCode;
                            errorMessage = GetErrorMessageFromApiException(apiException1);
                        }
                        catch (Exception generalException)
                        {
                            m_logger.ErrorException("", generalException);
                            ex = generalException;
                        }
                    } while (redo);
                }
                catch (IO.Swagger.Client.ApiException apiException)
                {
                    m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                    if (ex == null)
                    {
                        ex = apiException;
                        errorCode = apiException.ErrorCode;
                        errorMessage = GetErrorMessageFromApiException(apiException);
                    }
                }
                catch (Exception exception)
                {
                    m_logger.ErrorException("", exception);
                    if (ex == null)
                    {
                        ex = exception;
                    }
                }
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                if (ex == null)
                {
                    ex = apiException;
                    errorCode = apiException.ErrorCode;
                    errorMessage = GetErrorMessageFromApiException(apiException);
                }
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
                if (ex == null)
                {
                    ex = exception;
                }
            }

            if (handler != null)
            {
                handler.Invoke(editFunctionKey, ex, errorCode, errorMessage);
            }
        }

        /// <summary>
        /// Update a single function key value.
        /// </summary>
        /// <param name="functionKey"></param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void UpdateFunctionKeyAsync(FunctionKey functionKey)
        {
            m_logger.Trace("");
            EnqueueSequentialAction(() =>
            {
                UpdateFunctionKey(functionKey);
            }, "UpdateFunctionKey", false);
        }

        /// <summary>
        /// Update a single function key value.
        /// </summary>
        /// <param name="functionKey"></param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        internal int UpdateFunctionKey(FunctionKey functionKey)
        {
            // This updates a single key and returns 0 on success or when nothing was sent.
            // Otherwise it returns the HTTP error code of the last failure, and it returns 0 for
            // non-API exceptions. There is no handler, so the error message is not kept.
            Exception ex = null;
            int errorCode = 0;
            _ = string.Empty;
            try
            {
                if (m_defaultApi == null)
                {
                    return errorCode;
                }
                if (!IsLoggedIn)
                {
                    return errorCode;
                }
                var firstRun = true;
                try
                {
                    var redo = false;
                    do
                    {
                        redo = false;
                        try
                        {
                            if (m_defaultApi == null)
                            {
                                break;
                            }
                            // functionKey must not be null, because its ID is read here.
                            m_defaultApi.UpdateFunctionKey("0", functionKey.Id, functionKey, string.Empty);
                        }
                        catch (IO.Swagger.Client.ApiException apiException1)
                        {
                            if (firstRun && (apiException1.ErrorCode == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                firstRun = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastSecurePassword);
                                if ((m_defaultApi != null) && IsLoggedIn)
                                {
                                    m_logger.Info("Login successful. Retry.");
                                    firstRun = false;
                                    redo = true;
                                    continue;
                                }
                            }
                            m_logger.Error($"Error: {apiException1.ErrorCode}, {apiException1.Message}");
                            ex = apiException1;
                            errorCode = apiException1.ErrorCode;
                            GetErrorMessageFromApiException(apiException1);
                        }
                        catch (Exception generalException)
                        {
                            m_logger.ErrorException("", generalException);
                            ex = generalException;
                        }
                    } while (redo);
                }
                catch (IO.Swagger.Client.ApiException apiException)
                {
                    m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                    if (ex == null)
                    {
                        ex = apiException;
                        errorCode = apiException.ErrorCode;
                        GetErrorMessageFromApiException(apiException);
                    }
                }
                catch (Exception exception)
                {
                    m_logger.ErrorException("", exception);
                    if (ex == null)
                    {
                        ex = exception;
                    }
                }
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                if (ex == null)
                {
                    ex = apiException;
                    errorCode = apiException.ErrorCode;
                    GetErrorMessageFromApiException(apiException);
                }
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
                if (ex == null)
                {
                    ex = exception;
                }
            }

            return errorCode;
        }



        /// <summary>
        /// Update a set of function keys asynchronously.
        /// </summary>
        /// <param name="functionKeys"></param>
        /// <param name="handler">Response handler</param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void UpdateFunctionKeySetAsync(List<FunctionKey> functionKeys, CallbackFunctionKeysUpdateFunctionKeySet handler, DialogResult dialogResult)
        {
            m_logger.Trace("");
            EnqueueSequentialAction(() =>
            {
                UpdateFunctionKeySet(functionKeys, handler, dialogResult);
            }, "UpdateFunctionKeySet", false);
        }

        /// <summary>
        /// Update a set of function key. This is a blocking method call.
        /// </summary>
        /// <param name="functionKeys"></param>
        /// <param name="handler">Response handler</param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        internal int UpdateFunctionKeySet(List<FunctionKey> functionKeys, CallbackFunctionKeysUpdateFunctionKeySet handler, DialogResult dialogResult)
        {
            // This sends the whole key set in one call and returns its error code. dialogResult is
            // only passed through to the handler, so the caller can tell which dialog action
            // started the update.
            Exception ex = null;
            List<FunctionKeySetError> functionKeyErrors = null;
            int errorCode = 0;
            string errorMessage = string.Empty;
            try
            {
                if (m_defaultApi == null)
                {
                    return errorCode;
                }
                if (!IsLoggedIn)
                {
                    return errorCode;
                }
                var firstRun = true;
                try
                {
                    var redo = false;
                    do
                    {
                        redo = false;
                        try
                        {
                            if (m_defaultApi == null)
                            {
                                break;
                            }
                            m_defaultApi.UpdateFunctionKeySet("0", functionKeys);
                        }
                        catch (IO.Swagger.Client.ApiException apiException1)
                        {
                            if (firstRun && (apiException1.ErrorCode == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                firstRun = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastSecurePassword);
                                if ((m_defaultApi != null) && IsLoggedIn)
                                {
                                    m_logger.Info("Login successful. Retry.");
                                    firstRun = false;
                                    redo = true;
                                    continue;
                                }
                            }
                            m_logger.Error($"Error: {apiException1.ErrorCode}, {apiException1.Message}");
                            ex = apiException1;
                            errorCode = apiException1.ErrorCode;
                            errorMessage = GetErrorMessageFromApiException(apiException1);
                            try
                            {
                                // The error body is read as a list of per-key errors. If it has a
                                // different shape, the list stays null and only the general error
                                // is reported.
                                functionKeyErrors = (List<FunctionKeySetError>)m_defaultApi?.Configuration.ApiClient.Deserialize(apiException1.ErrorRestResponse, typeof(List<FunctionKeySetError>));   // Use this to deserialize an error content to HTTP method indipendent situations
                            }
                            catch (Exception exception)
                            {
                                m_logger.ErrorException("", exception);
                            }
                        }
                        catch (Exception generalException)
                        {
                            m_logger.ErrorException("", generalException);
                            ex = generalException;
                        }
                    } while (redo);
                }
                catch (IO.Swagger.Client.ApiException apiException)
                {
                    m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                    if (ex == null)
                    {
                        ex = apiException;
                        errorCode = apiException.ErrorCode;
                        errorMessage = GetErrorMessageFromApiException(apiException);
                    }
                }
                catch (Exception exception)
                {
                    m_logger.ErrorException("", exception);
                    if (ex == null)
                    {
                        ex = exception;
                    }
                }
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                if (ex == null)
                {
                    ex = apiException;
                    errorCode = apiException.ErrorCode;
                    errorMessage = GetErrorMessageFromApiException(apiException);
                }
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
                if (ex == null)
                {
                    ex = exception;
                }
            }

            if (handler != null)
            {
                handler.Invoke(functionKeys, ex, errorCode, errorMessage, functionKeyErrors, dialogResult);
            }

            return errorCode;
        }

        /// <summary>
        /// Provision the function key set on a phone asynchronously.
        /// </summary>
        /// <param name="phoneId"></param>
        /// <param name="handler">Response handler</param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void ProvisionFunctionKeySetAsync(string phoneId, CallbackFunctionKeysProvisioned handler, DialogResult dialogResult)
        {
            m_logger.Trace("");
            EnqueueSequentialAction(() =>
            {
                ProvisionFunctionKeySet(phoneId, handler, dialogResult);
            }, "ProvisionFunctionKeySet", false);
        }

        /// <summary>
        /// Provision the function key set on a phone. This is a blocking method call.
        /// </summary>
        /// <param name="phoneId"></param>
        /// <param name="handler">Response handler</param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        internal int ProvisionFunctionKeySet(string phoneId, CallbackFunctionKeysProvisioned handler, DialogResult dialogResult)
        {
            // This pushes the key set to a phone and reports the result. The dialogResult is
            // passed through to the handler unchanged.
            Exception ex = null;
            int errorCode = 0;
            string errorMessage = string.Empty;
            try
            {
                if (m_defaultApi == null)
                {
                    return errorCode;
                }
                if (!IsLoggedIn)
                {
                    return errorCode;
                }
                var firstRun = true;
                try
                {
                    var redo = false;
                    do
                    {
                        redo = false;
                        try
                        {
                            if (m_defaultApi == null)
                            {
                                break;
                            }
                            m_defaultApi.PutFunctionKeySetOnPhone("0", phoneId);
                        }
                        catch (IO.Swagger.Client.ApiException apiException1)
                        {
                            if (firstRun && (apiException1.ErrorCode == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                firstRun = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastSecurePassword);
                                if ((m_defaultApi != null) && IsLoggedIn)
                                {
                                    m_logger.Info("Login successful. Retry.");
                                    firstRun = false;
                                    redo = true;
                                    continue;
                                }
                            }
                            m_logger.Error($"Error: {apiException1.ErrorCode}, {apiException1.Message}");
                            ex = apiException1;
                            errorCode = apiException1.ErrorCode;
                            errorMessage = GetErrorMessageFromApiException(apiException1);
                        }
                        catch (Exception generalException)
                        {
                            m_logger.ErrorException("", generalException);
                            ex = generalException;
                        }
                    } while (redo);
                }
                catch (IO.Swagger.Client.ApiException apiException)
                {
                    m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                    if (ex == null)
                    {
                        ex = apiException;
                        errorCode = apiException.ErrorCode;
                        errorMessage = GetErrorMessageFromApiException(apiException);
                    }
                }
                catch (Exception exception)
                {
                    m_logger.ErrorException("", exception);
                    if (ex == null)
                    {
                        ex = exception;
                    }
                }
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                if (ex == null)
                {
                    ex = apiException;
                    errorCode = apiException.ErrorCode;
                    errorMessage = GetErrorMessageFromApiException(apiException);
                }
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
                if (ex == null)
                {
                    ex = exception;
                }
            }

            if (handler != null)
            {
                handler.Invoke(phoneId, ex, errorCode, errorMessage, dialogResult);
            }

            return errorCode;
        }


        /// <summary>
        /// Delete a function key.
        /// </summary>
        /// <param name="functionKeyId"></param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void DeleteFunctionKeyAsync(string functionKeyId)
        {
            m_logger.Trace("");
            EnqueueSequentialAction(() =>
            {
                DeleteFunctionKey(functionKeyId);
            }, "DeleteFunctionKey", false);
        }

        /// <summary>
        /// Delete a function key. This is a blocking method call.
        /// </summary>
        /// <param name="functionKeyId"></param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        internal int DeleteFunctionKey(string functionKeyId)
        {
            // This deletes a key and returns the error code, in the same way as UpdateFunctionKey.
            Exception ex = null;
            int errorCode = 0;
            _ = string.Empty;
            try
            {
                if (m_defaultApi == null)
                {
                    return errorCode;
                }
                if (!IsLoggedIn)
                {
                    return errorCode;
                }
                var firstRun = true;
                try
                {
                    var redo = false;
                    do
                    {
                        redo = false;
                        try
                        {
                            if (m_defaultApi == null)
                            {
                                break;
                            }
                            m_defaultApi.DeleteFunctionKey("0", functionKeyId, string.Empty);
                        }
                        catch (IO.Swagger.Client.ApiException apiException1)
                        {
                            if (firstRun && (apiException1.ErrorCode == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                firstRun = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastSecurePassword);
                                if ((m_defaultApi != null) && IsLoggedIn)
                                {
                                    m_logger.Info("Login successful. Retry.");
                                    firstRun = false;
                                    redo = true;
                                    continue;
                                }
                            }
                            m_logger.Error($"Error: {apiException1.ErrorCode}, {apiException1.Message}");
                            ex = apiException1;
                            errorCode = apiException1.ErrorCode;
                            GetErrorMessageFromApiException(apiException1);
                        }
                        catch (Exception generalException)
                        {
                            m_logger.ErrorException("", generalException);
                            ex = generalException;
                        }
                    } while (redo);
                }
                catch (IO.Swagger.Client.ApiException apiException)
                {
                    m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                    if (ex == null)
                    {
                        ex = apiException;
                        errorCode = apiException.ErrorCode;
                        GetErrorMessageFromApiException(apiException);
                    }
                }
                catch (Exception exception)
                {
                    m_logger.ErrorException("", exception);
                    if (ex == null)
                    {
                        ex = exception;
                    }
                }
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                if (ex == null)
                {
                    ex = apiException;
                    errorCode = apiException.ErrorCode;
                    GetErrorMessageFromApiException(apiException);
                }
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
                if (ex == null)
                {
                    ex = exception;
                }
            }

            return errorCode;
        }

        /// <summary>
        /// Fetching the list of accounts asynchron
        /// </summary>
        /// <param name="handler">Response handler</param>
        public void GetAccountsListAsync(CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace("");
            // The wrapped calls throw instead of catching. The retry helper turns the exceptions
            // into a RestApiResult for the handler.
            EnqueueSequentialActionWithLoginRetry(() =>
            {
                GetAccountsList(handler);
            }, handler, "GetAccountsList", false);
        }

        /// <summary>
        /// Fetch a list of accounts
        /// </summary>
        /// <param name="handler">Response handler</param>
        internal void GetAccountsList(CallbackAsyncRestApiResult handler)
        {
            // m_defaultApi is used without a null check. Errors thrown here reach the retry
            // wrapper, which handles the 401 case.
            List<Account> accounts = m_defaultApi.GetAccountsList();
            try
            {
                if (handler != null)
                {
                    // Create a wrapper object and connect it to the event loop
                    handler.Invoke(new RestApiResultGetAccountList(accounts));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fetching the list of phones for the function key set asynchron
        /// </summary>
        /// <param name="handler">Response handler</param>
        public void GetPhonesForFunctionKeySetAsync(CallbackFunctionKeysGetPhones handler)
        {
            m_logger.Trace("");
            EnqueueSequentialAction(() =>
            {
                GetPhonesForFunctionKeySet(handler);
            }, "GetPhonesForFunctionKeySet", false);
        }

        /// <summary>
        /// Fetching the list of phones for the function key set
        /// </summary>
        /// <param name="handler">Response handler</param>
        internal void GetPhonesForFunctionKeySet(CallbackFunctionKeysGetPhones handler)
        {
            // This works like GetFunctionKeys and returns phone IDs. On failure the handler gets a
            // null list.
            Exception ex = null;
            int errorCode = 0;
            string errorMessage = string.Empty;
            List<string> phones = null;
            try
            {
                if (m_defaultApi == null)
                {
                    return;
                }
                if (!IsLoggedIn)
                {
                    return;
                }
                var firstRun = true;
                try
                {
                    var redo = false;
                    do
                    {
                        redo = false;
                        try
                        {
                            if (m_defaultApi == null)
                            {
                                break;
                            }
                            phones = m_defaultApi.GetPhonesForFunctionKeySet("0");
                        }
                        catch (IO.Swagger.Client.ApiException apiException1)
                        {
                            if (firstRun && (apiException1.ErrorCode == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                firstRun = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastSecurePassword);
                                if ((m_defaultApi != null) && IsLoggedIn)
                                {
                                    m_logger.Info("Login successful. Retry.");
                                    firstRun = false;
                                    redo = true;
                                    continue;
                                }
                            }
                            m_logger.Error($"Error: {apiException1.ErrorCode}, {apiException1.Message}");
                            ex = apiException1;
                            errorCode = apiException1.ErrorCode;
                            errorMessage = GetErrorMessageFromApiException(apiException1);
                        }
                        catch (Exception generalException)
                        {
                            m_logger.ErrorException("", generalException);
                            ex = generalException;
                        }
                    } while (redo);
                }
                catch (IO.Swagger.Client.ApiException apiException)
                {
                    m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                    if (ex == null)
                    {
                        ex = apiException;
                        errorCode = apiException.ErrorCode;
                        errorMessage = GetErrorMessageFromApiException(apiException);
                    }
                }
                catch (Exception exception)
                {
                    m_logger.ErrorException("", exception);
                    if (ex == null)
                    {
                        ex = exception;
                    }
                }
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                if (ex == null)
                {
                    ex = apiException;
                    errorCode = apiException.ErrorCode;
                    errorMessage = GetErrorMessageFromApiException(apiException);
                }
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
                if (ex == null)
                {
                    ex = exception;
                }
            }

            if (handler != null)
            {
                handler.Invoke(phones, ex, errorCode, errorMessage);
            }
        }

        /// <summary>
        /// Fetching a user asynchron
        /// </summary>
        /// <param name="handler">Response handler</param>
        public void GetUserAsync(int userId, CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace("");
            EnqueueSequentialActionWithLoginRetry(() =>
            {
                GetUser(userId, handler);
            }, handler, "GetUserMe", false);
        }

        /// <summary>
        /// Fetching a user
        /// </summary>
        /// <param name="handler">Response handler</param>
        internal void GetUser(int userId, CallbackAsyncRestApiResult handler)
        {
            User user = m_defaultApi.GetUser(userId);
            try
            {
                if (handler != null)
                {
                    // Create a wrapper object and connect it to the event loop
                    handler.Invoke(new RestApiResultGetUser(user));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fetching the current user asynchron
        /// </summary>
        /// <param name="handler">Response handler</param>
        public void GetUserMeAsync(CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace("");
            EnqueueSequentialActionWithLoginRetry(() =>
            {
                GetUserMe(handler);
            }, handler, "GetUserMe", false);
        }

        /// <summary>
        /// Fetching the current user
        /// </summary>
        /// <param name="handler">Response handler</param>
        internal void GetUserMe(CallbackAsyncRestApiResult handler)
        {
            User user = m_defaultApi.UsersMeGet();
            try
            {
                // The cache is updated before the handler runs, so GetCachedUserMe already returns
                // the new user inside the handler.
                m_userMe = user;
                if (handler != null)
                {
                    // Create a wrapper object and connect it to the event loop
                    handler.Invoke(new RestApiResultGetUser(user));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This returns the user from the last successful login or GetUserMe call, without a
        /// request. It is null after a failed Connect.
        /// </summary>
        public User GetCachedUserMe()
        {
            return m_userMe;
        }

        /// <summary>
        /// Fetching the current user with phone numbers asynchron
        /// </summary>
        /// <param name="handler">Response handler</param>
        public void GetUserMeWithPhoneNumbersAsync(CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace("");
            EnqueueSequentialActionWithLoginRetry(() =>
            {
                GetUserMeWithPhoneNumbers(handler);
            }, handler, "GetUserMeWithPhoneNumbers", false);
        }

        /// <summary>
        /// Fetching the current user with phone numbers
        /// </summary>
        /// <param name="handler">Response handler</param>
        internal void GetUserMeWithPhoneNumbers(CallbackAsyncRestApiResult handler)
        {
            // This costs one request per assigned number on top of the user calls. Any failure
            // aborts the whole call, and nothing is reported through a partial result.
            User user = m_defaultApi.UsersMeGet();
            // The configuration is fetched but not used. The request still happens and can still
            // fail.
            var phoneNumberConfig = m_defaultApi.GetPhoneNumberConfig(user.Id);
            var numberAssignments = m_defaultApi.ListPhoneNumberAssignment(user.Id);
            List<string> phoneNumbers = new List<string>();
            List<string> internalNumbers = new List<string>();
            List<string> externalNumbers = new List<string>();
            foreach (var numberAssignment in numberAssignments)
            {
                PhoneNumber phoneNumber = m_defaultApi.GetPhoneNumber(numberAssignment.PhoneNumberId);
                // Only assignments with service ID 1 are listed. A missing service ID counts as 0,
                // so such an assignment is skipped.
                if (numberAssignment.ServiceId.GetValueOrDefault(0) == 1)
                {
                    if (phoneNumber.Type == PhoneNumber.TypeEnum.INTERNAL)
                    {
                        internalNumbers.Add(phoneNumber.Number);
                    }
                    else
                    {
                        // External numbers are formatted as "+national local number". For example,
                        // national prefix 44, local prefix 20 and number 7946 give "+44 20 7946".
                        externalNumbers.Add($"+{phoneNumber.NationalPrefix} {phoneNumber.LocalPrefix} {phoneNumber.Number}");
                    }
                }
            }
            // Internal numbers come first, then external ones. Within each group the server's
            // order is kept.
            phoneNumbers.AddRange(internalNumbers);
            phoneNumbers.AddRange(externalNumbers);
            try
            {
                if (handler != null)
                {
                    // Create a wrapper object and connect it to the event loop
                    handler.Invoke(new RestApiResultGetUser(user, phoneNumbers));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fetching a user with phone numbers asynchron
        /// </summary>
        /// <param name="handler">Response handler</param>
        public void GetUserWithPhoneNumbersAsync(int userId, CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace("");
            EnqueueSequentialActionWithLoginRetry(() =>
            {
                GetUserWithPhoneNumbers(userId, handler);
            }, handler, "GetUserMeWithPhoneNumbers", false);
        }

        /// <summary>
        /// Fetching a user with phone numbers
        /// </summary>
        /// <param name="handler">Response handler</param>
        internal void GetUserWithPhoneNumbers(int userId, CallbackAsyncRestApiResult handler)
        {
            User user = m_defaultApi.GetUser(userId);
            // This works like GetUserMeWithPhoneNumbers for a user given by ID, without fetching
            // the number configuration.
            var numberAssignments = m_defaultApi.ListPhoneNumberAssignment(user.Id);
            List<string> phoneNumbers = new List<string>();
            List<string> internalNumbers = new List<string>();
            List<string> externalNumbers = new List<string>();
            foreach (var numberAssignment in numberAssignments)
            {
                PhoneNumber phoneNumber = m_defaultApi.GetPhoneNumber(numberAssignment.PhoneNumberId);
                if (numberAssignment.ServiceId.GetValueOrDefault(0) == 1)
                {
                    if (phoneNumber.Type == PhoneNumber.TypeEnum.INTERNAL)
                    {
                        internalNumbers.Add(phoneNumber.Number);
                    }
                    else
                    {
                        externalNumbers.Add($"+{phoneNumber.NationalPrefix} {phoneNumber.LocalPrefix} {phoneNumber.Number}");
                    }
                }
            }
            phoneNumbers.AddRange(internalNumbers);
            phoneNumbers.AddRange(externalNumbers);
            try
            {
                if (handler != null)
                {
                    // Create a wrapper object and connect it to the event loop
                    handler.Invoke(new RestApiResultGetUser(user, phoneNumbers));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fetching the list of users asynchron
        /// </summary>
        /// <param name="handler">Response handler</param>
        public void GetUserListAsync(CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace("");
            EnqueueSequentialActionWithLoginRetry(() =>
            {
                GetUserList(handler);
            }, handler, "GetUserList", false);
        }

        /// <summary>
        /// Fetching the list of users
        /// </summary>
        /// <param name="handler">Response handler</param>
        internal void GetUserList(CallbackAsyncRestApiResult handler)
        {
            List<User> users = m_defaultApi.GetUsers(null);
            try
            {
                if (handler != null)
                {
                    // Create a wrapper object and connect it to the event loop
                    handler.Invoke(new RestApiResultGetUserList(users));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Save user profile
        /// Optionally allows setting the user's avatar image asynchron
        /// </summary>
        /// <param name="userId">The user ID</param>
        /// <param name="user">User object. Set null if avatarFilePath should be used.</param>
        /// <param name="currentPassword">The current password</param>
        /// <param name="avatarFilePath">File path to the avatar image to use. Set to null if no file to use.</param>
        /// <param name="deleteAvatar">If no avatarFilePath is set and this parameter is set true an existing avatar is deleted</param>
        /// <param name="handler">Saving details received response handler</param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        public void PutUserAndAvatarAsync(int userId, User user, SecureString currentPassword, string avatarFilePath, bool deleteAvatar, CallbackAsyncResult handler)
        {
            m_logger.Trace("");
            EnqueueSequentialAction(() =>
            {
                PutUserAndAvatar(userId, user, currentPassword, avatarFilePath, deleteAvatar, handler);
            }, "PutUser", false);
        }

        /// <summary>
        /// Save user profile
        /// Optionally allows setting the user's avatar image
        /// </summary>
        /// <param name="userId">The user ID</param>
        /// <param name="user">User object. Set null if avatarFilePath should be used.</param>
        /// <param name="currentPassword">The current password</param>
        /// <param name="avatarFilePath">File path to the avatar image to use. Set to null if no file to use.</param>
        /// <param name="deleteAvatar">If no avatarFilePath is set and this parameter is set true an existing avatar is deleted</param>
        /// <param name="handler">Saving details received response handler</param>
        /// <remarks>Add exception handling to call, might throw rest client exceptions.</remarks>
        internal void PutUserAndAvatar(int userId, User user, SecureString currentPassword, string avatarFilePath, bool deleteAvatar, CallbackAsyncResult handler)
        {
            // This saves the profile and the avatar. The current password is checked first by a
            // full new login with it. A wrong password ends the call with a localized
            // access-denied message instead of the server text.
            Exception ex = null;
            int errorCode = 0;
            string errorMessage = string.Empty;
            try
            {
                // A successful check replaces the session, so later requests use the new token.
                // The stored password for re-logins stays the one given to Connect, not
                // currentPassword.
                if (TryConnect(m_logger, m_lastRestInterfacePath, m_lastLoginId, currentPassword, out IO.Swagger.Api.DefaultApi defaultApi, out string resultAuthToken, out IO.Swagger.Model.User userMe, out errorCode, out ex, out errorMessage))
                {
                    m_defaultApi = defaultApi;
                    m_authToken = resultAuthToken;
                    IsLoggedIn = true;
                    m_userMe = userMe;
                    if (m_userMe != null)
                    {
                        m_ownUserId = m_userMe.Id.GetValueOrDefault(0);
                    }
                }
                else
                {
                    if (handler != null)
                    {
                        handler.Invoke(ex, errorCode, UccUtils.GetString("ErrorSaveProfileWrongPasswordAccessDenied"));
                    }
                    return;
                }

                if (m_defaultApi == null)
                {
                    return;
                }
                if (!IsLoggedIn)
                {
                    return;
                }
                var firstRun = true;
                try
                {
                    var redo = false;
                    do
                    {
                        redo = false;
                        try
                        {
                            if (m_defaultApi == null)
                            {
                                break;
                            }
                            // The user and the avatar are sent in the same try block. If the first
                            // call fails, the avatar is not sent. A retry after a 401 sends the
                            // user again.
                            if (user != null)
                            {
                                m_defaultApi.PutUser(userId, user);
                            }
                            // A file path has priority: deleteAvatar is only honoured when no path
                            // is given.
                            if (!string.IsNullOrEmpty(avatarFilePath))
                            {
                                // The whole file is read into memory. A missing file ends up in
                                // the general catch, without an HTTP code.
                                byte[] fileBytes = System.IO.File.ReadAllBytes(avatarFilePath);
                                m_defaultApi.PutAvatar(fileBytes, userId);
                            }
                            else if (deleteAvatar)
                            {
                                m_defaultApi.DeleteAvatar(userId);
                            }
                        }
                        catch (IO.Swagger.Client.ApiException apiException1)
                        {
                            if (firstRun && (apiException1.ErrorCode == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                firstRun = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastSecurePassword);
                                if ((m_defaultApi != null) && IsLoggedIn)
                                {
                                    m_logger.Info("Login successful. Retry.");
                                    firstRun = false;
                                    redo = true;
                                    continue;
                                }
                            }
                            m_logger.Error($"Error: {apiException1.ErrorCode}, {apiException1.Message}");
                            ex = apiException1;
                            errorCode = apiException1.ErrorCode;
                            errorMessage = GetErrorMessageFromApiException(apiException1);
                        }
                        catch (Exception generalException)
                        {
                            m_logger.ErrorException("", generalException);
                            ex = generalException;
                        }
                    } while (redo);
                }
                catch (IO.Swagger.Client.ApiException apiException)
                {
                    m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                    if (ex == null)
                    {
                        ex = apiException;
                        errorCode = apiException.ErrorCode;
                        errorMessage = GetErrorMessageFromApiException(apiException);
                    }
                }
                catch (Exception exception)
                {
                    m_logger.ErrorException("", exception);
                    if (ex == null)
                    {
                        ex = exception;
                    }
                }
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                if (ex == null)
                {
                    ex = apiException;
                    errorCode = apiException.ErrorCode;
                    errorMessage = GetErrorMessageFromApiException(apiException);
                }
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
                if (ex == null)
                {
                    ex = exception;
                }
            }

            if (handler != null)
            {
                handler.Invoke(ex, errorCode, errorMessage);
            }
        }

        /// <summary>
        /// Changes the user's password asynchron
        /// </summary>
        /// <param name="loginId">The login ID of the user</param>
        /// <param name="oldPassword">The current password</param>
        /// <param name="newPassword">The new password</param>
        /// <param name="handler">Response handler</param>
        public void ChangePasswordAsync(string loginId, SecureString oldPassword, SecureString newPassword, CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace($"Login id: {loginId}");
            EnqueueSequentialAction(() =>
            {
                ChangePassword(loginId, oldPassword, newPassword, handler);
            }, "ChangePassword", false);
        }

        /// <summary>
        /// Changes the user's password. The old password proves the user through a fresh login
        /// nonce, so no session is needed: the server may demand the change before any login.
        /// The current session and the password stored for re-logins stay as they are.
        /// </summary>
        /// <param name="loginId">The login ID of the user</param>
        /// <param name="oldPassword">The current password</param>
        /// <param name="newPassword">The new password</param>
        /// <param name="handler">Response handler</param>
        internal void ChangePassword(string loginId, SecureString oldPassword, SecureString newPassword, CallbackAsyncRestApiResult handler)
        {
            RestApiResult restApiResult = new RestApiResult();
            try
            {
                var defaultApi = new IO.Swagger.Api.DefaultApi(m_lastRestInterfacePath);
                defaultApi.Configuration.AddDefaultHeader("X-Version", "2");
                defaultApi.Configuration.AddDefaultHeader("accept", "application/json");
                Login loginObj = defaultApi.GetLogin();
                var activeDirectory = (loginObj.LoginType == Login.LoginTypeEnum.ActiveDirectory);
                defaultApi.ChangePassword(new PasswordChange()
                {
                    Nonce = loginObj.Nonce,
                    Secret = UcClient.PasswordEncryption.GetRestSecret(loginId, loginObj.Nonce, oldPassword, activeDirectory),
                    NewPassword = UcClient.PasswordEncryption.SecureStringToString(newPassword)
                });
            }
            catch (IO.Swagger.Client.ApiException apiException)
            {
                m_logger.Error($"Error: {apiException.ErrorCode}, {apiException.Message}");
                restApiResult = new RestApiResult(apiException);
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
                restApiResult = new RestApiResult(exception);
            }
            try
            {
                if (handler != null)
                {
                    // Create a wrapper object and connect it to the event loop
                    handler.Invoke(restApiResult);
                }
            }
            catch (Exception)
            {
            }
        }

        // RestSharp FileParameter wants a ContentLength
        internal FileParameter GetFileParameter(string name, string path, string contentType = null)
        {
            var file = new FileInfo(path);
            long contentLength = file.Length;

            return new FileParameter
            {
                Name = name,
                FileName = Path.GetFileName(path),
                ContentLength = contentLength,
                Writer = delegate (Stream s)
                {
                    // The file is opened only when RestSharp runs the writer, and it is closed
                    // after copying.
                    using (var inputStream = new StreamReader(new FileStream(path, FileMode.Open)))
                    {
                        inputStream.BaseStream.CopyTo(s);
                    }
                },
                ContentType = contentType
            };
        }

        /// <summary>
        /// Get list of conferences managed by current user
        /// </summary>
        /// <param name="handler">Response handler</param>
        public void GetManagedConferencesAsync(CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace("");
            EnqueueSequentialActionWithLoginRetry(() =>
            {
                GetManagedConferences(handler);
            }, handler, "GetManagedConferences", false);
        }

        /// <summary>
        /// Get list of conferences managed by current user
        /// </summary>
        /// <param name="handler">Response handler</param>
        internal void GetManagedConferences(CallbackAsyncRestApiResult handler)
        {
            // This collects at most 5 pages of 20 conferences, at most 100 in total.
            List<ManagedConferenceSummary> managedConferences = new List<ManagedConferenceSummary>();
            var page = 0;
            int count;
            do
            {
                // Paging stops at the first page with fewer than 20 entries or after the fifth
                // page. A full last page can leave further conferences unread.
                var loopManagedConferences = m_defaultApi.GetManagedConferenceList(m_ownUserId, page++, 20, "startTime", "DESC");
                count = loopManagedConferences.Count;
                managedConferences.AddRange(loopManagedConferences);
            } while ((count >= 20) && (page < 5));
            // The server sorts by start time descending, but the result is re-sorted ascending. A
            // missing start time counts as 0 and comes first.
            managedConferences.Sort(delegate (ManagedConferenceSummary mc1, ManagedConferenceSummary mc2)
            {
                long startTime1 = mc1.StartTime ?? 0;
                long startTime2 = mc2.StartTime ?? 0;
                return startTime1.CompareTo(startTime2);
            });
            try
            {
                if (handler != null)
                {
                    // Create a wrapper object and connect it to the event loop
                    handler.Invoke(new RestApiResultManagedConferenceSummaries(managedConferences));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Get a new managed conference with default values
        /// </summary>
        /// <param name="localeId">Locale ID</param>
        /// <param name="handler">Response handler</param>
        public void GetManagedConferenceDefaultsAsync(string localeId, CallbackAsyncRestApiResult handler)
        {
            EnqueueSequentialActionWithLoginRetry(() =>
            {
                GetManagedConferenceDefaults(localeId, handler);
            }, handler, "GetManagedConferenceDefaults", false);
        }

        /// <summary>
        /// Get a new managed conference with default values
        /// </summary>
        /// <param name="localeId">Locale ID</param>
        /// <param name="handler">Response handler</param>
        internal void GetManagedConferenceDefaults(string localeId, CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace("");
            // With no client, the handler gets a result wrapping null.
            var conferenceConfiguration = m_defaultApi?.GetConferenceConfiguration();
            try
            {
                if (handler != null)
                {
                    // Create a wrapper object and connect it to the event loop
                    handler.Invoke(new RestApiResultConferenceConfiguration(conferenceConfiguration));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Create a managed conference
        /// </summary>
        /// <param name="managedConference">Managed conference object</param>
        /// <param name="handler">Response handler</param>
        public void CreateManagedConferenceAsync(ManagedConference managedConference, CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace($"{managedConference.Name}");
            EnqueueSequentialActionWithLoginRetry(() =>
            {
                CreateManagedConference(managedConference, handler);
            }, handler, "CreateManagedConference", false);
        }

        /// <summary>
        /// Create a managed conference
        /// </summary>
        /// <param name="managedConference">Managed conference object</param>
        /// <param name="handler">Response handler</param>
        internal void CreateManagedConference(ManagedConference managedConference, CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace($"{managedConference.Name}");
            // With no client, nothing is sent, yet the handler still gets an empty success result.
            // The same applies to the other conference calls.
            m_defaultApi?.PostManagedConference(m_ownUserId, managedConference);
            try
            {
                if (handler != null)
                {
                    // Create a wrapper object and connect it to the event loop
                    handler.Invoke(new RestApiResult());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Save a managed conference
        /// </summary>
        /// <param name="managedConference">Managed conference object</param>
        /// <param name="handler">Response handler</param>
        public void SaveManagedConferenceAsync(ManagedConference managedConference, CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace($"{managedConference.Name}");
            EnqueueSequentialActionWithLoginRetry(() =>
            {
                SaveManagedConference(managedConference, handler);
            }, handler, "SaveManagedConference", false);
        }

        /// <summary>
        /// Save a managed conference
        /// </summary>
        /// <param name="managedConference">Managed conference object</param>
        /// <param name="handler">Response handler</param>
        internal void SaveManagedConference(ManagedConference managedConference, CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace($"{managedConference.Name}");
            m_defaultApi?.PutManagedConference(m_ownUserId, managedConference.ConferenceId, managedConference);
            try
            {
                if (handler != null)
                {
                    // Create a wrapper object and connect it to the event loop
                    handler.Invoke(new RestApiResult());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Delete a managed conference
        /// </summary>
        /// <param name="conferenceId">Managed conference ID</param>
        /// <param name="handler">Response handler</param>
        public void DeleteManagedConferenceAsync(int conferenceId, CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace($"{conferenceId}");
            EnqueueSequentialActionWithLoginRetry(() =>
            {
                DeleteManagedConference(conferenceId, handler);
            }, handler, "DeleteManagedConference", false);
        }

        /// <summary>
        /// Delete a managed conference
        /// </summary>
        /// <param name="conferenceId">Managed conference ID</param>
        /// <param name="handler">Response handler</param>
        internal void DeleteManagedConference(int conferenceId, CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace($"{conferenceId}");
            m_defaultApi?.DeleteManagedConference(m_ownUserId, conferenceId);
            try
            {
                if (handler != null)
                {
                    // Create a wrapper object and connect it to the event loop
                    handler.Invoke(new RestApiResult());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fetch a managed conference
        /// </summary>
        /// <param name="conferenceId">Managed conference ID</param>
        /// <param name="handler">Response handler</param>
        public void GetManagedConferenceAsync(int conferenceId, CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace($"{conferenceId}");
            EnqueueSequentialActionWithLoginRetry(() =>
            {
                GetManagedConference(conferenceId, handler);
            }, handler, "GetManagedConference", false);
        }

        /// <summary>
        /// Fetch a managed conference
        /// </summary>
        /// <param name="conferenceId">Managed conference ID</param>
        /// <param name="handler">Response handler</param>
        internal void GetManagedConference(int conferenceId, CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace($"{conferenceId}");
            var managedConference = m_defaultApi?.GetManagedConference(m_ownUserId, conferenceId);
            try
            {
                if (handler != null)
                {
                    // Create a wrapper object and connect it to the event loop
                    handler.Invoke(new RestApiResultManagedConference(managedConference));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Start a managed conference
        /// </summary>
        /// <param name="conferenceId">Managed conference ID</param>
        /// <param name="handler">Response handler</param>
        public void StartManagedConferenceAsync(int conferenceId, CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace($"{conferenceId}");
            EnqueueSequentialActionWithLoginRetry(() =>
            {
                StartManagedConference(conferenceId, handler);
            }, handler, "GetManagedConference", false);
        }

        /// <summary>
        /// Start a managed conference
        /// </summary>
        /// <param name="conferenceId">Managed conference ID</param>
        /// <param name="handler">Response handler</param>
        internal void StartManagedConference(int conferenceId, CallbackAsyncRestApiResult handler)
        {
            m_logger.Trace($"{conferenceId}");
            m_defaultApi?.StartManagedConference(m_ownUserId, conferenceId);
            try
            {
                if (handler != null)
                {
                    // Create a wrapper object and connect it to the event loop
                    handler.Invoke(new RestApiResult());
                }
            }
            catch (Exception)
            {
            }
        }

        //////////////
        // HELPERS  //
        //////////////

        private void EnqueueSequentialActionWithLoginRetry(Action action, CallbackAsyncRestApiResult handler, string info, bool isEssential)
        {
            EnqueueSequentialAction(() =>
            {
                ExecuteActionWithLoginRetry(action, handler);
            }, info, isEssential);
        }

        private void ExecuteActionWithLoginRetry(Action actionFunction, CallbackAsyncRestApiResult handler)
        {
            try
            {
                RestApiResult restApiResult = null;
                // When logged out, the action is skipped and the handler is never called.
                if (!IsLoggedIn)
                {
                    return;
                }

                // There are at most two passes. The second pass runs after a successful re-login,
                // or after a non-API exception, whose result is overwritten if the retry also
                // fails.
                for (var attempt = 0; attempt < 2; attempt++)
                {
                    try
                    {
                        if (m_defaultApi == null)
                        {
                            // Without a client the loop ends. If nothing failed before, no result
                            // is set and the handler is not called.
                            break;
                        }
                        actionFunction.Invoke();
                        return;
                    }
                    catch (IO.Swagger.Client.ApiException apiException)
                    {
                        var result = apiException.ErrorCode;
                        // Only the first pass may log in again. A 401 on the retry is reported to
                        // the handler.
                        if ((attempt == 0) && (result == 401))
                        {
                            m_logger.Warn("Auth token became invalid. Login again.");
                            Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastSecurePassword);
                            if ((m_defaultApi != null) && IsLoggedIn)
                            {
                                m_logger.Info("Login successful. Retry.");
                                continue;
                            }
                        }
                        restApiResult = new RestApiResult(apiException);
                        break;
                    }
                    catch (Exception exception)
                    {
                        restApiResult = new RestApiResult(exception);
                    }
                }
                // A null result means the action ran successfully, or never ran at all.
                if (restApiResult == null)
                {
                    return;
                }
                if (handler != null)
                {
                    // Create a wrapper object and connect it to the event loop
                    handler.Invoke(restApiResult);
                }
            }
            catch (Exception generalException)
            {
                // Exceptions thrown by the handler end up here and are only logged.
                m_logger.ErrorException("Unhandled exception", generalException);
            }
        }
    }
}
