using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    public partial class DefaultApi : IDefaultApi, IApiAccessor
    {
        public ApiResponse<object> DeleteGroupWithHttpInfo (int? groupid)
        {
            // This check runs before any request is built, so a missing id never reaches the
            // server. It throws an ApiException with code 400 to match the error a server would
            // report.
            if (!groupid.HasValue)
                throw new ApiException(400, "Missing required parameter 'groupid' when calling DefaultApi->DeleteGroup");

            var path_ = "/groups/{groupid}";

            var pathParams = new Dictionary<String, String> ();
            var queryParams = new List<KeyValuePair<String, String>> ();
            // The default headers are copied into a new dictionary so that adding Accept for this
            // one call does not change Configuration.DefaultHeader. If DefaultHeader already has
            // an "Accept" entry, the Add call below throws an ArgumentException.
            var headerParams = new Dictionary<String, String> (Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String> ();
            var fileParams = new Dictionary<String, FileParameter> ();
            Object postBody = null;

            // to determine the Content-Type header
            string[] httpContentTypes = new string[] {
				"application/json"
			};
            // SelectHeaderContentType picks one type from the list for the Content-Type header.
            // Only JSON is offered, so changing this array changes what the server is told about
            // the request body.
            string httpContentType = Configuration.ApiClient.SelectHeaderContentType (httpContentTypes);

            // to determine the Accept header
            string[] httpHeaderAccepts = new string[] {
				"application/json"
			};
            string httpHeaderAccept = Configuration.ApiClient.SelectHeaderAccept (httpHeaderAccepts);
            // Accept is added only when SelectHeaderAccept returns a value, so a null result
            // leaves the Accept header out of the request.
            if (httpHeaderAccept != null)
                headerParams.Add ("Accept", httpHeaderAccept);

            // The "groupid" key must match the {groupid} placeholder in path_ exactly, or the
            // placeholder is not filled. The null test is always true at this point, because the
            // check above has already thrown for a missing id.
            if (groupid != null) pathParams.Add ("groupid", Configuration.ApiClient.ParameterToString (groupid)); // path parameter


            // make the HTTP request
            IRestResponse response = (IRestResponse)Configuration.ApiClient.CallApi (path_,
            Method.DELETE, queryParams, postBody, headerParams, formParams, fileParams,
            pathParams, httpContentType);

            // The status code is read before ExceptionFactory runs, so it is still captured when
            // the factory decides not to throw.
            int statusCode = (int)response.StatusCode;

            // If ExceptionFactory is null, or it returns null, no exception is raised for error
            // statuses. The caller then gets the status code back and has to check it. The factory
            // receives the operation name "DeleteGroup" and the raw response, so that name has to
            // stay in step with the method it reports on.
            if (ExceptionFactory != null) {
                Exception exception = ExceptionFactory ("DeleteGroup", response);
                if (exception != null) throw exception;
            }

            // A delete response has no data to return, so the body is always null and only the
            // status code and headers are passed back. If a header name appears twice,
            // ToDictionary throws an ArgumentException.
            return new ApiResponse<object> (statusCode,
				response.Headers.ToDictionary (x => x.Name, x => x.Value.ToString ()),
				null);
        }

        /// <summary>
        /// Delete a group with the given id.  Deleting a group also deletes all it&#39;s subgroups.   This allows you to delete the entire group hierarchy by deleting the root group.
        /// </summary>
        /// <param name="groupid">Unique identifier of a group.</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task DeleteGroupAsync (int? groupid)
        {
            // The returned ApiResponse is discarded. Errors still surface because any exception
            // from the awaited call propagates to the caller.
            await DeleteGroupAsyncWithHttpInfo (groupid);
        }

        /// <summary>
        /// Delete a group with the given id.  Deleting a group also deletes all it&#39;s subgroups.   This allows you to delete the entire group hierarchy by deleting the root group.
        /// </summary>
        /// <param name="groupid">Unique identifier of a group.</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<ApiResponse<object>> DeleteGroupAsyncWithHttpInfo (int? groupid)
        {
            // verify the required parameter 'groupid' is set
            if (!groupid.HasValue)
                throw new ApiException(400, "Missing required parameter 'groupid' when calling DefaultApi->DeleteGroup");

            // The async path must stay identical to the synchronous one. Only the transport call
            // differs, CallApiAsync instead of CallApi.
            var path_ = "/groups/{groupid}";

            var pathParams = new Dictionary<String, String> ();
            var queryParams = new List<KeyValuePair<String, String>> ();
            var headerParams = new Dictionary<String, String> (Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String> ();
            var fileParams = new Dictionary<String, FileParameter> ();
            Object postBody = null;

            // to determine the Content-Type header
            string[] httpContentTypes = new string[] {
				"application/json"
			};
            string httpContentType = Configuration.ApiClient.SelectHeaderContentType (httpContentTypes);

            // to determine the Accept header
            string[] httpHeaderAccepts = new string[] {
				"application/json"
			};
            string httpHeaderAccept = Configuration.ApiClient.SelectHeaderAccept (httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add ("Accept", httpHeaderAccept);

            if (groupid != null) pathParams.Add ("groupid", Configuration.ApiClient.ParameterToString (groupid)); // path parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) await Configuration.ApiClient.CallApiAsync (path_,
                Method.DELETE, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int)response.StatusCode;

            // The operation name passed here is the same "DeleteGroup" used by the synchronous
            // version, so both paths map errors the same way.
            if (ExceptionFactory != null) {
                Exception exception = ExceptionFactory ("DeleteGroup", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<object> (statusCode,
				response.Headers.ToDictionary (x => x.Name, x => x.Value.ToString ()),
				null);
        }

        /// <summary>
        /// Remove conference managment from the user.    This will remove all conferences that were owned by the user.  This will stop the conferences and lock out all users in it.
        /// </summary>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="conferenceId">Unique identifier of a conference.</param>
        /// <returns></returns>
        public void DeleteManagedConference (int? userId, int? conferenceId)
        {
             // The response is discarded, so callers of this method see failures only through
             // exceptions raised by ExceptionFactory.
             DeleteManagedConferenceWithHttpInfo (userId, conferenceId);
        }

        /// <summary>
        /// Remove conference managment from the user.    This will remove all conferences that were owned by the user.  This will stop the conferences and lock out all users in it.
        /// </summary>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="conferenceId">Unique identifier of a conference.</param>
        /// <returns></returns>
        public ApiResponse<object> DeleteManagedConferenceWithHttpInfo (int? userId, int? conferenceId)
        {
            // verify the required parameter 'userId' is set
            if (!userId.HasValue)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->DeleteManagedConference");
            // verify the required parameter 'conferenceId' is set
            if (!conferenceId.HasValue)
                throw new ApiException(400, "Missing required parameter 'conferenceId' when calling DefaultApi->DeleteManagedConference");

            // Both placeholders must be filled from pathParams, using keys that match the names
            // inside the braces exactly.
            var path_ = "/users/{userId}/managedConferences/{conferenceId}";

            var pathParams = new Dictionary<String, String> ();
            var queryParams = new List<KeyValuePair<String, String>> ();
            var headerParams = new Dictionary<String, String> (Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String> ();
            var fileParams = new Dictionary<String, FileParameter> ();
            Object postBody = null;

            // to determine the Content-Type header
            string[] httpContentTypes = new string[] {
				"application/json"
			};
            string httpContentType = Configuration.ApiClient.SelectHeaderContentType (httpContentTypes);

            // to determine the Accept header
            string[] httpHeaderAccepts = new string[] {
				"application/json"
			};
            string httpHeaderAccept = Configuration.ApiClient.SelectHeaderAccept (httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add ("Accept", httpHeaderAccept);

            // The key must match {userId} in path_. The null test is always true here because both
            // ids were already validated above.
            if (userId != null) pathParams.Add ("userId", Configuration.ApiClient.ParameterToString (userId)); // path parameter
            if (conferenceId != null) pathParams.Add ("conferenceId", Configuration.ApiClient.ParameterToString (conferenceId)); // path parameter


            // make the HTTP request
            IRestResponse response = (IRestResponse)Configuration.ApiClient.CallApi (path_,
            Method.DELETE, queryParams, postBody, headerParams, formParams, fileParams,
            pathParams, httpContentType);

            // The status code is captured before error mapping so it can be returned to the caller
            // even when no exception is thrown.
            int statusCode = (int)response.StatusCode;

            if (ExceptionFactory != null) {
                Exception exception = ExceptionFactory ("DeleteManagedConference", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<object> (statusCode,
				response.Headers.ToDictionary (x => x.Name, x => x.Value.ToString ()),
				null);
        }

        /// <summary>
        /// Remove conference managment from the user.    This will remove all conferences that were owned by the user.  This will stop the conferences and lock out all users in it.
        /// </summary>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="conferenceId">Unique identifier of a conference.</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task DeleteManagedConferenceAsync (int? userId, int? conferenceId)
        {
            // The returned ApiResponse is discarded, so errors surface only as propagated
            // exceptions.
            await DeleteManagedConferenceAsyncWithHttpInfo (userId, conferenceId);

        }

        /// <summary>
        /// Remove conference managment from the user.    This will remove all conferences that were owned by the user.  This will stop the conferences and lock out all users in it.
        /// </summary>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="conferenceId">Unique identifier of a conference.</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<ApiResponse<object>> DeleteManagedConferenceAsyncWithHttpInfo (int? userId, int? conferenceId)
        {
            // verify the required parameter 'userId' is set
            if (!userId.HasValue)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->DeleteManagedConference");
            // verify the required parameter 'conferenceId' is set
            if (!conferenceId.HasValue)
                throw new ApiException(400, "Missing required parameter 'conferenceId' when calling DefaultApi->DeleteManagedConference");

            // This must match the path in the synchronous variant, or the two calls would reach
            // different resources.
            var path_ = "/users/{userId}/managedConferences/{conferenceId}";

            var pathParams = new Dictionary<String, String> ();
            var queryParams = new List<KeyValuePair<String, String>> ();
            var headerParams = new Dictionary<String, String> (Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String> ();
            var fileParams = new Dictionary<String, FileParameter> ();
            Object postBody = null;

            // to determine the Content-Type header
            string[] httpContentTypes = new string[] {
				"application/json"
			};
            string httpContentType = Configuration.ApiClient.SelectHeaderContentType (httpContentTypes);

            // to determine the Accept header
            string[] httpHeaderAccepts = new string[] {
				"application/json"
			};
            string httpHeaderAccept = Configuration.ApiClient.SelectHeaderAccept (httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add ("Accept", httpHeaderAccept);

            if (userId != null) pathParams.Add ("userId", Configuration.ApiClient.ParameterToString (userId)); // path parameter
            if (conferenceId != null) pathParams.Add ("conferenceId", Configuration.ApiClient.ParameterToString (conferenceId)); // path parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) await Configuration.ApiClient.CallApiAsync (path_,
                Method.DELETE, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int)response.StatusCode;

            if (ExceptionFactory != null) {
                Exception exception = ExceptionFactory ("DeleteManagedConference", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<object> (statusCode,
				response.Headers.ToDictionary (x => x.Name, x => x.Value.ToString ()),
				null);
        }

        /// <summary>
        /// Delete a phone assignment to a user
        /// </summary>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="phoneId">Unique identifier of a phone.</param>
        /// <returns></returns>
        public void DeletePhoneAssignment (int? userId, int? phoneId)
        {
             // The result is discarded. A non-success status raises nothing unless
             // ExceptionFactory maps it to an exception.
             DeletePhoneAssignmentWithHttpInfo (userId, phoneId);
        }

        /// <summary>
        /// Delete a phone assignment to a user
        /// </summary>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="phoneId">Unique identifier of a phone.</param>
        /// <returns></returns>
        public ApiResponse<object> DeletePhoneAssignmentWithHttpInfo (int? userId, int? phoneId)
        {
            // verify the required parameter 'userId' is set
            if (!userId.HasValue)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->DeletePhoneAssignment");
            // verify the required parameter 'phoneId' is set
            if (!phoneId.HasValue)
                throw new ApiException(400, "Missing required parameter 'phoneId' when calling DefaultApi->DeletePhoneAssignment");

            // phoneId names the assignment to remove under the given user. Both path keys below
            // must match these placeholder names.
            var path_ = "/users/{userId}/phoneconfig/phones/{phoneId}";

            var pathParams = new Dictionary<String, String> ();
            var queryParams = new List<KeyValuePair<String, String>> ();
            var headerParams = new Dictionary<String, String> (Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String> ();
            var fileParams = new Dictionary<String, FileParameter> ();
            Object postBody = null;

            // to determine the Content-Type header
            string[] httpContentTypes = new string[] {
				"application/json"
			};
            string httpContentType = Configuration.ApiClient.SelectHeaderContentType (httpContentTypes);

            // to determine the Accept header
            string[] httpHeaderAccepts = new string[] {
				"application/json"
			};
            string httpHeaderAccept = Configuration.ApiClient.SelectHeaderAccept (httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add ("Accept", httpHeaderAccept);

            if (userId != null) pathParams.Add ("userId", Configuration.ApiClient.ParameterToString (userId)); // path parameter
            if (phoneId != null) pathParams.Add ("phoneId", Configuration.ApiClient.ParameterToString (phoneId)); // path parameter


            // make the HTTP request
            IRestResponse response = (IRestResponse)Configuration.ApiClient.CallApi (path_,
            Method.DELETE, queryParams, postBody, headerParams, formParams, fileParams,
            pathParams, httpContentType);

            int statusCode = (int)response.StatusCode;

            if (ExceptionFactory != null) {
                Exception exception = ExceptionFactory ("DeletePhoneAssignment", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<object> (statusCode,
				response.Headers.ToDictionary (x => x.Name, x => x.Value.ToString ()),
				null);
        }

        /// <summary>
        /// Delete a phone assignment to a user
        /// </summary>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="phoneId">Unique identifier of a phone.</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task DeletePhoneAssignmentAsync (int? userId, int? phoneId)
        {
            // The returned ApiResponse is discarded, so errors surface only as propagated
            // exceptions.
            await DeletePhoneAssignmentAsyncWithHttpInfo (userId, phoneId);

        }

        /// <summary>
        /// Delete a phone assignment to a user
        /// </summary>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="phoneId">Unique identifier of a phone.</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<ApiResponse<object>> DeletePhoneAssignmentAsyncWithHttpInfo (int? userId, int? phoneId)
        {
            // verify the required parameter 'userId' is set
            if (!userId.HasValue)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->DeletePhoneAssignment");
            // verify the required parameter 'phoneId' is set
            if (!phoneId.HasValue)
                throw new ApiException(400, "Missing required parameter 'phoneId' when calling DefaultApi->DeletePhoneAssignment");

            var path_ = "/users/{userId}/phoneconfig/phones/{phoneId}";

            var pathParams = new Dictionary<String, String> ();
            var queryParams = new List<KeyValuePair<String, String>> ();
            var headerParams = new Dictionary<String, String> (Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String> ();
            var fileParams = new Dictionary<String, FileParameter> ();
            Object postBody = null;

            // to determine the Content-Type header
            string[] httpContentTypes = new string[] {
				"application/json"
			};
            string httpContentType = Configuration.ApiClient.SelectHeaderContentType (httpContentTypes);

            // to determine the Accept header
            string[] httpHeaderAccepts = new string[] {
				"application/json"
			};
            string httpHeaderAccept = Configuration.ApiClient.SelectHeaderAccept (httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add ("Accept", httpHeaderAccept);

            if (userId != null) pathParams.Add ("userId", Configuration.ApiClient.ParameterToString (userId)); // path parameter
            if (phoneId != null) pathParams.Add ("phoneId", Configuration.ApiClient.ParameterToString (phoneId)); // path parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) await Configuration.ApiClient.CallApiAsync (path_,
                Method.DELETE, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int)response.StatusCode;

            if (ExceptionFactory != null) {
                Exception exception = ExceptionFactory ("DeletePhoneAssignment", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<object> (statusCode,
				response.Headers.ToDictionary (x => x.Name, x => x.Value.ToString ()),
				null);
        }

        /// <summary>
        /// Delete extension number for a user.  User might have multiple numbers in multiple switch cluster.
        /// </summary>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="phoneNumberId">Unique identifier of a phone number assignment.</param>
        /// <returns></returns>
        public void DeletePhoneNumberAssignment (int? userId, int? phoneNumberId)
        {
             // Failures are reported only as exceptions, and only when ExceptionFactory produces
             // one.
             DeletePhoneNumberAssignmentWithHttpInfo (userId, phoneNumberId);
        }

        /// <summary>
        /// Delete extension number for a user.  User might have multiple numbers in multiple switch cluster.
        /// </summary>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="phoneNumberId">Unique identifier of a phone number assignment.</param>
        /// <returns></returns>
        public ApiResponse<object> DeletePhoneNumberAssignmentWithHttpInfo (int? userId, int? phoneNumberId)
        {
            // verify the required parameter 'userId' is set
            if (!userId.HasValue)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->DeletePhoneNumberAssignment");
            // verify the required parameter 'phoneNumberId' is set
            if (!phoneNumberId.HasValue)
                throw new ApiException(400, "Missing required parameter 'phoneNumberId' when calling DefaultApi->DeletePhoneNumberAssignment");

            // phoneNumberId identifies a single assignment. Several assignments held by one user
            // can be removed together through the batch "delete" endpoint.
            var path_ = "/users/{userId}/phonenumberconfig/phonenumbers/{phoneNumberId}";

            var pathParams = new Dictionary<String, String> ();
            var queryParams = new List<KeyValuePair<String, String>> ();
            var headerParams = new Dictionary<String, String> (Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String> ();
            var fileParams = new Dictionary<String, FileParameter> ();
            Object postBody = null;

            // to determine the Content-Type header
            string[] httpContentTypes = new string[] {
				"application/json"
			};
            string httpContentType = Configuration.ApiClient.SelectHeaderContentType (httpContentTypes);

            // to determine the Accept header
            string[] httpHeaderAccepts = new string[] {
				"application/json"
			};
            string httpHeaderAccept = Configuration.ApiClient.SelectHeaderAccept (httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add ("Accept", httpHeaderAccept);

            // Keys must match {userId} and {phoneNumberId} exactly. Both values were already
            // checked, so these null tests always pass.
            if (userId != null) pathParams.Add ("userId", Configuration.ApiClient.ParameterToString (userId)); // path parameter
            if (phoneNumberId != null) pathParams.Add ("phoneNumberId", Configuration.ApiClient.ParameterToString (phoneNumberId)); // path parameter


            // make the HTTP request
            IRestResponse response = (IRestResponse)Configuration.ApiClient.CallApi (path_,
            Method.DELETE, queryParams, postBody, headerParams, formParams, fileParams,
            pathParams, httpContentType);

            int statusCode = (int)response.StatusCode;

            if (ExceptionFactory != null) {
                Exception exception = ExceptionFactory ("DeletePhoneNumberAssignment", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<object> (statusCode,
				response.Headers.ToDictionary (x => x.Name, x => x.Value.ToString ()),
				null);
        }

        /// <summary>
        /// Delete extension number for a user.  User might have multiple numbers in multiple switch cluster.
        /// </summary>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="phoneNumberId">Unique identifier of a phone number assignment.</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task DeletePhoneNumberAssignmentAsync (int? userId, int? phoneNumberId)
        {
            // The returned ApiResponse is discarded, so errors surface only as propagated
            // exceptions.
            await DeletePhoneNumberAssignmentAsyncWithHttpInfo (userId, phoneNumberId);

        }

        /// <summary>
        /// Delete extension number for a user.  User might have multiple numbers in multiple switch cluster.
        /// </summary>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="phoneNumberId">Unique identifier of a phone number assignment.</param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<ApiResponse<object>> DeletePhoneNumberAssignmentAsyncWithHttpInfo (int? userId, int? phoneNumberId)
        {
            // verify the required parameter 'userId' is set
            if (!userId.HasValue)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->DeletePhoneNumberAssignment");
            // verify the required parameter 'phoneNumberId' is set
            if (!phoneNumberId.HasValue)
                throw new ApiException(400, "Missing required parameter 'phoneNumberId' when calling DefaultApi->DeletePhoneNumberAssignment");

            var path_ = "/users/{userId}/phonenumberconfig/phonenumbers/{phoneNumberId}";

            var pathParams = new Dictionary<String, String> ();
            var queryParams = new List<KeyValuePair<String, String>> ();
            var headerParams = new Dictionary<String, String> (Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String> ();
            var fileParams = new Dictionary<String, FileParameter> ();
            Object postBody = null;

            // to determine the Content-Type header
            string[] httpContentTypes = new string[] {
				"application/json"
			};
            string httpContentType = Configuration.ApiClient.SelectHeaderContentType (httpContentTypes);

            // to determine the Accept header
            string[] httpHeaderAccepts = new string[] {
				"application/json"
			};
            string httpHeaderAccept = Configuration.ApiClient.SelectHeaderAccept (httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add ("Accept", httpHeaderAccept);

            if (userId != null) pathParams.Add ("userId", Configuration.ApiClient.ParameterToString (userId)); // path parameter
            if (phoneNumberId != null) pathParams.Add ("phoneNumberId", Configuration.ApiClient.ParameterToString (phoneNumberId)); // path parameter

            // make the HTTP request
            IRestResponse response = (IRestResponse) await Configuration.ApiClient.CallApiAsync (path_,
                Method.DELETE, queryParams, postBody, headerParams, formParams, fileParams,
                pathParams, httpContentType);

            int statusCode = (int)response.StatusCode;

            if (ExceptionFactory != null) {
                Exception exception = ExceptionFactory ("DeletePhoneNumberAssignment", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<object> (statusCode,
				response.Headers.ToDictionary (x => x.Name, x => x.Value.ToString ()),
				null);
        }

        /// <summary>
        /// Delete extension numbers  for a user.  User might have multiple numbers in multiple switch cluster.
        /// </summary>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="phoneNumberAssignments"></param>
        /// <returns></returns>
        public void DeletePhoneNumberAssignments (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments)
        {
             // This wraps the batch call and discards its response.
             DeletePhoneNumberAssignmentsWithHttpInfo (userId, phoneNumberAssignments);
        }

        /// <summary>
        /// Delete extension numbers  for a user.  User might have multiple numbers in multiple switch cluster.
        /// </summary>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="phoneNumberAssignments"></param>
        /// <returns></returns>
        public ApiResponse<object> DeletePhoneNumberAssignmentsWithHttpInfo (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments)
        {
            // verify the required parameter 'userId' is set
            if (!userId.HasValue)
                throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->DeletePhoneNumberAssignments");
            // verify the required parameter 'phoneNumberAssignments' is set
            if (phoneNumberAssignments == null)
                throw new ApiException(400, "Missing required parameter 'phoneNumberAssignments' when calling DefaultApi->DeletePhoneNumberAssignments");

            // Batch removal goes through POST to a fixed "delete" segment rather than through
            // DELETE, because it needs a request body. The body carries the assignments to remove,
            // and userId is the only path placeholder.
            var path_ = "/users/{userId}/phonenumberconfig/phonenumbers/delete";

            var pathParams = new Dictionary<String, String> ();
            var queryParams = new List<KeyValuePair<String, String>> ();
            var headerParams = new Dictionary<String, String> (Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String> ();
            var fileParams = new Dictionary<String, FileParameter> ();
            Object postBody = null;

            // to determine the Content-Type header
            string[] httpContentTypes = new string[] {
				"application/json"
			};
            string httpContentType = Configuration.ApiClient.SelectHeaderContentType (httpContentTypes);

            // to determine the Accept header
            string[] httpHeaderAccepts = new string[] {
				"application/json"
			};
            string httpHeaderAccept = Configuration.ApiClient.SelectHeaderAccept (httpHeaderAccepts);
            if (httpHeaderAccept != null)
                headerParams.Add ("Accept", httpHeaderAccept);

            if (userId != null) pathParams.Add ("userId", Configuration.ApiClient.ParameterToString (userId)); // path parameter
            // The list is serialized to JSON as the request body. The byte[] test can never match
            // a List, so the else branch only ever runs when the list is null, and the null check
            // above has already thrown in that case. An empty list is not rejected here and is
            // sent as an empty JSON array.
            if (phoneNumberAssignments != null && phoneNumberAssignments.GetType () != typeof(byte[]))
            {
                postBody = Configuration.ApiClient.Serialize (phoneNumberAssignments); // http body (model) parameter
            }
            else
            {
                postBody = phoneNumberAssignments; // byte array
            }

            // make the HTTP request
            IRestResponse response = (IRestResponse)Configuration.ApiClient.CallApi (path_,
            Method.POST, queryParams, postBody, headerParams, formParams, fileParams,
            pathParams, httpContentType);

            // The error mapping uses "DeletePhoneNumberAssignments", the plural name, which keeps
            // the batch call separate from the single-item "DeletePhoneNumberAssignment".
            int statusCode = (int)response.StatusCode;

            if (ExceptionFactory != null) {
                Exception exception = ExceptionFactory ("DeletePhoneNumberAssignments", response);
                if (exception != null) throw exception;
            }

            return new ApiResponse<object> (statusCode,
				response.Headers.ToDictionary (x => x.Name, x => x.Value.ToString ()),
				null);
        }

        /// <summary>
        /// Delete extension numbers  for a user.  User might have multiple numbers in multiple switch cluster.
        /// </summary>
        /// <param name="userId">Unique identifier of a user.</param>
        /// <param name="phoneNumberAssignments"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task DeletePhoneNumberAssignmentsAsync (int? userId, List<PhoneNumberAssignment> phoneNumberAssignments)
        {
            // The async variant follows the same rules as the synchronous one: a null id or a null
            // list throws before any request is sent, and the response is discarded.
            await DeletePhoneNumberAssignmentsAsyncWithHttpInfo (userId, phoneNumberAssignments);
        }
    }
}
