/*
 * Drives DatabaseManagerREST against a local HttpListener that answers every request with one
 * fixed JSON object and a status code the test can change between calls. The tests check several
 * things: which method and path each helper sends, which status codes each verb counts as success,
 * argument checks that stop a call before sending, the async callback path, multipart image
 * upload, and the result when nothing listens. The server records each request's method and raw
 * URL in order and keeps the latest body for the asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Common;
using Xunit;

namespace Common.Tests
{
    /// <summary>
    /// Minimal payload whose single name property matches the JSON object the server replies with.
    /// </summary>
    public class Item
    {
        public string name { get; set; }
    }

    /// <summary>
    /// Answers every request with the next status code and a JSON item, and keeps what it was sent.
    /// </summary>
    public class RestServer : IDisposable
    {
        HttpListener listener = new HttpListener();
        public string url;
        /// <summary>
        /// Status code for every following reply; tests change it between calls to see which codes
        /// each verb accepts.
        /// </summary>
        public HttpStatusCode code = HttpStatusCode.OK;
        /// <summary>
        /// Method and raw URL of each request in arrival order, for example "GET /cars/42"; only
        /// the Serve loop appends to it.
        /// </summary>
        public List<string> requests = new List<string>();
        /// <summary>
        /// Holds only the latest request's body; each request overwrites it, a GET with an empty
        /// body as well.
        /// </summary>
        public string body;

        public RestServer()
        {
            url = "http://127.0.0.1:" + WebSocketTests.FreePort();
            // HttpListener prefixes must end with a slash, so one is appended to the stored url.
            listener.Prefixes.Add(url + "/");
            listener.Start();
            // Serve is started without being awaited; the discard lets the loop keep running in
            // the background while the test calls the server.
            _ = Serve();
        }

        /// <summary>
        /// Handles one request at a time: it reads the whole body, records the request, then writes
        /// the same reply whatever was asked.
        /// </summary>
        async Task Serve()
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                // Read before replying, so a POST or PATCH body is already stored when the
                // client's call returns.
                body = new StreamReader(context.Request.InputStream).ReadToEnd();
                requests.Add(context.Request.HttpMethod + " " + context.Request.RawUrl);
                context.Response.StatusCode = (int)code;
                var reply = Encoding.UTF8.GetBytes("{\"name\":\"olive\"}");
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                // Closing the response finishes it, which lets the waiting client call return.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    public class RestTests
    {
        [Fact]
        public void EachVerbReachesItsPathAndCountsOnlyItsCodesAsSuccess()
        {
            // The using declaration stops the listener when the test method ends.
            using var server = new RestServer();
            var rest = new DatabaseManagerREST(server.url);

            var all = rest.getRESTALL<List<Item>>("/cars");
            Assert.False(all.Success);  // the body is an object, not a list: the JSON error is reported
            // A GET with an id appends /42 to the path; the object fits Item, so Success is true,
            // and Result needs a cast to reach the name.
            var item = rest.getRESTItem<Item>("/cars", "42");
            Assert.True(item.Success);
            Assert.Equal("olive", ((Item)item.Result).name);
            // The RPC and query helpers both put their text after a question mark, as the recorded
            // GET /cars?brand=x and GET /cars?q=1 show.
            Assert.True(rest.getRESTItemRPC<Item>("/cars", "brand=x").Success);
            Assert.True(rest.getRESTItemsQuery<Item>("/cars", "q=1").Success);
            Assert.True(rest.deleteRESTItem<Item>("/cars", "42").Success);
            // With the code still 200 OK, a POST is not a success; the same call passes further
            // down once the code is 201 Created.
            Assert.False(rest.postRESTItem<Item, Item>("/cars", new Item { name = "new" }).Success);
            // The posted item arrives serialized as JSON, checked while it is still the latest
            // request body.
            Assert.Equal("{\"name\":\"new\"}", server.body);
            Assert.True(rest.patchRESTItem<Item, Item>("/cars", "42", new Item()).Success);

            // From here on every reply is 201: POST now succeeds while GET fails, so GET accepts
            // 200 but not 201.
            server.code = HttpStatusCode.Created;
            Assert.True(rest.postRESTItem<Item, Item>("/cars", new Item()).Success);
            Assert.False(rest.getRESTItem<Item>("/cars", "42").Success);
            // Under 204 No Content, DELETE succeeds and PATCH fails, although PATCH passed earlier
            // under 200.
            server.code = HttpStatusCode.NoContent;
            Assert.True(rest.deleteRESTItem<Item>("/cars", "42").Success);
            Assert.False(rest.patchRESTItem<Item, Item>("/cars", "42", new Item()).Success);

            // Eleven entries for eleven calls, in call order, so every helper sent exactly one
            // request.
            Assert.Equal(new[] { "GET /cars", "GET /cars/42", "GET /cars?brand=x", "GET /cars?q=1", "DELETE /cars/42", "POST /cars",
                "PATCH /cars/42", "POST /cars", "GET /cars/42", "DELETE /cars/42", "PATCH /cars/42" }, server.requests);
        }

        [Fact]
        public async Task AsyncCallReturnsNullAndDeliversTheResultToTheCallback()
        {
            using var server = new RestServer();
            var done = new TaskCompletionSource<(ProcessResult, string)>();
            // Passing true with a callback makes the call return null and report later, handing
            // back "k1" as the key.
            var pr = new DatabaseManagerREST(server.url).getRESTItem<Item>("/cars", "7", true, (r, key) => done.TrySetResult((r, key)), "k1");
            Assert.Null(pr);
            // The five-second WaitAsync limit makes a callback that never runs fail the test
            // instead of hanging it.
            var (result, key) = await done.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.True(result.Success);
            Assert.Equal("k1", key);

            // The body is an object, not a list: the async caller gets the same failure as a blocking one.
            var rest = new DatabaseManagerREST(server.url);
            var failed = new TaskCompletionSource<ProcessResult>();
            Assert.Null(rest.getRESTALL<List<Item>>("/cars", true, (r, k) => failed.TrySetResult(r)));
            var async_result = await failed.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.False(async_result.Success);
            // A blocking call on the same path must give the same Message text that the callback
            // received.
            Assert.Equal(rest.getRESTALL<List<Item>>("/cars").Message, async_result.Message);
        }

        [Fact]
        public void InvalidArgumentsAreRejectedBeforeSending()
        {
            using var server = new RestServer();
            var rest = new DatabaseManagerREST(server.url);
            // Filled by the async callbacks below; the asserts right after each call read it, so
            // those callbacks have already run when the call returns.
            ProcessResult callback = null;
            Assert.False(rest.getRESTItem<Item>("/cars", "").Success);
            Assert.False(rest.getRESTItem<Item>("/cars", null).Success);
            Assert.False(rest.deleteRESTItem<Item>("/cars", null).Success);
            Assert.Null(rest.deleteRESTItem<Item>("/cars", "", true, (r, k) => callback = r));
            // An empty id gets the same message as a null id.
            Assert.Equal("Invalid argument, id is null", callback.Message);
            Assert.False(rest.getRESTItemRPC<Item>("/cars", null).Success);
            Assert.Equal("Invalid argument, query is empty", rest.getRESTItemsQuery<Item>("/cars", "").Message);
            Assert.Null(rest.getRESTItemsQuery<Item>("/cars", "", true, (r, k) => callback = r));
            Assert.Equal("Invalid argument, query is empty", callback.Message);
            // Nothing was recorded, so every rejected call, blocking or async, stopped before
            // sending.
            Assert.Empty(server.requests);
        }

        [Fact]
        public void ImageUploadSendsItsFieldsAndFilesAsMultipart()
        {
            using var server = new RestServer();
            server.code = HttpStatusCode.Created;
            // One file part named image with file name a.png; the format string "png" travels as a
            // separate image_format field.
            var files = new List<DatabaseManagerREST.RestFile> { new DatabaseManagerREST.RestFile { name = "image", file = Encoding.UTF8.GetBytes("PIXELS"), file_name = "a.png" } };
            Assert.True(new DatabaseManagerREST(server.url).postRESTIImage<Item, Item>("/images", files, "png").Success);
            // These asserts only look for fragments in the raw multipart body, not at boundaries
            // or part order.
            Assert.Contains("name=\"image_format\"", server.body);
            Assert.Contains("png", server.body);
            Assert.Contains("name=\"image\"; filename=\"a.png\"", server.body);
            Assert.Contains("PIXELS", server.body);
        }

        [Fact]
        public void UnreachableServerIsAFailureWithTheTransportError()
        {
            // The port was just freed and nothing listens on it, so the GET fails at the transport
            // and the message carries the "Can not Get" text.
            var pr = new DatabaseManagerREST("http://127.0.0.1:" + WebSocketTests.FreePort(), 1000).getRESTItem<Item>("/cars", "1");
            Assert.False(pr.Success);
            Assert.Contains("Can not Get", pr.Message);
        }
    }
}
