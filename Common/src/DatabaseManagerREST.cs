/*
 * Wraps a REST API in calls that return a ProcessResult either directly or through a callback.
 * Each public method joins api_url with main_path, sometimes adding "/id" or "?query". It then
 * builds a RestSharp client and request (through getClient, except for the image upload) and
 * executes it. getResult turns the response into a ProcessResult by checking the status code
 * against that method's accepted list and parsing the body. Any exception thrown while building or
 * sending the request becomes a failed ProcessResult, and progress and errors go to the
 * delegateNewLog event.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net;
using System.Threading;

namespace Common
{
   public class DatabaseManagerREST 
   {
      /// <summary>
      /// Base of every URL, joined to main_path by plain string concatenation with no separator
      /// added, so a base of "base" and a main_path of "/items" give "base/items".
      /// </summary>
      private string api_url = "";
      /// <summary>
      /// Tag passed with every log message so handlers can tell which component wrote it.
      /// </summary>
      private string section = "DatabaseManagerREST";
      public delegate void DelegateNewLog(string log_message, LogType log_type, string section);
      /// <summary>
      /// Raised with the message, its LogType and section; every raise uses "?.", so with no
      /// handler attached nothing happens.
      /// </summary>
      public event DelegateNewLog delegateNewLog;
      /// <summary>
      /// Callback shape for async calls: the finished ProcessResult plus the key the caller passed,
      /// so one handler can tell several pending requests apart.
      /// </summary>
      public delegate void DelegateAsyncResult(ProcessResult result, string key);
      public static DelegateAsyncResult delegateAsyncResult;

      /// <summary>
      /// Copied into the Timeout of each RestClient this class creates; the default of 5000 is
      /// passed as is.
      /// </summary>
      private int time_out;
      public DatabaseManagerREST(string api_url, int time_out = 5000)
      {
         this.time_out = time_out;
         this.api_url = api_url;
         this.delegateNewLog?.Invoke("Creating new database manager REST with api_url : " + api_url, LogType.INFO, section);
      }

      /// <summary>
      /// NullValueHandling.Ignore makes deserialization skip JSON nulls, so such members of T keep
      /// their default or initializer values.
      /// </summary>
      JsonSerializerSettings jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

      /// <summary>
      /// Linear scan of the accepted codes; an empty array accepts no status at all.
      /// </summary>
      private bool isStatusCodeValid(HttpStatusCode code, HttpStatusCode[] valid_codes)
      {
         foreach (HttpStatusCode item in valid_codes)
         {
            if(item == code)
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// A call succeeds only if a response arrived, the transport completed and the status code is
      /// listed in valid_codes. Result holds the body deserialized as T, stored as object; callers
      /// cast it using ResultType. A body that DeserializeObject cannot read as T makes the call a
      /// failure with the JSON error in Message, in blocking and async calls alike.
      /// </summary>
      private ProcessResult getResult<T>(IRestResponse response, string success_message, string failed_message, HttpStatusCode[] valid_codes)
      {
         ProcessResult pr = new ProcessResult();
         pr.ResultType = typeof(T);
         // All three checks are needed, because a transport failure leaves ResponseStatus other
         // than Completed even when StatusCode holds some value.
         if (response != null && response.ResponseStatus == ResponseStatus.Completed && (this.isStatusCodeValid(response.StatusCode, valid_codes) == true))
         {
            this.delegateNewLog?.Invoke(success_message, LogType.INFO, section);
            pr.Success = true;
            // "Done" survives only if the body then deserializes; the catch below replaces it.
            pr.Message = "Done";
            try
            {
               pr.Result = JsonConvert.DeserializeObject<T>(response.Content, this.jsonSettings);
            }
            catch (Exception e)
            {
               string error = $"{failed_message}, error message: {e.Message}";
               this.delegateNewLog?.Invoke(error, LogType.ERROR, section);
               pr.Success = false;
               pr.Message = error;
            }
         }
         else
         {
            // Packs the transport error, the exception text, the response status, the HTTP code
            // and the raw body into one message, so the log alone explains the failure. For
            // example, a GET answered with 404 reads "response status: Completed status code:
            // NotFound".
            string error = $"{failed_message}, error message: {response.ErrorMessage} error exception: {(response.ErrorException == null ? "" : response.ErrorException.Message)} response status: {response.ResponseStatus.ToString()} status code: {response.StatusCode.ToString()} content: {response.Content}";
            this.delegateNewLog?.Invoke(error, LogType.ERROR, section);
            pr.Success = false;
            pr.Message = error;
         }
         return pr;
      }

      /// <summary>
      /// Creates a fresh RestClient per call whose base URL is the full path, so the request
      /// carries no resource segment. The body is serialized as JSON only when param is non-null,
      /// so GET and DELETE send none.
      /// </summary>
      private RestClient getClient(string path, out RestRequest request, Method m, object param = null)
      {
         var client = new RestClient(path);
         client.Timeout = this.time_out;
         request = new RestRequest(m);
         request.RequestFormat = DataFormat.Json;
         if (param != null)
         {
            request.AddJsonBody(param);
         }
         return client;
      }

      /// <summary>
      /// Sends a GET to api_url + main_path and accepts only 200 OK, with the body parsed as T. For
      /// example, "base" plus "/items" requests base/items. In blocking mode the ProcessResult is
      /// returned; in async mode null is returned and the result reaches only the callback,
      /// together with key.
      /// </summary>
      public ProcessResult getRESTALL<T>(string main_path, bool is_async = false, DelegateAsyncResult callback = null, string key = "") where T:class
      {
         // Failure defaults are set before the try so the catch block can hand back this same
         // object with the exception message filled in.
         ProcessResult pr = new ProcessResult();
         pr.ResultType = typeof(T);
         pr.Success = false;
         string path = this.api_url + main_path;
         this.delegateNewLog?.Invoke("Getting all items from main path: " + path, LogType.INFO, this.section);
         try
         {
            RestRequest request = null;
            var client = this.getClient(path, out request, Method.GET);
            HttpStatusCode[] valid_codes = new HttpStatusCode[] { HttpStatusCode.OK };
            string success_message = "Got all items from main path: " + path;
            string failed_message = "Can not Get all items from main path: " + path;
            if (is_async == true)
            {
               // ExecuteAsync returns at once, and this lambda runs when the response arrives,
               // reassigning pr and passing it to callback. If callback is null, the result is
               // dropped.
               client.ExecuteAsync(request, (response) => {
                  pr = this.getResult<T>(response, success_message, failed_message, valid_codes);
                  callback?.Invoke(pr, key);
               });
               // Null signals async mode; callers must wait for the callback rather than read this
               // return value.
               return null;
            }
            IRestResponse response = client.Execute(request);
            pr = this.getResult<T>(response, success_message, failed_message, valid_codes);
            return pr;
         }
         catch (Exception e)
         {
            this.delegateNewLog?.Invoke("Can not Get all items from main path: " + this.api_url + ", error message: " + e.Message, LogType.ERROR, this.section);
            pr.Success = false;
            pr.Message = e.Message;
            // An exception raised before ExecuteAsync still reaches the async caller, through the
            // callback on the calling thread, before null is returned.
            if (is_async == true)
            {
               callback?.Invoke(pr, key);
               return null;
            }
            return pr;
         }
      }

      /// <summary>
      /// Sends a GET to main_path + "/" + id and accepts only 200 OK. For example, an id of "42"
      /// requests base/items/42.
      /// </summary>
      public ProcessResult getRESTItem<T>(string main_path, string id, bool is_async = false, DelegateAsyncResult callback = null, string key = "") where T:class
      {
         ProcessResult pr = new ProcessResult();
         pr.ResultType = typeof(T);
         pr.Success = false;
         string path = this.api_url + main_path;
         this.delegateNewLog?.Invoke("Getting item with id: " + id + " from main path: " + path, LogType.INFO, section);
         try
         {
            // A null or empty id would turn the URL into the collection path followed by "/". It
            // is rejected before any request is sent.
            if(string.IsNullOrEmpty(id))
            {
               pr.Message = "Invalid argument, id is null";
               // A rejected argument is also reported through the callback in async mode, so a
               // caller waiting on the callback still gets an answer.
               if(is_async == true)
               {
                  callback?.Invoke(pr, key);
                  return null;
               }
               return pr;
            }
            RestRequest request = null;
            var client = this.getClient(path + "/" + id, out request, Method.GET);
            HttpStatusCode[] valid_codes = new HttpStatusCode[] { HttpStatusCode.OK };
            string success_message = "Got item with id: " + id + " from main path: " + path;
            string failed_message = "Can not Get all items from main path: " + path;
            if (is_async == true)
            {
               client.ExecuteAsync(request, (response) =>
               {
                  pr = this.getResult<T>(response, success_message, failed_message, valid_codes);
                  callback?.Invoke(pr, key);
               });
               return null;
            }
            IRestResponse response = client.Execute(request);
            pr = this.getResult<T>(response, success_message, failed_message, valid_codes);
            return pr;
         }
         catch (Exception e)
         {
            this.delegateNewLog?.Invoke("Can not Get item with id: " + id + " from main path: " + path + ", error message: " + e.Message, LogType.ERROR, this.section);
            pr.Message = e.Message;
            if (is_async == true)
            {
               callback?.Invoke(pr, key);
               return null;
            }
            return pr;
         }
      }

      /// <summary>
      /// Appends arg after "?" exactly as given, with no encoding, and accepts 200 OK. For example,
      /// "name=x" requests base/items?name=x. Only null is rejected, so an empty arg sends the path
      /// followed by a bare "?".
      /// </summary>
      public ProcessResult getRESTItemRPC<T>(string main_path, string arg, bool is_async = false, DelegateAsyncResult callback = null, string key = "") where T : class
      {
         ProcessResult pr = new ProcessResult();
         pr.ResultType = typeof(T);
         pr.Success = false;
         string path = this.api_url + main_path;
         this.delegateNewLog?.Invoke("Getting item with RPC arg: " + arg + " from main path: " + path, LogType.INFO, section);
         try
         {
            if (arg == null)
            {
               pr.Message = "Invalid argument, id is null";
               if (is_async == true)
               {
                  callback?.Invoke(pr, key);
                  return null;
               }
               return pr;
            }
            RestRequest request = null;
            var client = this.getClient(path + "?" + arg, out request, Method.GET);
            HttpStatusCode[] valid_codes = new HttpStatusCode[] { HttpStatusCode.OK };
            string success_message = "Got item with RPC arg: " + arg + " from main path: " + path;
            string failed_message = "Can not Get item with RPC arg: " + arg + " from main path: " + path;
            if (is_async == true)
            {
               client.ExecuteAsync(request, (response) =>
               {
                  pr = this.getResult<T>(response, success_message, failed_message, valid_codes);
                  callback?.Invoke(pr, key);
               });
               return null;
            }
            IRestResponse response = client.Execute(request);
            pr = this.getResult<T>(response, success_message, failed_message, valid_codes);
            return pr;
         }
         catch (Exception e)
         {
            this.delegateNewLog?.Invoke("Can not Get item with RPC arg: " + arg + " from main path: " + path + ", error message: " + e.Message, LogType.ERROR, this.section);
            pr.Message = e.Message;
            if (is_async == true)
            {
               callback?.Invoke(pr, key);
               return null;
            }
            return pr;
         }
      }

      /// <summary>
      /// Same flow as the RPC call, but rejects both null and empty query. The query text goes
      /// after "?" unencoded, so the caller must supply already escaped key=value pairs.
      /// </summary>
      public ProcessResult getRESTItemsQuery<T>(string main_path, string query, bool is_async = false, DelegateAsyncResult callback = null, string key = "") where T : class
      {
         ProcessResult pr = new ProcessResult();
         pr.ResultType = typeof(T);
         pr.Success = false;
         string path = this.api_url + main_path;
         this.delegateNewLog?.Invoke("Getting items with query: " + query + " from main path: " + path, LogType.INFO, section);
         try
         {
            // A null or empty query is rejected before any request is sent.
            if (string.IsNullOrEmpty(query))
            {
               pr.Message = "Invalid argument, query is empty";
               if (is_async == true)
               {
                  callback?.Invoke(pr, key);
                  return null;
               }
               return pr;
            }
            RestRequest request = null;
            var client = this.getClient(path + "?" + query, out request, Method.GET);
            HttpStatusCode[] valid_codes = new HttpStatusCode[] { HttpStatusCode.OK };
            string success_message = "Got items with query: " + query + " from main path: " + path;
            string failed_message = "Can not Get items with with query: " + query + " from main path: " + path;
            if (is_async == true)
            {
               client.ExecuteAsync(request, (response) =>
               {
                  pr = this.getResult<T>(response, success_message, failed_message, valid_codes);
                  callback?.Invoke(pr, key);
               });
               return null;
            }
            IRestResponse response = client.Execute(request);
            pr = this.getResult<T>(response, success_message, failed_message, valid_codes);
            return pr;
         }
         catch (Exception e)
         {
            this.delegateNewLog?.Invoke("Can not Get items with with query: " + query + " from main path: " + path + ", error message: " + e.Message, LogType.ERROR, this.section);
            pr.Message = e.Message;
            if (is_async == true)
            {
               callback?.Invoke(pr, key);
               return null;
            }
            return pr;
         }
      }

      /// <summary>
      /// POSTs param, of type T1, as a JSON body and parses the reply as T2. Only 201 Created
      /// counts as success, so a server answering 200 yields a failed result even though the item
      /// may have been stored.
      /// </summary>
      public ProcessResult postRESTItem<T1, T2>(
         string main_path,
         T1 param,
         bool is_async = false,
         DelegateAsyncResult callback = null,
         string key = ""
      )
         where T1 : class
         where T2 : class
      {
         ProcessResult pr = new ProcessResult();
         pr.ResultType = typeof(T2);
         pr.Success = false;
         string path = this.api_url + main_path;
         this.delegateNewLog?.Invoke("Posting item to main path: " + path, LogType.INFO, this.section);
         try
         {
            RestRequest request = null;
            var client = this.getClient(path, out request, Method.POST, param);
            HttpStatusCode[] valid_codes = new HttpStatusCode[] { HttpStatusCode.Created };
            string success_message = "Item posted to main path: " + path;
            string failed_message = "Can not post item to main path: " + path;
            if (is_async == true)
            {
               client.ExecuteAsync(request, (response) => {
                  pr = this.getResult<T2>(response, success_message, failed_message, valid_codes);
                  callback?.Invoke(pr, key);
               });
               return null;
            }
            IRestResponse response = client.Execute(request);
            pr = this.getResult<T2>(response, success_message, failed_message, valid_codes);
            return pr;
         }
         catch (Exception e)
         {
            this.delegateNewLog?.Invoke("Can not post item to main path: " + path + ", error message: " + e.Message, LogType.ERROR, this.section);
            pr.Message = e.Message;
            if (is_async == true)
            {
               callback?.Invoke(pr, key);
               return null;
            }
            return pr;
         }
      }

    /// <summary>
    /// One multipart file part: name is the form field name, file the raw bytes, and file_name the
    /// file name sent with that part.
    /// </summary>
    public class RestFile
    {
        public string name{get; set;}
        public byte[] file{get; set;}
        public string file_name{get; set;}
    }
      /// <summary>
      /// Builds its own request instead of calling getClient because the body is multipart form
      /// data, not JSON. The reply is parsed as T2, and only 201 Created is accepted.
      /// </summary>
      public ProcessResult postRESTIImage<T1, T2>(
         string main_path,
         List<RestFile> files,
         string image_format,
         bool is_async = false,
         DelegateAsyncResult callback = null,
         string key = ""
      )
      {
         ProcessResult pr = new ProcessResult();
         pr.ResultType = typeof(T2);
         pr.Success = false;
         string path = this.api_url + main_path;
         this.delegateNewLog?.Invoke("Posting image to main path: " + path, LogType.INFO, this.section);
         try
         {
            RestRequest request = null;
            var client = new RestClient(path);
            client.Timeout = this.time_out;

            request = new RestRequest(Method.POST);
            request.RequestFormat = DataFormat.Json;
            // Forces multipart encoding even when files is empty, so the two form fields below are
            // still sent as parts.
            request.AlwaysMultipartFormData = true;
            request.AddHeader("Content-Type", "multipart/form-data");
            // Sends a form field "name" whose value is the literal text "name", alongside
            // image_format.
            request.AddParameter("name", "name");
            request.AddParameter("image_format", image_format);
            // files must not be null; a null list throws here, and the catch below turns that into
            // a failed result.
            foreach (RestFile item in files)
            {
               request.AddFile(item.name, item.file, item.file_name);
            }

            HttpStatusCode[] valid_codes = new HttpStatusCode[] { HttpStatusCode.Created };
            string success_message = "Image posted to main path: " + path;
            string failed_message = "Can not post image to main path: " + path;
            if (is_async == true)
            {
               client.ExecuteAsync(request, (response) => {
                  pr = this.getResult<T2>(response, success_message, failed_message, valid_codes);
                  callback?.Invoke(pr, key);
               });
               return null;
            }
            IRestResponse response = client.Execute(request);
            pr = this.getResult<T2>(response, success_message, failed_message, valid_codes);
            return pr;
         }
         catch (Exception e)
         {
            this.delegateNewLog?.Invoke("Can not post imnage to main path: " + path + ", error message: " + e.Message, LogType.ERROR, this.section);
            pr.Message = e.Message;
            if (is_async == true)
            {
               callback?.Invoke(pr, key);
               return null;
            }
            return pr;
         }
      }

      /// <summary>
      /// PATCHes param, as JSON, to main_path + "/" + id and parses the reply as T2, accepting only
      /// 200 OK. id is not checked here, so a null or empty id produces a URL ending in "/".
      /// </summary>
      public ProcessResult patchRESTItem<T1, T2>(
         string main_path,
         string id,
         T1 param,
         bool is_async = false,
         DelegateAsyncResult callback = null,
         string key = ""
      )
         where T1 : class
         where T2 : class
      {
         ProcessResult pr = new ProcessResult();
         pr.ResultType = typeof(T2);
         pr.Success = false;
         string path = this.api_url + main_path;
         this.delegateNewLog?.Invoke("Patching item with id: " + id + " to main path: " + path, LogType.INFO, this.section);
         try
         {
            RestRequest request = null;
            var client = this.getClient(path + "/" + id, out request, Method.PATCH, param);
            HttpStatusCode[] valid_codes = new HttpStatusCode[] { HttpStatusCode.OK };
            string success_message = "Item with id: " + id + " patched to main path: " + path;
            string failed_message = "Can not patch item with id: " + id + " to main path: " + path;
            if (is_async == true)
            {
               client.ExecuteAsync(request, (response) => {
                  pr = this.getResult<T2>(response, success_message, failed_message, valid_codes);
                  callback?.Invoke(pr, key);
               });
               return null;
            }
            IRestResponse response = client.Execute(request);
            pr = this.getResult<T2>(response, success_message, failed_message, valid_codes);
            return pr;
         }
         catch (Exception e)
         {
            this.delegateNewLog?.Invoke("Can not patch item with id: " + id + " to main path: " + path + ", error message: " + e.Message, LogType.ERROR, this.section);
            pr.Message = e.Message;
            if (is_async == true)
            {
               callback?.Invoke(pr, key);
               return null;
            }
            return pr;
         }
      }

      /// <summary>
      /// DELETEs main_path + "/" + id after rejecting a null or empty id, with any reply body
      /// parsed as T.
      /// </summary>
      public ProcessResult deleteRESTItem<T>(string main_path, string id, bool is_async = false, DelegateAsyncResult callback = null, string key = "") where T : class
      {
         ProcessResult pr = new ProcessResult();
         pr.ResultType = typeof(T);
         pr.Success = false;
         string path = this.api_url + main_path;
         this.delegateNewLog?.Invoke("Deleting item with id: " + id + " from main path: " + path, LogType.INFO, this.section);
         try
         {
            if (string.IsNullOrEmpty(id))
            {
               pr.Message = "Invalid argument, id is null";
               if (is_async == true)
               {
                  callback?.Invoke(pr, key);
                  return null;
               }
               return pr;
            }
            RestRequest request = null;
            var client = this.getClient(path + "/" + id, out request, Method.DELETE);
            // Both codes count as success, since a delete may be answered with a body (200) or
            // without one (204).
            HttpStatusCode[] valid_codes = new HttpStatusCode[] { HttpStatusCode.OK, HttpStatusCode.NoContent };
            string success_message = "Item with id: " + id + " deleted from main path: " + path;
            string failed_message = "Can not delete item with id: " + id + " from main path: " + path;
            if (is_async == true)
            {
               client.ExecuteAsync(request, (response) => {
                  pr = this.getResult<T>(response, success_message, failed_message, valid_codes);
                  callback?.Invoke(pr, key);
               });
               return null;
            }
            IRestResponse response = client.Execute(request);
            pr = this.getResult<T>(response, success_message, failed_message, valid_codes);
            return pr;
         }
         catch (Exception e)
         {
            this.delegateNewLog?.Invoke("Can not delete item with id: " + id + " from main path: " + path + ", error message: " + e.Message, LogType.ERROR, this.section);
            pr.Message = e.Message;
            if (is_async == true)
            {
               callback?.Invoke(pr, key);
               return null;
            }
            return pr;
         }
      }
   }
}
