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
    public partial class DefaultApi : IDefaultApi, IApiAccessor
    {
        /// <summary>
        /// Gets a specific Group GroupModel An Agent or Group object will include a link to group membership (for agents that have their own extension number), or a link to a group that is assigned to the agent in cases where the agent has a  shared extension. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="groupid"></param>
        /// <returns>Group</returns>
        public async System.Threading.Tasks.Task<ApiResponse<Group>> GetGroupAsyncWithHttpInfo (int? groupid)
        {
            // verify the required parameter 'groupid' is set
            if (groupid == null)
                throw new ApiException(400, "Missing required parameter 'groupid' when calling DefaultApi->GetGroup");

            // Because this method is async, the ApiException for a null groupid above is stored in
            // the returned task and only surfaces when the task is awaited, not at the call.
            var path = "/groups/{groupid}";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            // Copying DefaultHeader into a new dictionary keeps the Accept header added below out
            // of the shared configuration. If DefaultHeader already holds an "Accept" key, the Add
            // below throws ArgumentException.
            var headerParams = new Dictionary<String, String>(this.Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            // GET requests here carry no body, so postBody stays null even though a Content-Type
            // is still chosen below.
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
            // Accept is added only when SelectHeaderAccept returns a value. With null, this method
            // adds no Accept header and any Accept from DefaultHeader is kept.
            if (httpHeaderAccept != null)
                headerParams.Add("Accept", httpHeaderAccept);

            // The key must match the {groupid} placeholder in path exactly; renaming one means
            // renaming the other.
            if (groupid != null) pathParams.Add("groupid", this.Configuration.ApiClient.ParameterToString(groupid)); // path parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) await this.Configuration.ApiClient.CallApiAsync(path, 
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            // The HttpStatusCode enum is cast to its numeric value, so NotFound becomes 404.
            int statusCode = (int) response.StatusCode;

            // Errors are raised only through ExceptionFactory. When it is null, a 4xx or 5xx
            // response comes back like a success, and the caller has to check StatusCode.
            if (ExceptionFactory != null)
            {
                // The operation name is the same for the sync and async variants, so a factory
                // cannot tell which of them made the call.
                Exception exception = ExceptionFactory("GetGroup", response);
                if (exception != null) throw exception;
            }

            // ToDictionary throws ArgumentException if the response repeats a header name, and
            // each header value is flattened with ToString. The body is deserialized whatever the
            // status code, so with no ExceptionFactory an error body is still handed to
            // Deserialize as a Group.
            return new ApiResponse<Group>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (Group) Configuration.ApiClient.Deserialize(response, typeof(Group)));
            
        }

        /// <summary>
        /// Gets a list of Groups This call retrieves a list of Groups for the customer.  &lt;b&gt;Note:&lt;/b&gt; If the Organization does not have Groups enabled this call will return a 500 with detail that &#39;Hunt groups&#39; is not licensed.  Calling with insufficient privilege will caue this call to return the list of Hunt groups associated with the admin&#39;s group site. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="searchTerm"> (optional)</param>
        /// <returns>List&lt;GroupListItem&gt;</returns>
        public List<GroupListItem> GetGroups (string searchTerm = null)
        {
             // Only the deserialized body is returned; status code and headers are dropped. Use
             // GetGroupsWithHttpInfo when they matter.
             ApiResponse<List<GroupListItem>> localVarResponse = GetGroupsWithHttpInfo(searchTerm);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets a list of Groups This call retrieves a list of Groups for the customer.  &lt;b&gt;Note:&lt;/b&gt; If the Organization does not have Groups enabled this call will return a 500 with detail that &#39;Hunt groups&#39; is not licensed.  Calling with insufficient privilege will caue this call to return the list of Hunt groups associated with the admin&#39;s group site. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="searchTerm"> (optional)</param>
        /// <returns>ApiResponse of List<GroupListItem></returns>
        public ApiResponse< List<GroupListItem> > GetGroupsWithHttpInfo (string searchTerm = null)
        {

            var path = "/groups";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            // The defaults are copied, so adding Accept does not change the shared configuration.
            // A default Accept entry makes the Add below throw.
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

            // Only null leaves the parameter out; an empty string is still sent as a searchTerm
            // entry.
            if (searchTerm != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "searchTerm", searchTerm)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path, 
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            // With no ExceptionFactory set, an error status is returned in the ApiResponse rather
            // than thrown.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetGroups", response);
                if (exception != null) throw exception;
            }

            // The header dictionary throws on a repeated header name, and values are flattened
            // with ToString.
            return new ApiResponse<List<GroupListItem>>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (List<GroupListItem>) Configuration.ApiClient.Deserialize(response, typeof(List<GroupListItem>)));
            
        }

        /// <summary>
        /// Gets a list of Groups This call retrieves a list of Groups for the customer.  &lt;b&gt;Note:&lt;/b&gt; If the Organization does not have Groups enabled this call will return a 500 with detail that &#39;Hunt groups&#39; is not licensed.  Calling with insufficient privilege will caue this call to return the list of Hunt groups associated with the admin&#39;s group site. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="searchTerm"> (optional)</param>
        /// <returns>Task of List&lt;GroupListItem&gt;</returns>
        public async System.Threading.Tasks.Task<List<GroupListItem>> GetGroupsAsync (string searchTerm = null)
        {
             // Awaiting unwraps the response. An ApiException from the inner call, including one
             // from ExceptionFactory, is rethrown here when the task completes.
             ApiResponse<List<GroupListItem>> localVarResponse = await GetGroupsAsyncWithHttpInfo(searchTerm);
             return localVarResponse.Data;

        }

        /// <summary>
        /// Gets a list of Groups This call retrieves a list of Groups for the customer.  &lt;b&gt;Note:&lt;/b&gt; If the Organization does not have Groups enabled this call will return a 500 with detail that &#39;Hunt groups&#39; is not licensed.  Calling with insufficient privilege will caue this call to return the list of Hunt groups associated with the admin&#39;s group site. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="searchTerm"> (optional)</param>
        /// <returns>Task of ApiResponse (List&lt;GroupListItem&gt;)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<List<GroupListItem>>> GetGroupsAsyncWithHttpInfo (string searchTerm = null)
        {

            // This list call has no required parameter, so nothing can fail before the request is
            // sent.
            var path = "/groups";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            // The defaults are copied, so adding Accept here leaves the shared configuration
            // unchanged.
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

            // Same rule as the sync variant: only a null searchTerm is left out of the query.
            if (searchTerm != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "searchTerm", searchTerm)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) await this.Configuration.ApiClient.CallApiAsync(path, 
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            // With no ExceptionFactory set, an error status is returned in the ApiResponse rather
            // than thrown.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetGroups", response);
                if (exception != null) throw exception;
            }

            // A repeated response header name makes ToDictionary throw before any data is
            // returned.
            return new ApiResponse<List<GroupListItem>>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (List<GroupListItem>) Configuration.ApiClient.Deserialize(response, typeof(List<GroupListItem>)));
            
        }

        /// <summary>
        /// Gets information about the device related data usage of the application, application configuration, and the user logged in. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Login</returns>
        public Login GetLogin ()
        {
             // Only the body is returned; status code and headers are dropped. Use
             // GetLoginWithHttpInfo when they matter.
             ApiResponse<Login> localVarResponse = GetLoginWithHttpInfo();
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets information about the device related data usage of the application, application configuration, and the user logged in. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Login</returns>
        public ApiResponse< Login > GetLoginWithHttpInfo ()
        {

            // /login has no placeholders and no query values. The request is built only from the
            // configuration's default headers and client.
            var path = "/login";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            // The defaults are copied, so adding Accept here leaves the shared configuration
            // unchanged.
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

            // The status code is kept as a number so the ApiResponse can carry it alongside the
            // headers.
            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                // The operation name passed to the factory is "GetLogin" for both the sync and
                // async variants.
                Exception exception = ExceptionFactory("GetLogin", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<Login>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (Login) Configuration.ApiClient.Deserialize(response, typeof(Login)));
            
        }

        /// <summary>
        /// Gets information about the device related data usage of the application, application configuration, and the user logged in. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of Login</returns>
        public async System.Threading.Tasks.Task<Login> GetLoginAsync ()
        {
             // Awaiting rethrows any exception raised while building or checking the response.
             ApiResponse<Login> localVarResponse = await GetLoginAsyncWithHttpInfo();
             return localVarResponse.Data;

        }

        /// <summary>
        /// Gets information about the device related data usage of the application, application configuration, and the user logged in. 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Task of ApiResponse (Login)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<Login>> GetLoginAsyncWithHttpInfo ()
        {

            // This matches GetLoginWithHttpInfo step for step except for the awaited CallApiAsync,
            // so a change to one should be made in both.
            var path = "/login";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            // The defaults are copied, so adding Accept here leaves the shared configuration
            // unchanged.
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
            IRestResponse response = (IRestResponse) await this.Configuration.ApiClient.CallApiAsync(path, 
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetLogin", response);
                if (exception != null) throw exception;
            }

            // The body is deserialized even for an error status when no ExceptionFactory is set,
            // so Data may not be a usable Login.
            return new ApiResponse<Login>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (Login) Configuration.ApiClient.Deserialize(response, typeof(Login)));
            
        }

        /// <summary>
        /// Gets a specific Managed Conference 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <returns>ManagedConference</returns>
        public ManagedConference GetManagedConference (int? userId, int? conferenceId)
        {
             // Only the body is returned. A null userId or conferenceId throws ApiException with
             // status 400 before any request is sent.
             ApiResponse<ManagedConference> localVarResponse = GetManagedConferenceWithHttpInfo(userId, conferenceId);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets a specific Managed Conference 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <returns>ApiResponse of ManagedConference</returns>
        public ApiResponse< ManagedConference > GetManagedConferenceWithHttpInfo (int? userId, int? conferenceId)
        {
            // verify the required parameter 'userId' is set
            if (userId == null)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->GetManagedConference");
            // verify the required parameter 'conferenceId' is set
            if (conferenceId == null)
                throw new ApiException(400, "Missing required parameter 'conferenceId' when calling DefaultApi->GetManagedConference");

            // Both placeholders need a matching pathParams entry. The null checks above ensure
            // both are filled before the request is built.
            var path = "/users/{userId}/managedConferences/{conferenceId}";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            // The defaults are copied, so adding Accept here leaves the shared configuration
            // unchanged.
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

            // userId cannot be null here, because the check above has already thrown.
            if (userId != null) pathParams.Add("userId", this.Configuration.ApiClient.ParameterToString(userId)); // path parameter

            // The key must match the {conferenceId} placeholder in path.
            if (conferenceId != null) pathParams.Add("conferenceId", this.Configuration.ApiClient.ParameterToString(conferenceId)); // path parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path, 
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("GetManagedConference", response);
                if (exception != null) throw exception;
            }

            // Headers with the same name more than once make ToDictionary throw ArgumentException.
            return new ApiResponse<ManagedConference>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (ManagedConference) Configuration.ApiClient.Deserialize(response, typeof(ManagedConference)));
            
        }

        /// <summary>
        /// Gets a specific Managed Conference 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <returns>Task of ManagedConference</returns>
        public async System.Threading.Tasks.Task<ManagedConference> GetManagedConferenceAsync (int? userId, int? conferenceId)
        {
             // Only the body is returned; status code and headers are dropped.
             ApiResponse<ManagedConference> localVarResponse = await GetManagedConferenceAsyncWithHttpInfo(userId, conferenceId);
             return localVarResponse.Data;

        }

        /// <summary>
        /// Gets a specific Managed Conference 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="conferenceId"></param>
        /// <returns>Task of ApiResponse (ManagedConference)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<ManagedConference>> GetManagedConferenceAsyncWithHttpInfo (int? userId, int? conferenceId)
        {
            // verify the required parameter 'userId' is set
            if (userId == null)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->GetManagedConference");
            // verify the required parameter 'conferenceId' is set
            if (conferenceId == null)
                throw new ApiException(400, "Missing required parameter 'conferenceId' when calling DefaultApi->GetManagedConference");

            // Being async, a missing userId or conferenceId faults the returned task instead of
            // throwing at the call site.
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

            // The key must match the {userId} placeholder in path.
            if (userId != null) pathParams.Add("userId", this.Configuration.ApiClient.ParameterToString(userId)); // path parameter

            if (conferenceId != null) pathParams.Add("conferenceId", this.Configuration.ApiClient.ParameterToString(conferenceId)); // path parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) await this.Configuration.ApiClient.CallApiAsync(path, 
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                // The operation name is the same as in the sync variant.
                Exception exception = ExceptionFactory("GetManagedConference", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<ManagedConference>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (ManagedConference) Configuration.ApiClient.Deserialize(response, typeof(ManagedConference)));
            
        }

        /// <summary>
        /// Gets a specific Managed Conference 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="page">The page to start at when paging (optional, default to 1)</param>
        /// <param name="pagesize">The number of items on the page when paging (optional, default to 20)</param>
        /// <param name="sort">The field (s) to sort on when sorting (optional)</param>
        /// <param name="sortdirection">The direction (asc/desc) to sort when sorting (optional, default to asc)</param>
        /// <returns>List&lt;ManagedConferenceSummary&gt;</returns>
        public List<ManagedConferenceSummary> GetManagedConferenceList (int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null)
        {
             // Only the body is returned. A null userId throws ApiException with status 400; the
             // paging and sorting arguments may all be null.
             ApiResponse<List<ManagedConferenceSummary>> localVarResponse = GetManagedConferenceListWithHttpInfo(userId, page, pagesize, sort, sortdirection);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets a specific Managed Conference 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="page">The page to start at when paging (optional, default to 1)</param>
        /// <param name="pagesize">The number of items on the page when paging (optional, default to 20)</param>
        /// <param name="sort">The field (s) to sort on when sorting (optional)</param>
        /// <param name="sortdirection">The direction (asc/desc) to sort when sorting (optional, default to asc)</param>
        /// <returns>ApiResponse of List<ManagedConferenceSummary></returns>
        public ApiResponse< List<ManagedConferenceSummary> > GetManagedConferenceListWithHttpInfo (int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null)
        {
            // verify the required parameter 'userId' is set
            if (userId == null)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->GetManagedConferenceList");

            // Only userId goes into the path; page, pagesize, sort and sortdirection go into the
            // query string.
            var path = "/users/{userId}/managedConferences";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            // The defaults are copied, so adding Accept here leaves the shared configuration
            // unchanged.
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

            // The key must match the {userId} placeholder in path.
            if (userId != null) pathParams.Add("userId", this.Configuration.ApiClient.ParameterToString(userId)); // path parameter

            // Each paging and sorting value is sent only when non-null, so an omitted one is left
            // to the server's own default. No range check is made here: a page of 0 or a negative
            // pagesize goes out as given.
            if (page != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "page", page)); // query parameter
            if (pagesize != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "pagesize", pagesize)); // query parameter
            if (sort != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "sort", sort)); // query parameter
            // sortdirection is passed through as any string; nothing here limits it to asc or
            // desc.
            if (sortdirection != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "sortdirection", sortdirection)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) this.Configuration.ApiClient.CallApi(path, 
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                // The operation name passed to the factory is the same for the sync and async list
                // variants.
                Exception exception = ExceptionFactory("GetManagedConferenceList", response);
                if (exception != null) throw exception;
            }

            // The list is deserialized whatever the status code. With no ExceptionFactory set, an
            // error body still reaches Deserialize.
            return new ApiResponse<List<ManagedConferenceSummary>>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (List<ManagedConferenceSummary>) Configuration.ApiClient.Deserialize(response, typeof(List<ManagedConferenceSummary>)));
            
        }

        /// <summary>
        /// Gets a specific Managed Conference 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="page">The page to start at when paging (optional, default to 1)</param>
        /// <param name="pagesize">The number of items on the page when paging (optional, default to 20)</param>
        /// <param name="sort">The field (s) to sort on when sorting (optional)</param>
        /// <param name="sortdirection">The direction (asc/desc) to sort when sorting (optional, default to asc)</param>
        /// <returns>Task of List&lt;ManagedConferenceSummary&gt;</returns>
        public async System.Threading.Tasks.Task<List<ManagedConferenceSummary>> GetManagedConferenceListAsync (int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null)
        {
             // Awaiting rethrows any ApiException raised inside, including the one for a null
             // userId.
             ApiResponse<List<ManagedConferenceSummary>> localVarResponse = await GetManagedConferenceListAsyncWithHttpInfo(userId, page, pagesize, sort, sortdirection);
             return localVarResponse.Data;

        }

        /// <summary>
        /// Gets a specific Managed Conference 
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="page">The page to start at when paging (optional, default to 1)</param>
        /// <param name="pagesize">The number of items on the page when paging (optional, default to 20)</param>
        /// <param name="sort">The field (s) to sort on when sorting (optional)</param>
        /// <param name="sortdirection">The direction (asc/desc) to sort when sorting (optional, default to asc)</param>
        /// <returns>Task of ApiResponse (List&lt;ManagedConferenceSummary&gt;)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<List<ManagedConferenceSummary>>> GetManagedConferenceListAsyncWithHttpInfo (int? userId, int? page = null, int? pagesize = null, string sort = null, string sortdirection = null)
        {
            // verify the required parameter 'userId' is set
            if (userId == null)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->GetManagedConferenceList");

            // Being async, a null userId faults the returned task rather than throwing at the
            // call.
            var path = "/users/{userId}/managedConferences";
            var pathParams = new Dictionary<String, String>();
            var queryParams = new List<KeyValuePair<String, String>>();
            // The defaults are copied, so adding Accept here leaves the shared configuration
            // unchanged.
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

            // As in the sync variant, values are sent only when non-null and are not range-checked
            // here, so a page of 0 goes out as is.
            if (page != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "page", page)); // query parameter
            if (pagesize != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "pagesize", pagesize)); // query parameter
            if (sort != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "sort", sort)); // query parameter
            // sortdirection is forwarded unchanged; any string is accepted here.
            if (sortdirection != null) queryParams.AddRange(this.Configuration.ApiClient.ParameterToKeyValuePairs("", "sortdirection", sortdirection)); // query parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) await this.Configuration.ApiClient.CallApiAsync(path, 
                Method.GET, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                // With no ExceptionFactory set, an error status is returned in the ApiResponse
                // rather than thrown.
                Exception exception = ExceptionFactory("GetManagedConferenceList", response);
                if (exception != null) throw exception;
            }

            // A repeated header name in the response makes ToDictionary throw ArgumentException.
            return new ApiResponse<List<ManagedConferenceSummary>>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
                (List<ManagedConferenceSummary>) Configuration.ApiClient.Deserialize(response, typeof(List<ManagedConferenceSummary>)));
            
        }

        /// <summary>
        /// Gets a list of direct numbers for a user where each number is marked as to whether or not the specified phone is assigned this number.  Only returns numbers for the user&#39;s group.
        /// </summary>
        /// <exception cref="IO.Swagger.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userId"></param>
        /// <param name="phoneId">Unique identifier of a phone</param>
        /// <returns>List&lt;NumberForPhoneAssignment&gt;</returns>
        public List<NumberForPhoneAssignment> GetNumbersForAssignedPhone (int? userId, int? phoneId)
        {
             // Only the body is returned; status code and headers are dropped. Call
             // GetNumbersForAssignedPhoneWithHttpInfo when they matter.
             ApiResponse<List<NumberForPhoneAssignment>> localVarResponse = GetNumbersForAssignedPhoneWithHttpInfo(userId, phoneId);
             return localVarResponse.Data;
        }
    }
}
