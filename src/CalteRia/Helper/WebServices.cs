/*
 * Sends HTTP requests and waits for the answers, giving back the body as a string or as bytes.
 * Each public call builds a message with Request, hands it to Send over one shared HttpClient, and
 * reads the body only when Send returned content, so any failure reaches the caller as null. The
 * POST overloads differ only in how they fill the request's content: a UTF-8 JSON string, a
 * URL-encoded form, or multipart parts for fields and files.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace CalteRia.Helper
{
    /// <summary>Blocking HTTP calls of the web services: GET and POST of forms, JSON bodies and files.</summary>
    public static class WebServices
    {
        /// <summary>A file sent in a multipart POST.</summary>
        public class FileParameter
        {
            public FileParameter(byte[] file, string fileName, string contentType)
            {
                File = file;
                FileName = fileName;
                ContentType = contentType;
            }

            public byte[] File { get; }
            public string FileName { get; }
            public string ContentType { get; }
        }

        /// <summary>
        /// One client serves every call, so all requests share its settings and connections.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient();

        private static HttpRequestMessage Request(HttpMethod method, string url, string path, string authorization)
        {
            var request = new HttpRequestMessage(method, url + path);
            // A null or empty authorization, the default of the GET calls, sends no Authorization
            // header; any other value goes out as a Bearer token.
            if (!string.IsNullOrEmpty(authorization))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authorization);
            return request;
        }

        /// <summary>The answer's content, or null when the server cannot be reached or answers an error
        /// (the callers read a null answer as a failed request).</summary>
        private static HttpContent Send(HttpRequestMessage request)
        {
            try
            {
                HttpResponseMessage response = _client.Send(request);
                return response.IsSuccessStatusCode ? response.Content : null;
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }

        public static string GetRequest(string url, string path, string authorization = "")
        {
            // The ?. skips reading when Send gave null, so a failed request returns null instead
            // of throwing; .Result makes this thread wait for the body.
            return Send(Request(HttpMethod.Get, url, path, authorization))?.ReadAsStringAsync().Result;
        }

        public static byte[] GetBinaryRequest(string url, string path, string authorization = "")
        {
            return Send(Request(HttpMethod.Get, url, path, authorization))?.ReadAsByteArrayAsync().Result;
        }

        /// <summary>Posts a JSON body.</summary>
        public static string PostRequest(string url, string path, string json, string authorization)
        {
            HttpRequestMessage request = Request(HttpMethod.Post, url, path, authorization);
            // A null json posts an empty body that still carries the JSON content type.
            request.Content = new StringContent(json ?? "", Encoding.UTF8, "application/json");
            return Send(request)?.ReadAsStringAsync().Result;
        }

        /// <summary>Posts a form.</summary>
        public static string PostRequest(string url, string path, List<KeyValuePair<string, string>> parameters, string authorization)
        {
            HttpRequestMessage request = Request(HttpMethod.Post, url, path, authorization);
            request.Content = new FormUrlEncodedContent(parameters ?? new List<KeyValuePair<string, string>>());
            return Send(request)?.ReadAsStringAsync().Result;
        }

        /// <summary>Posts a form with files (multipart).</summary>
        public static string PostFileRequest(string url, string path, List<KeyValuePair<string, string>> parameters, List<KeyValuePair<string, FileParameter>> files, string authorization)
        {
            HttpRequestMessage request = Request(HttpMethod.Post, url, path, authorization);
            var content = new MultipartFormDataContent();
            // Null parameter or file lists count as empty, and a null field value is sent as an
            // empty string.
            foreach (KeyValuePair<string, string> parameter in parameters ?? new List<KeyValuePair<string, string>>())
                content.Add(new StringContent(parameter.Value ?? ""), parameter.Key);
            foreach (KeyValuePair<string, FileParameter> file in files ?? new List<KeyValuePair<string, FileParameter>>())
            {
                var part = new ByteArrayContent(file.Value.File);
                // Without a content type, the file part is added with no Content-Type header of
                // its own.
                if (!string.IsNullOrEmpty(file.Value.ContentType))
                    part.Headers.ContentType = new MediaTypeHeaderValue(file.Value.ContentType);
                // The key names the form field, and FileName is sent as the part's file name.
                content.Add(part, file.Key, file.Value.FileName);
            }
            request.Content = content;
            return Send(request)?.ReadAsStringAsync().Result;
        }
    }
}
