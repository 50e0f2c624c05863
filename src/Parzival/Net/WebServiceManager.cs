/*
 * Sends HTTP requests through BestHTTP to endpoints built from a base address plus a route, and
 * reports every outcome the same way. CreateRequest builds each request with the shared headers,
 * priority and a RequestUserData tag that holds the route, callbacks and extra data.
 * RequestOnFinished reads that tag back when the request ends. On success it may parse the body
 * into the type registered for the route. Each result or failure goes out in this order: the
 * global EventManager event, this instance's RequestComplete or RequestError event, then the
 * per-request callback. Shared holds one instance set through InitSharedWebServiceManager for code
 * that has no reference of its own.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Reflection;
using Pellabex.Senso.Model.Net;
using UnityEngine;

namespace Pellabex.Parzival.Net
{
  public class WebServiceManager
  {
    public delegate void RequestCompleteEventHandler(object data, string stringData, object extraData);

    public delegate void RequestErrorEventHandler(RequestError error, int statusCode, string message, object extraData);

    /// <summary>
    /// Static, so one cache of built Uri objects serves every instance, keyed by the full address
    /// string.
    /// </summary>
    private static readonly Dictionary<string, Uri> endpointUriMap = new Dictionary<string, Uri>();

    public const string EventRequestComplete = "WebServiceManager.RequestComplete";
    public const string EventRequestError = "WebServiceManager.RequestError";

    private readonly Dictionary<string, Type> routeTypeMap = new Dictionary<string, Type>();
    private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
    /// <summary>
    /// Status codes that count as command errors even when the request finished normally. When a
    /// set is passed to the constructor, that same set object replaces this one, so later changes
    /// the caller makes to it affect matching.
    /// </summary>
    private readonly HashSet<int> CustomErrorStatusCodes = new HashSet<int>();

    public static WebServiceManager Shared { get; private set; }

    public string BaseUri;
    public bool DisableCache;
    public bool IsKeepAlive = true;

    public TimeSpan ConnectTimeout
    {
      get { return HTTPManager.ConnectTimeout; }
      set { HTTPManager.ConnectTimeout = value; }
    }

    public TimeSpan RequestTimeout
    {
      get { return HTTPManager.RequestTimeout; }
      set { HTTPManager.RequestTimeout = value; }
    }

    public event RequestCompleteEventHandler RequestComplete;
    public event RequestErrorEventHandler RequestError;

    public WebServiceManager(string baseUri, HashSet<int> customErrorStatusCodes = null)
    {
      BaseUri = baseUri;
      if (customErrorStatusCodes != null) CustomErrorStatusCodes = customErrorStatusCodes;
    }

    /// <summary>
    /// Returns how many routes are mapped after the call. Remapping an existing route only logs a
    /// warning and replaces the type, so the count does not grow.
    /// </summary>
    public int AddRouteTypeMap(string route, Type type)
    {
      if (routeTypeMap.ContainsKey(route))
        Debug.LogWarning(string.Format("[WebServiceManager.AddRouteTypeMap] overriding route {0} type map with type {1}", route, type.FullName));

      routeTypeMap[route] = type;

      return routeTypeMap.Count;
    }

    public int AddHeader(string headerKey, string headerValue)
    {
      if (headers.ContainsKey(headerKey))
        Debug.LogWarning(string.Format("[WebServiceManager.AddHeader] overriding header {0}", headerKey));

      headers[headerKey] = headerValue;

      return headers.Count;
    }

    /// <summary>
    /// A missing key only logs a warning. The returned count is the number of headers left.
    /// </summary>
    public int RemoveHeader(string headerKey)
    {
      if (!headers.ContainsKey(headerKey))
        Debug.LogWarning(string.Format("[WebServiceManager.RemoveHeader] missing header {0}", headerKey));
      else
        headers.Remove(headerKey);

      return headers.Count;
    }

    public void RemoveHeaders()
    {
      headers.Clear();
    }

    /// <summary>
    /// With no payload the request is a GET and is sent at once. The returned request lets the
    /// caller abort or inspect it.
    /// </summary>
    public HTTPRequest Request(string route, RequestCompleteCallback completeCallback = null,
      RequestErrorCallback errorCallback = null, int priority = -1, object extraData = null)
    {
      HTTPRequest request = CreateRequest(HTTPMethods.Get, route, completeCallback, errorCallback,
        priority, extraData);
      request.Send();

      return request;
    }

    public HTTPRequest Request(string route, Dictionary<string, object> data,
      RequestCompleteCallback completeCallback = null, RequestErrorCallback errorCallback = null,
      int priority = -1, object extraData = null)
    {
      // A null or empty dictionary falls back to a GET, so a POST always carries at least one
      // field.
      if (data == null || data.Count == 0)
        return Request(route, completeCallback, errorCallback, priority, extraData);

      HTTPRequest request = CreateRequest(HTTPMethods.Post, route, completeCallback, 
        errorCallback, priority, extraData);

      // Each value is serialized with JsonUtility and sent as a separate form field named by its
      // key.
      foreach (KeyValuePair<string, object> keyValuePair in data)
        request.AddField(keyValuePair.Key, JsonUtility.ToJson(keyValuePair.Value));

      request.Send();

      return request;
    }

    public HTTPRequest Request(string route, string dataKey, object data,
      RequestCompleteCallback completeCallback = null, RequestErrorCallback errorCallback = null,
      int priority = -1, object extraData = null)
    {
      // An empty key or a null value is treated as no payload and becomes a GET. Otherwise the
      // pair is wrapped in a one-entry dictionary and sent as a form POST.
      if (string.IsNullOrEmpty(dataKey) || data == null)
        return Request(route, completeCallback, errorCallback, priority, extraData);

      return Request(route, new Dictionary<string, object> { { dataKey, data } }, completeCallback,
        errorCallback, priority, extraData);
    }

    public HTTPRequest Request(string route, WebServiceRequestData data,
      RequestCompleteCallback completeCallback = null, RequestErrorCallback errorCallback = null,
      int priority = -1, object extraData = null)
    {
      if (data == null)
        return Request(route, completeCallback, errorCallback, priority, extraData);

      HTTPRequest request = CreateRequest(HTTPMethods.Post, route, completeCallback,
        errorCallback, priority, extraData);
      // Unlike the dictionary overload, the whole object is sent as one UTF-8 JSON body instead of
      // form fields.
      request.RawData = Encoding.UTF8.GetBytes(JsonUtility.ToJson(data));
      request.Send();

      return request;
    }

    private HTTPRequest CreateRequest(HTTPMethods method, string route,
      RequestCompleteCallback completeCallback = null, RequestErrorCallback errorCallback = null,
      int priority = -1, object extraData = null)
    {
      Uri uri = GetEndpointUri(route);

      HTTPRequest request = new HTTPRequest(uri, method, IsKeepAlive, DisableCache,
        RequestOnFinished);

      ApplyHeaders(request);

      // -1 means "not given", so the library's default priority is kept.
      if (priority != -1) request.Priority = priority;

      // RequestOnFinished relies on this tag and casts it back. It is the only path from the
      // request to its route and callbacks.
      request.Tag = new RequestUserData(route, completeCallback, errorCallback, extraData);

      return request;
    }

    private void RequestOnFinished(HTTPRequest request, HTTPResponse response)
    {
      RequestUserData requestUserData = (RequestUserData)request.Tag;

      // Only the five states below notify anyone; any other state leaves the switch without
      // calling a handler.
      switch (request.State)
      {
        // The request finished without any problem.
        case HTTPRequestStates.Finished:
        {
          // CUSTOM ERROR --------------------------------------------------------------------------
          if (CustomErrorStatusCodes.Contains(response.StatusCode))
          {
            ProcessError(request, response, Net.RequestError.Command, response.DataAsText,
              requestUserData);
            return;
          }

          // SUCCESS -------------------------------------------------------------------------------

          if (response.IsSuccess)
          {
            object data = null;

            // The lookup uses the route exactly as the caller passed it, not the full address. A
            // mapped route with an empty or whitespace body gives null data; an unmapped route
            // gives the raw response bytes.
            if (routeTypeMap.ContainsKey(requestUserData.Route))
            {
              Type type = routeTypeMap[requestUserData.Route];

              if (!string.IsNullOrWhiteSpace(response.DataAsText))
                data = ReflectionUtils.JsonUtilityFromJsonByType(type, response.DataAsText);
            }
            else
              data = response.Data;

            // Listeners receive the body text, the parsed data and the caller's extra data. The
            // global event comes first and the per-request callback last.
            EventManager.Dispatch(response, EventRequestComplete, requestUserData.Route,
              response.DataAsText);
            RequestComplete?.Invoke(data, response.DataAsText, requestUserData.ExtraData);
            requestUserData.CompleteCallback?.Invoke(request, data, response.DataAsText,
              requestUserData.ExtraData);
          }

          // ERROR ---------------------------------------------------------------------------------

          else
            ProcessError(request, response, Net.RequestError.Response, request.Exception?.Message ?? string.Empty,
              requestUserData);

          break;
        }
        // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
        case HTTPRequestStates.Error:
        {
          ProcessError(request, response, Net.RequestError.Request, request.Exception?.Message ?? string.Empty,
            requestUserData);
          break;
        }
        // The request aborted, initiated by the user.
        case HTTPRequestStates.Aborted:
        {
          ProcessError(request, response, Net.RequestError.Aborted, request.Exception?.Message ?? string.Empty,
            requestUserData);
          break;
        }
        // Connecting to the server is timed out.
        case HTTPRequestStates.ConnectionTimedOut:
        {
          ProcessError(request, response, Net.RequestError.ConnectionTimedOut, request.Exception?.Message ?? string.Empty,
            requestUserData);
          break;
        }
        // The request didn't finished in the given time.
        case HTTPRequestStates.TimedOut:
        {
          ProcessError(request, response, Net.RequestError.TimedOut, request.Exception?.Message ?? string.Empty,
            requestUserData);
          break;
        }
      }
    }

    private void ProcessError(HTTPRequest request, HTTPResponse response, RequestError error,
      string message, RequestUserData requestUserData)
    {
      // Timeouts, aborts and connection errors can end with no response, so the status code is -1
      // then.
      int statusCode = response?.StatusCode ?? -1;

      EventManager.Dispatch(response, EventRequestError, error, statusCode);
      RequestError?.Invoke(error, statusCode, message, requestUserData.ExtraData);

      requestUserData.ErrorCallback?.Invoke(request, error, statusCode, message, requestUserData.ExtraData);
    }

    private void ApplyHeaders(HTTPRequest request)
    {
      // Headers are copied into each request as it is created. Changing them later does not affect
      // requests already built.
      if (headers.Count <= 0) return;

      foreach (KeyValuePair<string, string> kvp in headers)
        request.AddHeader(kvp.Key, kvp.Value);
    }

    private Uri GetEndpointUri(string route)
    {
      // The route is joined to BaseUri with one slash. For example, a BaseUri ending in "/v1" with
      // route "user/update" gives ".../v1/user/update", so neither part should add its own
      // separating slash.
      string uriString = string.Format("{0}/{1}", BaseUri, route);

      if (endpointUriMap.ContainsKey(uriString))
        return endpointUriMap[uriString];

      // The Uri constructor throws if the joined string is not an absolute address, and nothing is
      // cached in that case.
      Uri uri = new Uri(uriString);

      endpointUriMap.Add(uriString, uri);

      return uri;
    }

    /// <summary>
    /// NotificationManager sends token updates through Shared, so this must run before a push token
    /// can arrive.
    /// </summary>
    public static void InitSharedWebServiceManager(WebServiceManager sharedWebServiceManager)
    {
      Shared = sharedWebServiceManager;
    }
  }
}
