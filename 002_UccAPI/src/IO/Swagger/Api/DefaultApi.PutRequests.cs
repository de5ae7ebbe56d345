using System;
using System.Collections.Generic;
using RestSharp;
using System.Linq;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
  public partial class DefaultApi : IDefaultApi, IApiAccessor
  {
    /// <summary>
    /// 
    /// </summary>
    /// <param name="image"></param>
    /// <param name="userId"></param>
    /// <returns>ApiResponse of Object(void)</returns>
    public ApiResponse<Object> PutAvatarWithHttpInfo (byte[] image, int? userId)
    {
      // verify the required parameter 'image' is set
      if (image == null)
        throw new ApiException(400, "Missing required parameter 'image' when calling DefaultApi->PutAvatar");
      // verify the required parameter 'userId' is set
      if (userId == null)
        throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->PutAvatar");
    
      // The name in braces must match the key added to pathParams below.
      var path = "/users/{userId}/avatar";
      
      // path params
      var pathParams = new Dictionary<String, String>();
      // query params
      var queryParams = new List<KeyValuePair<String, String>>();
      // header params
      var headerParams = new Dictionary<String, String>(Configuration.DefaultHeader);
      // form params
      var formParams = new Dictionary<String, String>();
      var fileParams = new Dictionary<String, FileParameter>();
      Object postBody = null;

      String[] contentTypes = new String[] {
        "image/png", "image/jpeg", "image/gif"
      };      
      // The body is the raw image, so only image media types are offered. Nothing here checks that
      // the chosen type matches the actual format of the bytes.
      String contentType = Configuration.ApiClient.SelectHeaderContentType(contentTypes);

      String[] accepts = new String[] {
        "application/json"
      };      
      String accept = Configuration.ApiClient.SelectHeaderAccept(accepts);
      // headerParams is a fresh copy of DefaultHeader, so adding Accept leaves the shared defaults
      // untouched. Dictionary.Add throws ArgumentException if DefaultHeader already holds an
      // "Accept" key.
      if (accept != null)
        headerParams.Add("Accept", accept);

      // userId was checked above, so this always fills the {userId} placeholder.
      if (userId != null) pathParams.Add("userId", Configuration.ApiClient.ParameterToString(userId)); // path parameter

      // Because image is declared byte[], a non-null argument always takes the else branch. The
      // bytes go out as the raw request body and are never JSON-serialized.
      if (image != null && image.GetType() != typeof(byte[])) {
        postBody = Configuration.ApiClient.Serialize(image); // http body (model) parameter
      }
      else {
        postBody = image; // byte array
      }

      // make the HTTP request
      var response = (IRestResponse) Configuration.ApiClient.CallApi(path,
        Method.PUT, queryParams, postBody, headerParams, formParams, fileParams, pathParams, contentType);

      // The numeric HTTP code is kept so that, without a factory, the caller can still tell
      // success from failure.
      int statusCode = (int) response.StatusCode;
      
      // Without an ExceptionFactory, nothing in this method rejects an error status. The status
      // code is simply returned, and the caller must inspect it.
      if (ExceptionFactory != null)
      {
        // The sync and async forms pass the same operation name to the factory, so both report
        // errors under one label.
        var exception = ExceptionFactory("PutAvatar", response);
        if (exception != null) throw exception;
      }

      // ToDictionary throws ArgumentException if the response repeats a header name, so such a
      // response fails here even after a successful status. Data is null because this call returns
      // no body.
      return new ApiResponse<Object>(statusCode,
        response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
        null);
      
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="image"></param>
    /// <param name="userId"></param>
    /// <returns>Task of void</returns>
    public async System.Threading.Tasks.Task PutAvatarAsync (byte[] image, int? userId)
    {
       // Awaits the full call and drops the response. Errors reach the caller only through
       // ExceptionFactory or a fault of the awaited task.
       await PutAvatarAsyncWithHttpInfo(image, userId);

    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="image"></param>
    /// <param name="userId"></param>
    /// <returns>Task of ApiResponse</returns>
    public async System.Threading.Tasks.Task<ApiResponse<Object>> PutAvatarAsyncWithHttpInfo (byte[] image, int? userId)
    {
      // verify the required parameter 'image' is set
      if (image == null)
        throw new ApiException(400, "Missing required parameter 'image' when calling DefaultApi->PutAvatar");
      // verify the required parameter 'userId' is set
      if (userId == null)
        throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->PutAvatar");
    
      // Mirrors PutAvatarWithHttpInfo step for step; any change to path, headers or body handling
      // must be made in both.
      var path = "/users/{userId}/avatar";
      
      // path params
      var pathParams = new Dictionary<String, String>();
      // query params
      var queryParams = new List<KeyValuePair<String, String>>();
      // header params
      var headerParams = new Dictionary<String, String>(Configuration.DefaultHeader);
      // form params
      var formParams = new Dictionary<String, String>();
      var fileParams = new Dictionary<String, FileParameter>();
      Object postBody = null;

      String[] contentTypes = new String[] {
        "image/png", "image/jpeg", "image/gif"
      };      
      // Only image media types are offered, matching the raw-bytes body below.
      String contentType = Configuration.ApiClient.SelectHeaderContentType(contentTypes);

      String[] accepts = new String[] {
        "application/json"
      };      
      String accept = Configuration.ApiClient.SelectHeaderAccept(accepts);
      if (accept != null)
        headerParams.Add("Accept", accept);

      if (userId != null) pathParams.Add("userId", Configuration.ApiClient.ParameterToString(userId)); // path parameter

      // As in the synchronous form, a byte[] image is sent as the raw body, not serialized.
      if (image != null && image.GetType() != typeof(byte[])) {
        postBody = Configuration.ApiClient.Serialize(image); // http body (model) parameter
      }
      else {
        postBody = image; // byte array
      }

      // make the HTTP request
      var response = (IRestResponse) await Configuration.ApiClient.CallApiAsync(path,
        Method.PUT, queryParams, postBody, headerParams, formParams, fileParams, pathParams, contentType);

      int statusCode = (int) response.StatusCode;
      
      // As in the synchronous form, without a factory an error status is returned rather than
      // thrown.
      if (ExceptionFactory != null)
      {
        var exception = ExceptionFactory("PutAvatar", response);
        if (exception != null) throw exception;
      }

      return new ApiResponse<Object>(statusCode,
        response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
        null);
      
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="userId">This is the userId of the user for whom you want to change the conference configuration.</param>
    /// <param name="conferenceConfiguration"></param>
    /// <returns>void</returns>
    public void PutConferenceConfiguration (int? userId, ConferenceConfiguration conferenceConfiguration)
    {
      
      // Discards the ApiResponse, so status and headers are lost. An error surfaces only if
      // ExceptionFactory returns an exception.
      PutConferenceConfigurationWithHttpInfo(userId, conferenceConfiguration);
      return;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="userId">This is the userId of the user for whom you want to change the conference configuration.</param>
    /// <param name="conferenceConfiguration"></param>
    /// <returns>ApiResponse of Object(void)</returns>
    public ApiResponse<Object> PutConferenceConfigurationWithHttpInfo (int? userId, ConferenceConfiguration conferenceConfiguration)
    {
      // verify the required parameter 'userId' is set
      if (userId == null)
        throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->PutConferenceConfiguration");
      // verify the required parameter 'conferenceConfiguration' is set
      if (conferenceConfiguration == null)
        throw new ApiException(400, "Missing required parameter 'conferenceConfiguration' when calling DefaultApi->PutConferenceConfiguration");
    
      var path = "/conferenceConfiguration";
      
      // path params
      var pathParams = new Dictionary<String, String>();
      // query params
      var queryParams = new List<KeyValuePair<String, String>>();
      // header params
      var headerParams = new Dictionary<String, String>(Configuration.DefaultHeader);
      // form params
      var formParams = new Dictionary<String, String>();
      var fileParams = new Dictionary<String, FileParameter>();
      Object postBody = null;

      // userId goes in the query string because this path has no placeholder for it. It was
      // checked above, so it is always present.
      if (userId != null) queryParams.AddRange(Configuration.ApiClient.ParameterToKeyValuePairs("", "userId", userId)); // query parameter

      String[] contentTypes = new String[] {
        "application/json"
      };      
      String contentType = Configuration.ApiClient.SelectHeaderContentType(contentTypes);

      String[] accepts = new String[] {
        "application/json"
      };      
      String accept = Configuration.ApiClient.SelectHeaderAccept(accepts);
      if (accept != null)
        headerParams.Add("Accept", accept);

      // A ConferenceConfiguration instance can never have type byte[], and null was rejected
      // above. So the body is always the serialized model and the else branch cannot run.
      if (conferenceConfiguration != null && conferenceConfiguration.GetType() != typeof(byte[])) {
        postBody = Configuration.ApiClient.Serialize(conferenceConfiguration); // http body (model) parameter
      }
      else {
        postBody = conferenceConfiguration; // byte array
      }

      // make the HTTP request
      var response = (IRestResponse) Configuration.ApiClient.CallApi(path,
        Method.PUT, queryParams, postBody, headerParams, formParams, fileParams, pathParams, contentType);

      int statusCode = (int) response.StatusCode;
      
      if (ExceptionFactory != null)
      {
        var exception = ExceptionFactory("PutConferenceConfiguration", response);
        if (exception != null) throw exception;
      }

      return new ApiResponse<Object>(statusCode,
        response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
        null);
      
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="userId">This is the userId of the user for whom you want to change the conference configuration.</param>
    /// <param name="conferenceConfiguration"></param>
    /// <returns>Task of void</returns>
    public async System.Threading.Tasks.Task PutConferenceConfigurationAsync (int? userId, ConferenceConfiguration conferenceConfiguration)
    {
       // Awaits and drops the response; status and headers are not available to the caller.
       await PutConferenceConfigurationAsyncWithHttpInfo(userId, conferenceConfiguration);

    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="userId">This is the userId of the user for whom you want to change the conference configuration.</param>
    /// <param name="conferenceConfiguration"></param>
    /// <returns>Task of ApiResponse</returns>
    public async System.Threading.Tasks.Task<ApiResponse<Object>> PutConferenceConfigurationAsyncWithHttpInfo (int? userId, ConferenceConfiguration conferenceConfiguration)
    {
      // verify the required parameter 'userId' is set
      if (userId == null)
        throw new ApiException(400, "Missing required parameter 'userId' when calling DefaultApi->PutConferenceConfiguration");
      // verify the required parameter 'conferenceConfiguration' is set
      if (conferenceConfiguration == null)
        throw new ApiException(400, "Missing required parameter 'conferenceConfiguration' when calling DefaultApi->PutConferenceConfiguration");
    
      // Mirrors PutConferenceConfigurationWithHttpInfo; keep the two in step.
      var path = "/conferenceConfiguration";
      
      // path params
      var pathParams = new Dictionary<String, String>();
      // query params
      var queryParams = new List<KeyValuePair<String, String>>();
      // header params
      var headerParams = new Dictionary<String, String>(Configuration.DefaultHeader);
      // form params
      var formParams = new Dictionary<String, String>();
      var fileParams = new Dictionary<String, FileParameter>();
      Object postBody = null;

      // Same query placement as the synchronous form; userId is always present here.
      if (userId != null) queryParams.AddRange(Configuration.ApiClient.ParameterToKeyValuePairs("", "userId", userId)); // query parameter

      String[] contentTypes = new String[] {
        "application/json"
      };      
      String contentType = Configuration.ApiClient.SelectHeaderContentType(contentTypes);

      String[] accepts = new String[] {
        "application/json"
      };      
      String accept = Configuration.ApiClient.SelectHeaderAccept(accepts);
      if (accept != null)
        headerParams.Add("Accept", accept);

      // Always serializes here, for the same reason as in the synchronous form.
      if (conferenceConfiguration != null && conferenceConfiguration.GetType() != typeof(byte[])) {
        postBody = Configuration.ApiClient.Serialize(conferenceConfiguration); // http body (model) parameter
      }
      else {
        postBody = conferenceConfiguration; // byte array
      }

      // make the HTTP request
      var response = (IRestResponse) await Configuration.ApiClient.CallApiAsync(path,
        Method.PUT, queryParams, postBody, headerParams, formParams, fileParams, pathParams, contentType);

      int statusCode = (int) response.StatusCode;
      
      if (ExceptionFactory != null)
      {
        var exception = ExceptionFactory("PutConferenceConfiguration", response);
        if (exception != null) throw exception;
      }

      return new ApiResponse<Object>(statusCode,
        response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
        null);
      
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="contactId"></param>
    /// <param name="contact"></param>
    /// <param name="userId"> (optional)</param>
    /// <returns>void</returns>
    public void PutContact (string contactId, Contact contact, string userId = null)
    {
      
      // Discards the ApiResponse. Without an ExceptionFactory, a failed update goes unnoticed by
      // the caller.
      PutContactWithHttpInfo(contactId, contact, userId);
      return;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="contactId"></param>
    /// <param name="contact"></param>
    /// <param name="userId"> (optional)</param>
    /// <returns>ApiResponse of Object(void)</returns>
    public ApiResponse<Object> PutContactWithHttpInfo (string contactId, Contact contact, string userId = null)
    {
      // verify the required parameter 'contactId' is set
      if (contactId == null)
        throw new ApiException(400, "Missing required parameter 'contactId' when calling DefaultApi->PutContact");
      // verify the required parameter 'contact' is set
      if (contact == null)
        throw new ApiException(400, "Missing required parameter 'contact' when calling DefaultApi->PutContact");
    
      // The name in braces must match the key added to pathParams below.
      var path = "/contacts/{contactId}";
      
      // path params
      var pathParams = new Dictionary<String, String>();
      // query params
      var queryParams = new List<KeyValuePair<String, String>>();
      // header params
      var headerParams = new Dictionary<String, String>(Configuration.DefaultHeader);
      // form params
      var formParams = new Dictionary<String, String>();
      var fileParams = new Dictionary<String, FileParameter>();
      Object postBody = null;

      // contactId was rejected above if null, so the {contactId} placeholder is always filled.
      if (contactId != null) pathParams.Add("contactId", Configuration.ApiClient.ParameterToString(contactId)); // path parameter

      String[] contentTypes = new String[] {
        "application/json"
      };      
      String contentType = Configuration.ApiClient.SelectHeaderContentType(contentTypes);

      String[] accepts = new String[] {
        "application/json"
      };      
      String accept = Configuration.ApiClient.SelectHeaderAccept(accepts);
      if (accept != null)
        headerParams.Add("Accept", accept);

      // Here userId is an optional string, unlike the int? of the conference call. When it is
      // null, the query parameter is omitted.
      if (userId != null) queryParams.AddRange(Configuration.ApiClient.ParameterToKeyValuePairs("", "userId", userId)); // query parameter

      // A Contact can never have type byte[], and null was rejected above, so the contact is
      // always serialized into the body.
      if (contact != null && contact.GetType() != typeof(byte[])) {
        postBody = Configuration.ApiClient.Serialize(contact); // http body (model) parameter
      }
      else {
        postBody = contact; // byte array
      }

      // make the HTTP request
      var response = (IRestResponse) Configuration.ApiClient.CallApi(path,
        Method.PUT, queryParams, postBody, headerParams, formParams, fileParams, pathParams, contentType);

      int statusCode = (int) response.StatusCode;
      
      if (ExceptionFactory != null)
      {
        var exception = ExceptionFactory("PutContact", response);
        if (exception != null) throw exception;
      }

      return new ApiResponse<Object>(statusCode,
        response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
        null);
      
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="contactId"></param>
    /// <param name="contact"></param>
    /// <param name="userId"> (optional)</param>
    /// <returns>Task of void</returns>
    public async System.Threading.Tasks.Task PutContactAsync (string contactId, Contact contact, string userId = null)
    {
       // Awaits and drops the response; status and headers are not available to the caller.
       await PutContactAsyncWithHttpInfo(contactId, contact, userId);

    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="contactId"></param>
    /// <param name="contact"></param>
    /// <param name="userId"> (optional)</param>
    /// <returns>Task of ApiResponse</returns>
    public async System.Threading.Tasks.Task<ApiResponse<Object>> PutContactAsyncWithHttpInfo (string contactId, Contact contact, string userId = null)
    {
      // verify the required parameter 'contactId' is set
      if (contactId == null)
        throw new ApiException(400, "Missing required parameter 'contactId' when calling DefaultApi->PutContact");
      // verify the required parameter 'contact' is set
      if (contact == null)
        throw new ApiException(400, "Missing required parameter 'contact' when calling DefaultApi->PutContact");
    
      // Mirrors PutContactWithHttpInfo; keep the two in step.
      var path = "/contacts/{contactId}";
      
      // path params
      var pathParams = new Dictionary<String, String>();
      // query params
      var queryParams = new List<KeyValuePair<String, String>>();
      // header params
      var headerParams = new Dictionary<String, String>(Configuration.DefaultHeader);
      // form params
      var formParams = new Dictionary<String, String>();
      var fileParams = new Dictionary<String, FileParameter>();
      Object postBody = null;

      if (contactId != null) pathParams.Add("contactId", Configuration.ApiClient.ParameterToString(contactId)); // path parameter

      String[] contentTypes = new String[] {
        "application/json"
      };      
      String contentType = Configuration.ApiClient.SelectHeaderContentType(contentTypes);

      String[] accepts = new String[] {
        "application/json"
      };      
      String accept = Configuration.ApiClient.SelectHeaderAccept(accepts);
      if (accept != null)
        headerParams.Add("Accept", accept);

      // Optional userId, omitted from the query string when null.
      if (userId != null) queryParams.AddRange(Configuration.ApiClient.ParameterToKeyValuePairs("", "userId", userId)); // query parameter

      // Always serializes here, as in the synchronous form.
      if (contact != null && contact.GetType() != typeof(byte[])) {
        postBody = Configuration.ApiClient.Serialize(contact); // http body (model) parameter
      }
      else {
        postBody = contact; // byte array
      }

      // make the HTTP request
      var response = (IRestResponse) await Configuration.ApiClient.CallApiAsync(path,
        Method.PUT, queryParams, postBody, headerParams, formParams, fileParams, pathParams, contentType);

      int statusCode = (int) response.StatusCode;
      
      if (ExceptionFactory != null)
      {
        var exception = ExceptionFactory("PutContact", response);
        if (exception != null) throw exception;
      }

      return new ApiResponse<Object>(statusCode,
        response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
        null);
      
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="fmcId"></param>
    /// <param name="fmcPhone"></param>
    /// <param name="userId"> (optional)</param>
    /// <returns>void</returns>
    public void PutFmcPhone (string fmcId, FmcPhone fmcPhone, string userId = null)
    {
      
      // Discards the ApiResponse. Without an ExceptionFactory, a failed update goes unnoticed by
      // the caller.
      PutFmcPhoneWithHttpInfo(fmcId, fmcPhone, userId);
      return;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="fmcId"></param>
    /// <param name="fmcPhone"></param>
    /// <param name="userId"> (optional)</param>
    /// <returns>ApiResponse of Object(void)</returns>
    public ApiResponse<Object> PutFmcPhoneWithHttpInfo (string fmcId, FmcPhone fmcPhone, string userId = null)
    {
      // verify the required parameter 'fmcId' is set
      if (fmcId == null)
        throw new ApiException(400, "Missing required parameter 'fmcId' when calling DefaultApi->PutFmcPhone");
      // verify the required parameter 'fmcPhone' is set
      if (fmcPhone == null)
        throw new ApiException(400, "Missing required parameter 'fmcPhone' when calling DefaultApi->PutFmcPhone");
    
      // The name in braces must match the key added to pathParams below.
      var path = "/fmcPhones/{fmcId}";
      
      // path params
      var pathParams = new Dictionary<String, String>();
      // query params
      var queryParams = new List<KeyValuePair<String, String>>();
      // header params
      var headerParams = new Dictionary<String, String>(Configuration.DefaultHeader);
      // form params
      var formParams = new Dictionary<String, String>();
      var fileParams = new Dictionary<String, FileParameter>();
      Object postBody = null;

      // fmcId was rejected above if null, so the {fmcId} placeholder is always filled.
      if (fmcId != null) pathParams.Add("fmcId", Configuration.ApiClient.ParameterToString(fmcId)); // path parameter

      String[] contentTypes = new String[] {
        "application/json"
      };      
      String contentType = Configuration.ApiClient.SelectHeaderContentType(contentTypes);

      String[] accepts = new String[] {
        "application/json"
      };      
      String accept = Configuration.ApiClient.SelectHeaderAccept(accepts);
      if (accept != null)
        headerParams.Add("Accept", accept);

      // Optional userId, omitted from the query string when null.
      if (userId != null) queryParams.AddRange(Configuration.ApiClient.ParameterToKeyValuePairs("", "userId", userId)); // query parameter

      // An FmcPhone can never have type byte[], and null was rejected above, so the body is always
      // the serialized model.
      if (fmcPhone != null && fmcPhone.GetType() != typeof(byte[])) {
        postBody = Configuration.ApiClient.Serialize(fmcPhone); // http body (model) parameter
      }
      else {
        postBody = fmcPhone; // byte array
      }

      // make the HTTP request
      var response = (IRestResponse) Configuration.ApiClient.CallApi(path,
        Method.PUT, queryParams, postBody, headerParams, formParams, fileParams, pathParams, contentType);

      int statusCode = (int) response.StatusCode;
      
      if (ExceptionFactory != null)
      {
        var exception = ExceptionFactory("PutFmcPhone", response);
        if (exception != null) throw exception;
      }

      return new ApiResponse<Object>(statusCode,
        response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
        null);
      
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="fmcId"></param>
    /// <param name="fmcPhone"></param>
    /// <param name="userId"> (optional)</param>
    /// <returns>Task of void</returns>
    public async System.Threading.Tasks.Task PutFmcPhoneAsync (string fmcId, FmcPhone fmcPhone, string userId = null)
    {
       // Awaits and drops the response; status and headers are not available to the caller.
       await PutFmcPhoneAsyncWithHttpInfo(fmcId, fmcPhone, userId);

    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="fmcId"></param>
    /// <param name="fmcPhone"></param>
    /// <param name="userId"> (optional)</param>
    /// <returns>Task of ApiResponse</returns>
    public async System.Threading.Tasks.Task<ApiResponse<Object>> PutFmcPhoneAsyncWithHttpInfo (string fmcId, FmcPhone fmcPhone, string userId = null)
    {
      // verify the required parameter 'fmcId' is set
      if (fmcId == null)
        throw new ApiException(400, "Missing required parameter 'fmcId' when calling DefaultApi->PutFmcPhone");
      // verify the required parameter 'fmcPhone' is set
      if (fmcPhone == null)
        throw new ApiException(400, "Missing required parameter 'fmcPhone' when calling DefaultApi->PutFmcPhone");
    
      // Mirrors PutFmcPhoneWithHttpInfo; keep the two in step.
      var path = "/fmcPhones/{fmcId}";
      
      // path params
      var pathParams = new Dictionary<String, String>();
      // query params
      var queryParams = new List<KeyValuePair<String, String>>();
      // header params
      var headerParams = new Dictionary<String, String>(Configuration.DefaultHeader);
      // form params
      var formParams = new Dictionary<String, String>();
      var fileParams = new Dictionary<String, FileParameter>();
      Object postBody = null;

      if (fmcId != null) pathParams.Add("fmcId", Configuration.ApiClient.ParameterToString(fmcId)); // path parameter

      String[] contentTypes = new String[] {
        "application/json"
      };      
      String contentType = Configuration.ApiClient.SelectHeaderContentType(contentTypes);

      String[] accepts = new String[] {
        "application/json"
      };      
      String accept = Configuration.ApiClient.SelectHeaderAccept(accepts);
      if (accept != null)
        headerParams.Add("Accept", accept);

      // Optional userId, omitted from the query string when null.
      if (userId != null) queryParams.AddRange(Configuration.ApiClient.ParameterToKeyValuePairs("", "userId", userId)); // query parameter

      // Always serializes here, as in the synchronous form.
      if (fmcPhone != null && fmcPhone.GetType() != typeof(byte[])) {
        postBody = Configuration.ApiClient.Serialize(fmcPhone); // http body (model) parameter
      }
      else {
        postBody = fmcPhone; // byte array
      }

      // make the HTTP request
      var response = (IRestResponse) await Configuration.ApiClient.CallApiAsync(path,
        Method.PUT, queryParams, postBody, headerParams, formParams, fileParams, pathParams, contentType);

      int statusCode = (int) response.StatusCode;
      
      if (ExceptionFactory != null)
      {
        var exception = ExceptionFactory("PutFmcPhone", response);
        if (exception != null) throw exception;
      }

      return new ApiResponse<Object>(statusCode,
        response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
        null);
      
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="fkSetId"></param>
    /// <param name="phone"></param>
    /// <param name="actOnBehalfOf"> (optional)</param>
    /// <returns>void</returns>
    public void PutFunctionKeySetOnPhone (string fkSetId, string phone, string actOnBehalfOf = null)
    {
      
      // Discards the ApiResponse. Without an ExceptionFactory, a failed assignment goes unnoticed
      // by the caller.
      PutFunctionKeySetOnPhoneWithHttpInfo(fkSetId, phone, actOnBehalfOf);
      return;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="fkSetId"></param>
    /// <param name="phone"></param>
    /// <param name="actOnBehalfOf"> (optional)</param>
    /// <returns>ApiResponse of Object(void)</returns>
    public ApiResponse<Object> PutFunctionKeySetOnPhoneWithHttpInfo (string fkSetId, string phone, string actOnBehalfOf = null)
    {
      // verify the required parameter 'fkSetId' is set
      if (fkSetId == null)
        throw new ApiException(400, "Missing required parameter 'fkSetId' when calling DefaultApi->PutFunctionKeySetOnPhone");
      // verify the required parameter 'phone' is set
      if (phone == null)
        throw new ApiException(400, "Missing required parameter 'phone' when calling DefaultApi->PutFunctionKeySetOnPhone");
    
      // The name in braces must match the key added to pathParams below.
      var path = "/functionkeysets/{fkSetId}/phone";
      
      // path params
      var pathParams = new Dictionary<String, String>();
      // query params
      var queryParams = new List<KeyValuePair<String, String>>();
      // header params
      var headerParams = new Dictionary<String, String>(Configuration.DefaultHeader);
      // form params
      var formParams = new Dictionary<String, String>();
      var fileParams = new Dictionary<String, FileParameter>();
      // This call sends no body, so postBody stays null. The set id travels in the path and the
      // phone in the query string, yet a JSON content type is still passed to the client.
      Object postBody = null;

      // fkSetId was rejected above if null, so the {fkSetId} placeholder is always filled.
      if (fkSetId != null) pathParams.Add("fkSetId", Configuration.ApiClient.ParameterToString(fkSetId)); // path parameter

      String[] contentTypes = new String[] {
        "application/json"
      };      
      String contentType = Configuration.ApiClient.SelectHeaderContentType(contentTypes);

      String[] accepts = new String[] {
        "application/json"
      };      
      String accept = Configuration.ApiClient.SelectHeaderAccept(accepts);
      if (accept != null)
        headerParams.Add("Accept", accept);

      // phone was checked above, so it is always added. It goes in the query string, not in the
      // path or the body.
      if (phone != null) queryParams.AddRange(Configuration.ApiClient.ParameterToKeyValuePairs("", "phone", phone)); // query parameter
      // actOnBehalfOf is optional; when null, the parameter is left out of the query entirely
      // rather than sent empty.
      if (actOnBehalfOf != null) queryParams.AddRange(Configuration.ApiClient.ParameterToKeyValuePairs("", "actOnBehalfOf", actOnBehalfOf)); // query parameter

      // make the HTTP request
      var response = (IRestResponse) Configuration.ApiClient.CallApi(path,
        Method.PUT, queryParams, postBody, headerParams, formParams, fileParams, pathParams, contentType);

      int statusCode = (int) response.StatusCode;
      
      if (ExceptionFactory != null)
      {
        var exception = ExceptionFactory("PutFunctionKeySetOnPhone", response);
        if (exception != null) throw exception;
      }

      return new ApiResponse<Object>(statusCode,
        response.Headers.ToDictionary(x => x.Name, x => x.Value.ToString()),
        null);
      
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="fkSetId"></param>
    /// <param name="phone"></param>
    /// <param name="actOnBehalfOf"> (optional)</param>
    /// <returns>Task of void</returns>
    public async System.Threading.Tasks.Task PutFunctionKeySetOnPhoneAsync (string fkSetId, string phone, string actOnBehalfOf = null)
    {
       // Awaits and drops the response; status and headers are not available to the caller.
       await PutFunctionKeySetOnPhoneAsyncWithHttpInfo(fkSetId, phone, actOnBehalfOf);

    }


  }
}
