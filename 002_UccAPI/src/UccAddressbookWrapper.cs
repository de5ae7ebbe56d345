/*
 * Keeps one login session against an addressbook REST service and turns its contact, tag and
 * schema calls into this program's own addressbook types, reporting each outcome through a
 * caller-supplied delegate. Connect fetches a nonce, builds a secret from it, exchanges the secret
 * for an auth token and sends that token as a default header on every later request. Each public
 * XxxAsync method only queues its synchronous counterpart through the inherited
 * EnqueueSequentialAction. Every synchronous operation first requires m_defaultApi to be set and
 * m_loggedIn to be true, and otherwise does nothing. It makes its REST call inside a loop that
 * logs in again once after a 401, using the credentials kept by the last Connect. It then converts
 * the answer and passes the result, the last exception and the error code to the handler. Connect
 * must therefore succeed before any other call returns data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using RestSharp;
using UcClient;
using NLog;
using Block = IO.Swagger.Model.Block;
using Tag = IO.Swagger.Model.Tag;

namespace UccAPI
{
	/// <summary>
	/// Holds the client, the token and the last credentials as shared mutable state for all
	/// operations, so a relogin started inside one operation replaces the client and token used by
	/// every later one.
	/// </summary>
	public class UccAddressbookWrapper : UccSequentialActionProcessor
	{
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Generated REST client. It is null until Connect succeeds, and it is set back to null
        /// when a connect attempt fails or after Disconnect. Every operation checks it together
        /// with m_loggedIn before calling the server.
        /// </summary>
        IO.Swagger.Api.DefaultApi m_defaultApi;
        /// <summary>
        /// Token returned by login, also registered as the "authToken" default header of
        /// m_defaultApi. It is empty whenever no session exists, and Disconnect skips the logout
        /// call when it is empty.
        /// </summary>
        string m_authToken = string.Empty;
        /// <summary>
        /// True only after a Connect whose login returned a non-empty token. It is cleared by any
        /// failed Connect and by Disconnect.
        /// </summary>
        bool m_loggedIn;
        /// <summary>
        /// Forwarded to PasswordEncryption.GetRestSecret to choose how the secret is built, and
        /// reused unchanged when a 401 triggers a relogin.
        /// </summary>
        bool m_serverSupportsSecureLogin = true;

        // these values are only kept for a relogin if an auth token becomes invalid.
        String m_lastRestInterfacePath = string.Empty;
        String m_lastLoginId = string.Empty;
        /// <summary>
        /// Kept exactly as passed to Connect and handed back to GetRestSecret on each relogin,
        /// together with a fresh nonce.
        /// </summary>
        string m_lastProtectedPassword = string.Empty;

        /// <summary>
        /// connected mirrors m_loggedIn after the attempt. result is passed as 0 by the shown code.
        /// errorCode is the ApiException code, or 0 for other failures and for success.
        /// </summary>
        public delegate void CallbackAddressbookConnectResult(bool connected, int result, Exception ex, int errorCode);

        /// <summary>
        /// Receives the converted tags, possibly empty. ex is null when no failure was recorded,
        /// and errorCode is set only from an ApiException.
        /// </summary>
        public delegate void CallbackAddressbookTagsReceived(List<UccAddressbookTag> tagList, Exception ex, int errorCode);

        /// <summary>
        /// Echoes the requested tag ID and search term so a handler can match the answer to its
        /// request. Receives the column schema, the phone number schema and one summary per contact
        /// found.
        /// </summary>
        public delegate void CallbackAddressbookSummaryReceived(string tagId, string searchTerm, List<UccAddressbookAttribute> summaryAttributes,
            List<UccAddressbookAttribute> phoneNumberAttributes, List<UccAddressbookEntrySummary> contactSummaries, Exception ex, int errorCode);

        /// <summary>
        /// contact is never null: on failure it is the empty entry created for the requested ID.
        /// </summary>
        public delegate void CallbackAddressbookEntryReceived(string contactId, UccAddressbookEntry contact, Exception ex, int errorCode);

        /// <summary>
        /// Receives the same entry object that was written; the server's reply is not read back
        /// into it.
        /// </summary>
        public delegate void CallbackAddressbookEntryWritten(string contactId, UccAddressbookEntry contact, Exception ex, int errorCode);

        /// <summary>
        /// isExistingContact is true only when a search by phone number found a contact. In that
        /// case contact holds its full details instead of a new template.
        /// </summary>
        public delegate void CallbackAddressbookEntryCreated(string contactId, UccAddressbookEntry contact, bool isExistingContact, Exception ex, int errorCode);

        /// <summary>
        /// Lists both the requested IDs and those whose delete call returned without an exception,
        /// so a handler can tell which ones failed.
        /// </summary>
        public delegate void CallbackAddressbookEntriesDeleted(List<string> contactIdsRequested, List<string> contactIdsDeleted, Exception ex, int errorCode);

        /// <summary>
        /// Raised at the end of every Connect that has a non-empty base path. This includes the
        /// relogins that other operations perform after a 401, so subscribers can see connect
        /// results in the middle of a tag or contact request.
        /// </summary>
        public event CallbackAddressbookConnectResult AddressbookConnectResult;

        public UccAddressbookWrapper()
		{
		}
		
		/// <summary>
		/// Captures the arguments in a closure and queues Connect. The outcome arrives only through
		/// AddressbookConnectResult.
		/// </summary>
		public void ConnectAsync(string restInterfaceBasePath, string loginId, string protectedPassword, bool serverSupportsSecureLogin)
		{
            EnqueueSequentialAction(() => Connect(restInterfaceBasePath, loginId, protectedPassword, serverSupportsSecureLogin), "Connect", false);
        }

        /// <summary>
        /// Logs in synchronously. An empty or null base path returns at once, without changing any
        /// state and without raising the event, so an earlier session stays usable.
        /// </summary>
        public void Connect(string restInterfaceBasePath, string loginId, string protectedPassword, bool serverSupportsSecureLogin)
        {
            if (string.IsNullOrEmpty(restInterfaceBasePath))
                return;
            m_logger.Trace("Addressbook base path: {0}, login id: {1}", restInterfaceBasePath, loginId);
            // The credentials are stored before the attempt, so a failed attempt still replaces
            // them for later relogins.
            m_lastRestInterfacePath = restInterfaceBasePath;
            m_lastLoginId = loginId;
            m_lastProtectedPassword = protectedPassword;
            m_serverSupportsSecureLogin = serverSupportsSecureLogin;
            // Cleared first so that any exit through the catch blocks below reports and keeps a
            // logged-out state.
            m_loggedIn = false;
            int result = 0;
            int errorCode = 0;
            Exception myEx = null;
            try
            {
                // A new client is built on every call, so default headers from an earlier session,
                // such as an old auth token, are dropped with the old client.
                m_defaultApi = new IO.Swagger.Api.DefaultApi(restInterfaceBasePath);
                // regardless of certificate sent by the addressbook server, we accept it (for its requests only):
                // it will probably be a self-signed certificate!
                m_defaultApi.ApiClient.RestClient.RemoteCertificateValidationCallback = delegate { return true; };
                // The token is cleared before login so that it is empty if the login call throws.
                m_authToken = string.Empty;

                // we support up to rest interface defintion version 2. The return value of "login" is handled differently via v1 and v2
                // and we tell the Contact server that we talk v2 already!
                m_defaultApi.ApiClient.AddDefaultHeader("X-Version", "2");

                // get nonce for login
                Login login = null;
                try
                {
                    // GetLogin supplies the nonce and the login type. Only the exact string
                    // "ActiveDirectory" selects the directory variant of the secret. The secret
                    // combines the login ID, the server nonce and the protected password.
                    login = m_defaultApi.GetLogin();
                    bool isActiveDirectoryLogin = (login.LoginType == "ActiveDirectory");
                    login.Secret = PasswordEncryption.GetRestSecret(loginId, login.Nonce, protectedPassword, serverSupportsSecureLogin, isActiveDirectoryLogin);
                }
                catch (Exception)
                {
                    // use dummy login to call FallbackAuthentication
                    login = new IO.Swagger.Model.Login();
                    login.LoginType = "";
                    // On any failure of GetLogin the nonce is generated locally as a new GUID
                    // string instead of coming from the server. The login type is empty and the
                    // secret is built without the directory flag. The Login call below is still
                    // attempted with this object.
                    login.Nonce = Guid.NewGuid().ToString();
                    if (m_logger.IsTraceEnabled) m_logger.Trace("Fallback to internal authentication");
                    login.Secret = PasswordEncryption.GetRestSecret(loginId, login.Nonce, protectedPassword, serverSupportsSecureLogin, false);
                }

                // login
                IO.Swagger.Model.AuthToken authToken = m_defaultApi.Login(login);

                // if authToken == null the URL for the web service was probably invalid and the server answered with some error in html web page.
                if (authToken == null)
                {
                    throw new InvalidOperationException("No auth token received from addressbook server.");
                }

                // The token may still be empty. Then m_loggedIn becomes false without an
                // exception, so the event reports connected false with a null exception and error
                // code 0.
                m_authToken = authToken.Token;
                if (m_logger.IsTraceEnabled) m_logger.Trace("AuthToken received: {0}", !string.IsNullOrEmpty(m_authToken));
                m_loggedIn = (!string.IsNullOrEmpty(m_authToken));

                // use the auth-token in all further requests
                m_defaultApi.ApiClient.AddDefaultHeader("authToken", m_authToken);
                // Set only after a successful login, on the client that all later operations use.
                m_defaultApi.ApiClient.RestClient.FollowRedirects = true;
            }
            catch (ApiException e)
            {
                // If an exception occurred during authentification then an error message in HTML format may be returned that can not be parsed.
                // Error: An error occurred: ErrorMessage: Unexpected character encountered while parsing value:
                // <. Path '', line 0, position 0. --> error code = 0
                m_logger.Error("Error: {0}, {1}", e.ErrorCode, e.Message);
                // Only this branch fills errorCode. An HTML error page that cannot be parsed
                // arrives here with code 0, as the comment above describes.
                myEx = e;
                errorCode = e.ErrorCode;
                
                // Discarding the client makes every later operation skip its request until a new
                // Connect succeeds.
                m_defaultApi = null;
                m_authToken = string.Empty;
                m_loggedIn = false;
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
                myEx = ex;
                // General failures, including the InvalidOperationException thrown for a missing
                // token, leave errorCode at 0. The handler must therefore tell failures apart by
                // the exception.
                m_defaultApi = null;
                m_authToken = string.Empty;
                m_loggedIn = false;
            }

            // The event is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            CallbackAddressbookConnectResult handler = AddressbookConnectResult;
            if (handler != null)
            {
                handler(m_loggedIn, result, myEx, errorCode);
            }
        }

        /// <summary>
        /// Reflects the most recent Connect or Disconnect, including relogins that an operation
        /// performed after a 401.
        /// </summary>
        public bool IsLoggedIn
        {
            get { return m_loggedIn; }
        }

        public void DisconnectAsync()
		{
            // This is the only queued action whose third argument is true.
            EnqueueSequentialAction(() => Disconnect(), "Disconnect", true);
        }

        /// <summary>
        /// Logs out synchronously. It returns silently when no client or no token exists, and it
        /// raises no event.
        /// </summary>
        public void Disconnect()
		{
            m_logger.Trace("");
            if (m_defaultApi == null) return;
            if (string.IsNullOrEmpty(m_authToken)) return;

			try
			{
	        	// Errors from logout are only logged, because the finally block ends the local
	        	// session either way.
	        	m_defaultApi.Logout(m_authToken);
			}
	        catch (ApiException e)
	        {
		        int errorCode = e.ErrorCode;
	            m_logger.Error("Error: {0}, {1}", e.ErrorCode, e.Message);
	        }
	        catch (Exception ex)
	        {
	            m_logger.ErrorException("", ex);
	        }
	        finally
	        {
	            // Runs whether or not logout succeeded, so afterwards every operation skips its
	            // request until Connect is called again.
	            m_loggedIn = false;
	            m_authToken = string.Empty;
	            m_defaultApi = null;
	        }
        }

        /// <summary>
        /// Fills out the attribute list from a given block. The list is created if it is null and cleared otherwise.
        /// </summary>
        /// <param name="block">Block overview or phone number block</param>
        /// <param name="blockAttributes">Filled out block attributes list</param>
        internal static void GetBlockAttributes(Block block, ref List<UccAddressbookAttribute> blockAttributes)
        {
            try
            {
                // The list is passed by ref so a null list from the caller can be replaced.
                // Clearing a reused list makes sure it holds only this block's attributes.
                if (blockAttributes == null)
                    blockAttributes = new List<UccAddressbookAttribute>();
                else
                    blockAttributes.Clear();

                // A null block, such as a schema the server omitted, leaves an empty list. An
                // exception while converting is logged and swallowed, which can leave the list
                // partly filled.
                if (block != null)
                {
                    var attributeList = block.Attributes;
                    if (attributeList != null)
                        foreach (var a in attributeList)
                        {
                            m_logger.Trace("Attribute name: {0}, display key: {1}, localization: {2}", a.Name, a.DisplayKey, a.I18nDisplayName);
                            blockAttributes.Add(new UccAddressbookAttribute(a));
                        }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
		}

        /// <summary>
        /// Queues GetTags with withEvent set, so the handler receives the list.
        /// </summary>
        public void GetTagsAsync(CallbackAddressbookTagsReceived handler, string languageId)
		{
            m_logger.Trace("");
            EnqueueSequentialAction(() => GetTags(true, handler, languageId), "GetTags", false);
        }

        /// <summary>
        /// Sets the thread culture, fetches the tags with one relogin retry, rewrites some aliases
        /// into localized text and wraps each tag. It always returns a list, empty when not logged
        /// in or on failure. The handler is only called when withEvent is true, and CreateContact
        /// calls it with false just to obtain the list.
        /// </summary>
        internal List<UccAddressbookTag> GetTags(bool withEvent, CallbackAddressbookTagsReceived handler, string languageId)
		{
            m_logger.Trace("");
            var tagList = new List<UccAddressbookTag>();

		    Exception myEx = null;
            int errorCode = 0;

		    try
            {
                // Sets the UI culture of the thread running this action so the UccUtils.GetString
                // lookups below resolve in languageId. A null or unknown ID throws and is ignored,
                // which leaves the thread's previous culture, and the culture stays set on that
                // thread after this method returns.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(languageId);
            }
            catch (Exception)
            {
            }

		    // Read after the culture change so the comparison below uses the requested language.
		    String folderAllLocalized = UccUtils.GetString("AddressbookTabPageAllFolders"); // localized name of "folder/all"

            try
            {
                // Without a session, nothing is requested and the handler gets an empty list with
                // a null exception and error code 0.
                if (m_defaultApi != null && m_loggedIn)
                {
                    List<Tag> foundTagList = null;

                    // Allows at most one relogin per call. A second 401 after a successful relogin
                    // falls through to the error branch instead of looping again.
                    bool relogin = true;
                    bool retry;
                    do
                    {
                        retry = false;
                        try
                        {
                            foundTagList = m_defaultApi.GetTagList(null, 0, 999);
                        }
                        catch (ApiException apiEx)
                        {
                            // check for 401 = Unauthorized and retry relogin
                            int code = apiEx.ErrorCode;
                            // On the first 401, Connect runs with the stored credentials and also
                            // raises AddressbookConnectResult. If it succeeds, retry makes the
                            // loop repeat the request. If it fails, the 401 is recorded as the
                            // error below.
                            if (relogin && (code == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                relogin = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastProtectedPassword, m_serverSupportsSecureLogin);
                                if (m_defaultApi != null && m_loggedIn)
                                {
                                    m_logger.Info("Login successful. Retry GetTagList");
                                    relogin = false;
                                    retry = true;
                                    // In a do-while, continue jumps to the while test. Because
                                    // retry is true, the request is sent again with the new token.
                                    continue;
                                }
                            }

                            m_logger.Error("Error: {0}, {1}", apiEx.ErrorCode, apiEx.Message);
                            myEx = apiEx;
                            errorCode = apiEx.ErrorCode;
                        }
                        catch (Exception ex)
                        {
                            m_logger.ErrorException("", ex);
                            myEx = ex;
                        }
                    }
                    while (retry == true);

                    // Stays null when every attempt failed, which leaves tagList empty.
                    if (foundTagList != null)
                    {
                        foreach (Tag t in foundTagList)
                        {
                            m_logger.Trace("Tag name: {0}, ID: {1}, Alias: {2}, Owner: {3}", t.Name, t.Id, t.Alias, t.Owner);

                            // replace tag name like "de.vertico.cyteren.addressbook.folder/Users" with "User directory"
                            if (t.Alias.Contains("de.vertico.cyteren.addressbook.folder"))
                            {
                                // Turns an alias containing the folder prefix into a resource key
                                // by replacing only dots with underscores, and uses the localized
                                // text found under that key. A null alias makes Contains throw;
                                // the outer catch then keeps the tags converted so far.
                                t.Alias = UccUtils.GetString(t.Alias.Replace('.', '_')); // ResUccLib::de_vertico_cyteren_addressbook_folder_users 
                            }

                            // replace tag name like "folder/all" with "All contacts"
                            else if (t.Alias == folderAllLocalized)
                            {
                                // An alias that already equals the localized "all folders" name is
                                // replaced by the resource text for the "all" folder.
                                t.Alias = UccUtils.GetString("de_vertico_cyteren_addressbook_folder_all");
                            }

                            // The aliases are rewritten in the model object itself before it is
                            // wrapped.
                            tagList.Add(new UccAddressbookTag(t));
                        }
                    }
                }
            }
		    catch (ApiException e)
		    {
                int code = e.ErrorCode;
			    m_logger.Error("Error: {0}, {1}", e.ErrorCode, e.Message);
                myEx = e;
                errorCode = e.ErrorCode;
		    }
		    catch (Exception ex)
		    {
		        m_logger.ErrorException("", ex);
                myEx = ex;
		    }

            // The handler runs on success and on failure alike; ex and errorCode tell the two
            // apart.
            if (withEvent && handler != null)
            {
                handler(tagList, myEx, errorCode);
            }

            return tagList;
        }

        /// <summary>
        /// The out locals exist only to satisfy GetSummaryTable's signature. Callers receive the
        /// lists through the handler, because withEvent is true.
        /// </summary>
        public void GetSummaryTableAsync(string tagId, string searchTerm, int page, int pageSize, string sortBy, bool ascending,
			CallbackAddressbookSummaryReceived handler)
        {
            List<UccAddressbookAttribute> summaryAttributes =  null;
            List<UccAddressbookAttribute> phoneNumberAttributes = null;
            List<UccAddressbookEntrySummary> contactSummaries = null;

            EnqueueSequentialAction(() => GetSummaryTable(tagId, searchTerm, page, pageSize, sortBy, ascending, out summaryAttributes,
                out phoneNumberAttributes, out contactSummaries, true, handler), "GetSummaryTable", false);
        }

        /// <summary>
        /// Loads one page of contact summaries together with the column and phone number schemas.
        /// The three out lists are always new and non-null, even when not logged in or after an
        /// error. CreateContact calls this with withEvent false to search by phone number.
        /// </summary>
        internal void GetSummaryTable(string tagId, string searchTerm, int page, int pageSize, string sortBy, bool ascending,
        out List<UccAddressbookAttribute> summaryAttributes, out List<UccAddressbookAttribute> phoneNumberAttributes, out List<UccAddressbookEntrySummary> contactSummaries, bool withEvent, CallbackAddressbookSummaryReceived handler)
        {
            m_logger.Trace("Tag ID: {0}, search term: {1}", tagId, searchTerm);

            Exception myEx = null;
            int errorCode = 0;
            contactSummaries = new List<UccAddressbookEntrySummary>();
            summaryAttributes = new List<UccAddressbookAttribute>();
            phoneNumberAttributes = new List<UccAddressbookAttribute>();

            try
            {
                if (m_defaultApi != null && m_loggedIn)
                {
                    List<String> tagIds = null;

                    // Both filters stay null when their input is empty, so the server gets no tag
                    // or search restriction. A term made only of spaces passes the emptiness check
                    // and is trimmed to an empty string.
                    string search = null;

                    // tag ID
                    if (!string.IsNullOrEmpty(tagId))
                    {
                        // Only a single tag ID can be requested, wrapped in a one-element list.
                        tagIds = new List<string>();
                        tagIds.Add(tagId);
                    }

                    // search term
                    if (!string.IsNullOrEmpty(searchTerm))
                        search = searchTerm.Trim();

                    ContactList list = null;
                    bool relogin = true;
                    bool retry;
                    do
                    {
                        retry = false;
                        try
                        {
                            // The direction is sent as "ASC" or "DESC" from ascending. page,
                            // pageSize and sortBy are passed through unchanged.
                            list = m_defaultApi.GetContactList(string.Empty, tagIds, search, page, pageSize, sortBy, ascending ? "ASC" : "DESC");
                        }
                        catch (ApiException apiEx)
                        {
                            // check for 401 = Unauthorized and retry relogin
                            int code = apiEx.ErrorCode;
                            if (relogin && (code == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                relogin = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastProtectedPassword, m_serverSupportsSecureLogin);
                                if (m_defaultApi != null && m_loggedIn)
                                {
                                    m_logger.Info("Login successful. Retry GetContactList");
                                    relogin = false;
                                    retry = true;
                                    continue;
                                }
                            }

                            m_logger.Error("Error: {0}, {1}", apiEx.ErrorCode, apiEx.Message);
                            myEx = apiEx;
                            errorCode = apiEx.ErrorCode;
                        }
                        catch (Exception ex)
                        {
                            m_logger.ErrorException("", ex);
                            myEx = ex;
                        }
                    }
                    while (retry == true);

                    // Stays null when every attempt failed, which leaves all three out lists
                    // empty.
                    if (list != null)
                    {
						// Uses the ref overload so the out lists created above are filled in
						// place.
						GetBlockAttributes(list.SummaryBlockSchema, ref summaryAttributes);

                        GetBlockAttributes(list.PhoneNumbersBlockSchema, ref phoneNumberAttributes);

                        foreach (ContactSummary cs in list.Contacts)
                        {
                            var ucs = new UccAddressbookEntrySummary(cs);
                            contactSummaries.Add(ucs);
                        }
                    }

                }
            }
            catch (ApiException e)
            {
                int code = e.ErrorCode;
                m_logger.Error("Error: {0}, {1}", e.ErrorCode, e.Message);
                myEx = e;
                errorCode = e.ErrorCode;
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
                myEx = ex;
            }

            // Called with empty lists and the recorded exception when the request failed.
            if (withEvent && handler != null)
            {
                handler(tagId, searchTerm, summaryAttributes, phoneNumberAttributes, contactSummaries, myEx, errorCode);
            }
        }

        /// <summary>
        /// The local entry only satisfies the out parameter. The caller receives the contact
        /// through the handler.
        /// </summary>
        public void GetContactDetailsAsync(string contactId, CallbackAddressbookEntryReceived handler)
        {
            m_logger.Trace("");

            UccAddressbookEntry addressbookEntry = null;
            EnqueueSequentialAction(() => GetContactDetails(contactId, out addressbookEntry, handler), "GetContactDetails", false);
        }

        /// <summary>
        /// Loads one contact with a single relogin retry and converts its tags, blocks and
        /// editability. The out entry is created first from the requested ID, so callers always
        /// receive an entry even on failure. Unlike GetTags, this method has no withEvent flag, so
        /// a non-null handler is always called.
        /// </summary>
        public void GetContactDetails(string contactId, out UccAddressbookEntry addressbookEntry, CallbackAddressbookEntryReceived handler)
        {
            m_logger.Trace("ID: {0}", contactId);

            Exception myEx = null;
            int errorCode = 0;

            addressbookEntry = new UccAddressbookEntry(contactId, string.Empty);

            try
            {
                if (m_defaultApi != null && m_loggedIn)
                {
                    // Resolved in the thread's current culture; this method does not set a culture
                    // itself.
                    String folderAllLocalized = UccUtils.GetString("AddressbookTabPageAllFolders"); // localized name of "folder/all"

                    Contact ucCon = null;

                    bool relogin = true;
                    bool retry;
                    do
                    {
                        retry = false;
                        try
                        {
                            // The second argument is passed as null.
                            ucCon = m_defaultApi.GetContact(contactId, null);
                        }
                        catch (ApiException apiEx)
                        {
                            // check for 401 = Unauthorized and retry relogin
                            int code = apiEx.ErrorCode;
                            if (relogin && (code == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                relogin = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastProtectedPassword, m_serverSupportsSecureLogin);
                                if (m_defaultApi != null && m_loggedIn)
                                {
                                    m_logger.Info("Login successful. Retry GetContact");
                                    relogin = false;
                                    retry = true;
                                    continue;
                                }
                            }

                            m_logger.Error("Error: {0}, {1}", apiEx.ErrorCode, apiEx.Message);
                            myEx = apiEx;
                            errorCode = apiEx.ErrorCode;
                        }
                        catch (Exception ex)
                        {
                            m_logger.ErrorException("", ex);
                            myEx = ex;
                        }
                    }
                    while (retry == true);

                    // Editable is only overwritten when the server sends a value; otherwise the
                    // entry keeps its own default.
                    if (ucCon.Editable.HasValue)
                    {
                        addressbookEntry.Editable = ucCon.Editable.Value;
                    }

                    if (ucCon.Tags != null)
                    {
                        // Each tag's alias is rewritten in the same way as in GetTags before the
                        // tag is added to the entry.
                        foreach (Tag t in ucCon.Tags)
                        {
                            // replace tag name like "de.vertico.cyteren.addressbook.folder/Users" with "User directory"
                            if (t.Alias.Contains("de.vertico.cyteren.addressbook.folder"))
                            {
                                t.Alias = UccUtils.GetString(t.Alias.Replace('.', '_')); // ResUccLib::de_vertico_cyteren_addressbook_folder_users 
                            }

                            // replace tag name like "folder/all" with "All contacts"
                            else if (t.Alias == folderAllLocalized)
                            {
                                t.Alias = UccUtils.GetString("de_vertico_cyteren_addressbook_folder_all");
                            }

                            addressbookEntry.Tags.Add(new UccAddressbookTag(t));
                        }
                    }

                    // Each block of the server model is wrapped one to one and kept in server
                    // order.
                    if (ucCon.Blocks != null)
                        foreach (var block in ucCon.Blocks)
                            addressbookEntry.Blocks.Add(new UccAddressbookEntryBlock(block));

                    // Set only for a non-empty value, so an entry without one keeps whatever its
                    // constructor set.
                    if (!string.IsNullOrEmpty(ucCon.JabberId))
                    {
                        addressbookEntry.SetLoginId(ucCon.JabberId);
                    }
                }
            }
            catch (ApiException e)
            {
                int code = e.ErrorCode;
                m_logger.Error("Error: {0}, {1}", e.ErrorCode, e.Message);
                myEx = e;
                errorCode = e.ErrorCode;
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
                myEx = ex;
            }

            if (handler != null)
            {
                handler(contactId, addressbookEntry, myEx, errorCode);
            }
        }

        /// <summary>
        /// Queues PutContactDetails and reports through the handler.
        /// </summary>
        public void PutContactDetailsAsync(UccAddressbookEntry addressbookEntry, bool createNewContact, CallbackAddressbookEntryWritten handler)
        {
            m_logger.Trace("");

            EnqueueSequentialAction(() => PutContactDetails(addressbookEntry, createNewContact, handler), "PutContactDetails", false);
        }

        /// <summary>
        /// Rebuilds a REST contact from the entry: ID, editability, tags and every block with its
        /// attributes. It then creates the contact with POST when createNewContact is true, or
        /// replaces it with PUT by ID otherwise. The server's response is not read, and the handler
        /// gets the original entry.
        /// </summary>
        public void PutContactDetails(UccAddressbookEntry addressbookEntry, bool createNewContact, CallbackAddressbookEntryWritten handler)
        {
            m_logger.Trace("ID: {0}, is new contact: {1}", addressbookEntry.ID, createNewContact);

            Exception myEx = null;
            int errorCode = 0;

            try
            {
                if (m_defaultApi != null && m_loggedIn)
                {
                    Contact ucCon = new Contact();
                    ucCon.Id = addressbookEntry.ID;
                    ucCon.Editable = addressbookEntry.Editable;
                    // Tag and block lists are always sent, empty when the entry has none.
                    ucCon.Tags = new List<Tag>();
                    ucCon.Blocks = new List<Block>();

                    if (addressbookEntry.Tags != null)
                        foreach (UccAddressbookTag t in addressbookEntry.Tags)
                        {
                            var ct = new Tag();
                            ct.Id = t.ID;
                            ct.Name = t.Name;
                            ct.Owner = t.Owner;
                            ct.Alias = t.Alias;
                            ucCon.Tags.Add(ct);
                            m_logger.Trace("Tag: {0}, {1}, {2}", ct.Id, ct.Name, ct.Alias);
                        }

                    if (addressbookEntry.Blocks != null)
                        foreach (var block in addressbookEntry.Blocks)
                        {
                            var attBlock = new Block();
                            attBlock.Name = block.BlockName;
                            attBlock.Attributes = new List<IO.Swagger.Model.Attribute>();
                            m_logger.Trace("Block: {0}", attBlock.Name);

                            // BlockAttributes is read without a null check, unlike the entry's own
                            // Tags and Blocks.
                            foreach (UccAddressbookAttribute att in block.BlockAttributes)
                            {
                                var attribute = new IO.Swagger.Model.Attribute();
                                attribute.Name = att.Name;
                                attribute.DisplayKey = att.DisplayKey;
                                attribute.I18nDisplayName = att.I18nDisplayName;
                                attribute.Value = att.Value;
                                m_logger.Trace("Atribute: {0} = {1}, {2}, {3}", attribute.Name, attribute.Value, attribute.DisplayKey, attribute.I18nDisplayName);

                                if (att.AdditionalValues != null)
                                {
                                    // A copy is sent, so the request does not share the entry's
                                    // dictionary.
                                    attribute.AdditionalValues = new Dictionary<string, string>(att.AdditionalValues);
                                }

                                attBlock.Attributes.Add(attribute);
                            }

                            ucCon.Blocks.Add(attBlock);
                        }

                    bool relogin = true;
                    bool retry;
                    do
                    {
                        retry = false;
                        try
                        {
                            // create new contact
                            if (createNewContact)
                            {
                                // The ID set on the contact is the entry's own ID; CreateContact
                                // generates a GUID for it when none was given.
                                m_defaultApi.PostContact(ucCon, null);
                            }
                            // rewrite existing contact
                            else
                            {
                                // The ID appears both in the route and in the body.
                                m_defaultApi.PutContact(ucCon.Id, ucCon, null);
                            }
                        }
                        catch (ApiException apiEx)
                        {
                            // check for 401 = Unauthorized and retry relogin
                            int code = apiEx.ErrorCode;
                            if (relogin && (code == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                relogin = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastProtectedPassword, m_serverSupportsSecureLogin);
                                if (m_defaultApi != null && m_loggedIn)
                                {
                                    m_logger.Info("Login successful. Retry PostContact/PutContact");
                                    relogin = false;
                                    retry = true;
                                    continue;
                                }
                            }

                            m_logger.Error("Error: {0}, {1}", apiEx.ErrorCode, apiEx.Message);
                            myEx = apiEx;
                            errorCode = apiEx.ErrorCode;
                        }
                        catch (Exception ex)
                        {
                            m_logger.ErrorException("", ex);
                            myEx = ex;
                        }
                    }
                    while (retry == true);
                }
            }
            catch (ApiException e)
            {
                int code = e.ErrorCode;
                m_logger.Error("Error: {0}, {1}", e.ErrorCode, e.Message);
                myEx = e;
                errorCode = e.ErrorCode;
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
                myEx = ex;
            }

            // Reports the ID and the entry that was sent, whatever the outcome.
            if (handler != null)
            {
                handler(addressbookEntry.ID, addressbookEntry, myEx, errorCode);
            }
        }

        /// <summary>
        /// The local entry only satisfies the out parameter. The result reaches the caller through
        /// the handler.
        /// </summary>
        public void CreateContactAsync(string contactId, string firstName, string lastName, string phoneNumber, bool searchForExistingContact, string tagId, CallbackAddressbookEntryCreated handler,
             string languageId)
        {
            m_logger.Trace("");

            UccAddressbookEntry addressbookEntry = null;

            EnqueueSequentialAction(() => CreateContact(contactId, firstName, lastName, phoneNumber, searchForExistingContact, tagId,
                out addressbookEntry, handler, languageId), "CreateContact", false);
        }

        /// <summary>
        /// Scans the blocks in order and sets the first attribute whose DisplayKey equals
        /// displayKey, then stops. With blocks A and B that both contain NAME, only A's attribute
        /// changes. It returns false for null blocks, an empty key or no match, which lets callers
        /// try another key.
        /// </summary>
        private bool SetValue(List<UccAddressbookEntryBlock> blocks, string displayKey, string value)
        {
            if (blocks == null)
                return false;
            if (string.IsNullOrEmpty(displayKey))
                return false;

            foreach (UccAddressbookEntryBlock block in blocks)
                if (block.BlockAttributes != null)
                    foreach (UccAddressbookAttribute attrib in block.BlockAttributes)
                        if (!string.IsNullOrEmpty(attrib.DisplayKey))
                            if (attrib.DisplayKey == displayKey)
                            {
                                attrib.Value = value;
                                return true;
                            }

            return false;
        }

        /// <summary>
        /// Either returns an existing contact found by phone number, or builds a new, unsaved entry
        /// from the server's schema. The new entry gets a folder tag and has the given names and
        /// phone number filled in. No write request is made here; the new entry only reaches the
        /// server if it is later passed to PutContactDetails.
        /// </summary>
        internal void CreateContact(string contactId, string firstName, string lastName, string phoneNumber,
					bool searchForExistingContact, string tagId, out UccAddressbookEntry addressbookEntry, CallbackAddressbookEntryCreated handler,
            string languageId)
		{
			m_logger.Trace("Requested contact ID: {0}, first name: {1}, last name: {2}, phone number: {3}", contactId, firstName, lastName, phoneNumber);

		    Exception myEx = null;
            int errorCode = 0;
            bool isExistingContact = false;

            // search for existing contact?
            if (searchForExistingContact)
            {
                if (!string.IsNullOrEmpty(phoneNumber))
                {
                    try
                    {
                        List<UccAddressbookAttribute> summaryAttributes;
                        List<UccAddressbookAttribute> phoneNumberAttributes;
                        List<UccAddressbookEntrySummary> contactSummaries;

                        // Searches all tags for the phone number, asking for up to 5 results on
                        // the first page sorted by "familyname" ascending. GetSummaryTable catches
                        // its own errors, so a failed search yields no hits and the code continues
                        // to the new-contact path.
                        GetSummaryTable(string.Empty, phoneNumber, 0, 5, "familyname", true,
                            out summaryAttributes, out phoneNumberAttributes, out contactSummaries, false, null);

                        if (contactSummaries.Count > 0)
                        {
                            m_logger.Trace("Found {0} existing contact(s) for phone number {1}", contactSummaries.Count, phoneNumber);

                            // Only the first hit is used. GetContactDetails fills the out
                            // parameter, and a null handler there avoids a second callback.
                            GetContactDetails(contactSummaries[0].ID, out addressbookEntry, null);
                            if (handler != null)
                            handler(addressbookEntry.ID, addressbookEntry, true, null, 0);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        m_logger.ErrorException("", ex);
                    }
                }
            }


            // we need a new contact ID
            if (string.IsNullOrEmpty(contactId))
            {
                // A missing ID is replaced by a new GUID string, which also becomes the ID
                // reported to the handler.
                contactId = Guid.NewGuid().ToString();
            }

            // new contact
            addressbookEntry = new UccAddressbookEntry(contactId, string.Empty);
            m_logger.Trace("ID: {0}", contactId);

            try
            {
                if (m_defaultApi != null && m_loggedIn)
                {

                    // Called without an event. This also sets the thread culture to languageId,
                    // which affects later resource lookups on this thread.
                    List<UccAddressbookTag> tagList = GetTags(false, null, languageId);

                    if (tagList != null)
                    {
                        // Preference order: the requested tagId, then a tag named exactly
                        // "folder/all", then the first name starting with "folder/private", then
                        // the first tag not named "folder/users". For example, with tags
                        // folder/users, folder/private/x and team and no tagId, the private folder
                        // is chosen.
                        UccAddressbookTag preferredTag = null; // the override if set is the preferred one
                        if (!string.IsNullOrEmpty(tagId))
                        {
                            foreach (UccAddressbookTag tag in tagList)
                            {
                                if (tagId == tag.ID)
                                {
                                    preferredTag = tag;
                                    m_logger.Trace("Use requested tag: {0}, {1}, {2}", tag.ID, tag.Name, tag.Alias);
                                    break;
                                }
                            }
                        }

                        // ok, the display folder "all" will be used. Addressbook can not be folded in the all folder.
                        if (preferredTag == null)
                        {
                            foreach (UccAddressbookTag tag in tagList)
                            {
                                if (tag.Name == "folder/all")
                                {
                                    preferredTag = tag;
                                    m_logger.Trace("Use 'all' tag: {0}, {1}, {2}", tag.ID, tag.Name, tag.Alias);
                                    break;
                                }
                            }
                        }

                        // last resort: search for private folder
                        if (preferredTag == null)
                        {
                            foreach (UccAddressbookTag tag in tagList)
                            {
                                // A position of 0 means the name starts with this text.
                                // IndexOf(string) compares using the current culture.
                                if (tag.Name.IndexOf("folder/private") == 0)
                                {
                                    preferredTag = tag;
                                    m_logger.Trace("Use users private tag: {0}, {1}, {2}", tag.ID, tag.Name, tag.Alias);
                                    break;
                                }
                            }
                        }

                        // ok, we could not inidentify the users private folder ==> use first available folder named not "users"
                        if (preferredTag == null)
                        {
                            // If the only tags are named "folder/users", no tag is chosen and only
                            // a warning is logged.
                            foreach (UccAddressbookTag tag in tagList)
                            {
                                if (tag.Name == "folder/users") // this folder must not be used as default folder for csv contacts!
                                    continue;
                                preferredTag = tag;
                                m_logger.Trace("Use first available tag: {0}, {1}, {2}", tag.ID, tag.Name, tag.Alias);
                                break;
                            }
                        }

                        // great: we have found a perfect folder to add this contact to :-)
                        if (preferredTag != null)
                        {
                            // The entry receives a new wrapper around the chosen tag rather than
                            // the list's object.
                            addressbookEntry.Tags.Add(new UccAddressbookTag(preferredTag));
                        }
                        else
                        {
                            m_logger.Warn("Could not preselect any tag.");
                        }
                    }

                    ContactsScheme ucScheme = null;

                    bool relogin = true;
                    bool retry;
                    do
                    {
                        retry = false;
                        try
                        {
                            // The scheme's detail blocks become the empty form of the new contact.
                            // The relogin handling matches the other operations.
                            ucScheme = m_defaultApi.GetScheme(null);
                        }
                        catch (ApiException apiEx)
                        {
                            // check for 401 = Unauthorized and retry relogin
                            int code = apiEx.ErrorCode;
                            if (relogin && (code == 401))
                            {
                                m_logger.Warn("Auth token became invalid. Login again.");
                                relogin = false;
                                Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastProtectedPassword, m_serverSupportsSecureLogin);
                                if (m_defaultApi != null && m_loggedIn)
                                {
                                    m_logger.Info("Login successful. Retry GetScheme");
                                    relogin = false;
                                    retry = true;
                                    continue;
                                }
                            }

                            m_logger.Error("Error: {0}, {1}", apiEx.ErrorCode, apiEx.Message);
                            myEx = apiEx;
                            errorCode = apiEx.ErrorCode;
                        }
                        catch (Exception ex)
                        {
                            m_logger.ErrorException("", ex);
                            myEx = ex;
                        }
                    }
                    while (retry == true);

                    // Without a scheme, the entry keeps only its tag, and the names and phone
                    // number are silently not set.
                    if (ucScheme != null && ucScheme.DetailBlocks != null)
                    {
                        foreach (var block in ucScheme.DetailBlocks)
                        {
                            var blNew = new UccAddressbookEntryBlock(block);
                            addressbookEntry.Blocks.Add(blNew);
                        }

                        if (!string.IsNullOrEmpty(firstName))
                        {
                            m_logger.Trace("Set first name: {0}", firstName);
                            // The return value is ignored, so a scheme without a NAME key simply
                            // leaves the first name unset.
                            SetValue(addressbookEntry.Blocks, "NAME", firstName);
                        }

                        if (!string.IsNullOrEmpty(lastName))
                        {
                            m_logger.Trace("Set last name: {0}", lastName);
                            SetValue(addressbookEntry.Blocks, "SURNAME", lastName);
                        }

                        if (!string.IsNullOrEmpty(phoneNumber))
                        {
                            m_logger.Trace("Set phone number: {0}", phoneNumber);
                            m_logger.Trace("Try PHONE_NUMBER");
                            // The number goes to the first of PHONE_NUMBER, OFFICE_PHONE_NUMBER,
                            // PRIVATE_PHONE_NUMBER and MOBILE_PHONE_NUMBER that exists, and only
                            // to that one attribute.
                            bool success = SetValue(addressbookEntry.Blocks, "PHONE_NUMBER", phoneNumber);
                            if (!success)
                            {
                                m_logger.Trace("PHONE_NUMBER attribute not found");
                                m_logger.Trace("Try OFFICE_PHONE_NUMBER");
                                success = SetValue(addressbookEntry.Blocks, "OFFICE_PHONE_NUMBER", phoneNumber);
                                if (!success)
                                {
                                    m_logger.Trace("OFFICE_PHONE_NUMBER not found");
                                    m_logger.Trace("Try PRIVATE_PHONE_NUMBER");
                                    success = SetValue(addressbookEntry.Blocks, "PRIVATE_PHONE_NUMBER", phoneNumber);
                                    if (!success)
                                    {
                                        m_logger.Trace("PRIVATE_PHONE_NUMBER not found");
                                        m_logger.Trace("Try MOBILE_PHONE_NUMBER");
                                        success = SetValue(addressbookEntry.Blocks, "MOBILE_PHONE_NUMBER", phoneNumber);
                                        if (!success)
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
            catch (ApiException e)
            {
                int code = e.ErrorCode;
                m_logger.Error("Error: {0}, {1}", e.ErrorCode, e.Message);
                myEx = e;
                errorCode = e.ErrorCode;
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
                myEx = ex;
            }

            if (handler != null)
            {
                // On this path isExistingContact is still false. myEx holds any failure from
                // fetching the scheme or from the conversion.
                handler(contactId, addressbookEntry, isExistingContact, myEx, errorCode);
            }
        }

        /// <summary>
        /// Queues DeleteContacts and reports through the handler.
        /// </summary>
        public void DeleteContactsAsync(List<string> ids, CallbackAddressbookEntriesDeleted handler)
        {
            m_logger.Trace("");
            EnqueueSequentialAction(() => DeleteContacts(ids, handler), "DeleteContacts", false);
        }

        /// <summary>
        /// Deletes each ID in turn with its own request. A null list returns at once without
        /// calling the handler.
        /// </summary>
        public void DeleteContacts(List<string> ids, CallbackAddressbookEntriesDeleted handler)
        {
            if (ids == null) return;

            var successfullyDeletedIds = new List<string>();

            Exception myEx = null;
            int errorCode = 0;

            try
            {
                // These returns happen before any request, and they also skip the handler call at
                // the end, so a caller without a session gets no callback.
                if (m_defaultApi == null) return;
                if (!m_loggedIn) return;

                // Declared outside the loop, so the whole batch allows only one relogin. A later
                // 401 on another ID is recorded as an error.
                bool relogin = true;
                bool retry;

                foreach (var idToDelete in ids)
                {
                    m_logger.Trace("Delete contact with ID {0}", idToDelete);

                    try
                    {
                        // Becomes true only when DeleteContact returns without throwing for this
                        // ID.
                        bool deleted = false;
                        do
                        {
                            retry = false;
                            try
                            {
                                m_defaultApi.DeleteContact(idToDelete);
                                deleted = true;
                            }
                            catch (ApiException apiEx)
                            {
                                // check for 401 = Unauthorized and retry relogin
                                int code = apiEx.ErrorCode;
                                if (relogin && (code == 401))
                                {
                                    m_logger.Warn("Auth token became invalid. Login again.");
                                    relogin = false;
                                    Connect(m_lastRestInterfacePath, m_lastLoginId, m_lastProtectedPassword, m_serverSupportsSecureLogin);
                                    if (m_defaultApi != null && m_loggedIn)
                                    {
                                        m_logger.Info("Login successful. Retry DeleteContact");
                                        relogin = false;
                                        retry = true;
                                        // continue reaches the while test with retry true, so the
                                        // same ID is deleted again after the relogin.
                                        continue;
                                    }
                                }

                                m_logger.Error("Error: {0}, {1}", apiEx.ErrorCode, apiEx.Message);
                                // The inner handlers overwrite myEx on every failure, so it ends
                                // up holding the most recent failed ID's error. The catch blocks
                                // below only record an error when none is stored yet.
                                myEx = apiEx;
                                errorCode = apiEx.ErrorCode;
                            }
                            catch (Exception ex)
                            {
                                m_logger.ErrorException("", ex);
                                myEx = ex;
                            }
                        }
                        while (retry == true);

                        // Successful IDs are collected in the order they were requested.
                        if (deleted)
                            successfullyDeletedIds.Add(idToDelete);
                    }
                    catch (ApiException e)
                    {
                        int code = e.ErrorCode;
                        m_logger.Error("Error: {0}, {1}", e.ErrorCode, e.Message);
                        if (myEx == null)
                        {
                            myEx = e;
                            errorCode = e.ErrorCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        m_logger.ErrorException("", ex);
                        if (myEx == null)
                        {
                            myEx = ex;
                        }
                    }
                }
            }
            catch (ApiException e)
            {
                int code = e.ErrorCode;
                m_logger.Error("Error: {0}, {1}", e.ErrorCode, e.Message);
                if (myEx == null)
                {
                    myEx = e;
                    errorCode = e.ErrorCode;
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
                if (myEx == null)
                {
                    myEx = ex;
                }
            }

            if (handler != null)
            {
                // For example, with ids a, b and c where b fails with an ApiException of code 404,
                // the handler receives a and c as deleted, that exception and error code 404.
                handler(ids, successfullyDeletedIds, myEx, errorCode);
            }
        }
    }
}
