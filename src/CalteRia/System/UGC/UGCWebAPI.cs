/*
 * Queues calls to a content server and runs them one at a time on a background thread, driven by
 * repeated calls to Tick from the main thread. Each public method only builds form parameters and
 * appends a request to a queue. Tick starts the next queued request once the worker thread has
 * ended, and on a later Tick hands the raw response to a per-call handler that parses it and
 * invokes the caller's callback on the main thread. DownloadItem returns a DownloadRequest for the
 * caller to poll, and Tick moves it through two stages: its ID is sent in batched
 * fetch_items_by_ids calls, then every upload of the item is fetched as bytes from an allow-listed
 * host. The worker thread and Tick share _workerWebRequest and _workerResponse, and the download
 * stages share the batch flags and ID lists, so nothing advances unless Tick keeps being called.
 */
using MonoGame.Framework.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalteRia.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace CalteRia.UGC
{
    public class UGCWebAPI
    {
        /// <summary>
        /// Sent as platform_name when registering a user.
        /// </summary>
        public const string API_PLATFORM_NAME = "android";
        /// <summary>
        /// Read from engine settings on every access, so each queued request uses the value current
        /// at the moment it was queued.
        /// </summary>
        public static string API_URL => CalteRia.Data.EngineSettings.Singleton.UGCServerURL;
        /// <summary>
        /// Sent as game_name, only by CreateItemAsync.
        /// </summary>
        public const string API_GAME_NAME = "panzerpaladin";

        /// <summary>
        /// Starting batch size for fetch_items_by_ids; the server can change it through a
        /// too_many_ids error.
        /// </summary>
        public const int DEFAULT_FETCH_ITEMS_BY_IDS_MAX_PER_REQUEST = 50;

        /// <summary>
        /// DownloadUploadedFileAsync only fetches URLs whose host exactly equals one of these
        /// strings; the port and path are not checked.
        /// </summary>
        public static readonly string[] API_ASSET_URL_HOST_WHITELIST = {
            "127.0.0.1",
            "ugc.gamestudio.example",
        };

        private static UGCWebAPI _singleton = null;

        /// <summary>
        /// Current batch size for item fetches. A too_many_ids reply can lower or raise it, never
        /// below 1, and the new value is kept for all later batches.
        /// </summary>
        private int _maxIDsPerFetch = DEFAULT_FETCH_ITEMS_BY_IDS_MAX_PER_REQUEST;

        /// <summary>
        /// State of the in-flight fetch_items_by_ids batch, set by OnFinishFetchItemsForDownloads
        /// and read by Tick: finished with success, finished with failure, or not finished but to
        /// be resent with a smaller batch.
        /// </summary>
        private bool _finishedCurrentItemFetch;
        private bool _shouldRetryCurrentItemFetch;
        private bool _failedCurrentItemFetch;

        /// <summary>
        /// _workerWebRequest is the request owned by the running (or just ended) thread and
        /// _workerResponse is what that thread produced; Tick reads them only after IsAlive turns
        /// false.
        /// </summary>
        private Thread _workerThread = null;
        private WebRequest _workerWebRequest = null;
        private object _workerResponse = null;

        private enum WebRequestMethod { Get, Post }
        /// <summary>
        /// One queued call. OnResponse is the internal handler Tick runs with the raw response (a
        /// string, or a byte array for a GET with ExpectBinaryResponse). OnComplete is the caller's
        /// callback stored as object and cast back by that handler, so both must agree on its
        /// delegate type.
        /// </summary>
        private class WebRequest
        {
            public WebRequestMethod Method;
            public string URL;
            public string Path;
            public bool ExpectBinaryResponse;
            public List<KeyValuePair<string, string>> PostParameters;
            public List<KeyValuePair<string, WebServices.FileParameter>> FileParameters;
            public Action<WebRequest, object> OnResponse;
            public object OnComplete;
        }

        /// <summary>
        /// Requests wait here in order until Tick hands them to the worker thread.
        /// </summary>
        private List<WebRequest> _pendingWebRequests = new List<WebRequest>();
        /// <summary>
        /// Download requests stay here, one per item ID, until Tick sees them finished and removes
        /// them.
        /// </summary>
        private List<DownloadRequest> _pendingDownloadRequests = new List<DownloadRequest>();
        /// <summary>
        /// Item IDs waiting to be put into a batch.
        /// </summary>
        private List<int> _pendingItemFetches = new List<int>();
        /// <summary>
        /// IDs of the batch currently being fetched; while this is non-empty, Tick does no other
        /// download bookkeeping.
        /// </summary>
        private List<int> _currentItemFetches = new List<int>();

        public string GetPlatformAccountKey()
        {
            return "";
        }

        /// <summary>
        /// Created on first access and returned on every later access.
        /// </summary>
        public static UGCWebAPI Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new UGCWebAPI();
                }
                return _singleton;
            }
        }

        public UGCWebAPI()
        {
        }

        /// <summary>
        /// Only enqueues; nothing is sent until Tick starts it on the worker thread.
        /// </summary>
        private void GetRequestAsync(
            string url,
            string path,
            bool expectBinaryResponse,
            Action<WebRequest, object> onResponse,
            object onComplete)
        {
            _pendingWebRequests.Add(new WebRequest
            {
                Method = WebRequestMethod.Get,
                URL = url,
                Path = path,
                ExpectBinaryResponse = expectBinaryResponse,
                OnResponse = onResponse,
                OnComplete = onComplete,
            });
        }

        /// <summary>
        /// Same as GetRequestAsync but for POST. A non-null fileData makes ProcessRequest use the
        /// file-upload call instead of the plain post.
        /// </summary>
        private void PostRequestAsync(
            string url,
            string path,
            List<KeyValuePair<string, string>> postData,
            List<KeyValuePair<string, WebServices.FileParameter>> fileData,
            Action<WebRequest, object> onResponse,
            object onComplete)
        {
            _pendingWebRequests.Add(new WebRequest
            {
                Method = WebRequestMethod.Post,
                URL = url,
                Path = path,
                PostParameters = postData,
                FileParameters = fileData,
                OnResponse = onResponse,
                OnComplete = onComplete,
            });
        }

        /// <summary>
        /// Posts the platform name and account key to register_user. onComplete gets a
        /// RegisterUserResult, or null if the reply had an error entry or could not be parsed.
        /// </summary>
        public void RegisterUserAsync(
            string platformAccountKey,
            Action<RegisterUserResult> onComplete)
        {
            PostRequestAsync(
                API_URL,
                "register_user",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("platform_name", API_PLATFORM_NAME),
                    new KeyValuePair<string, string>("platform_account_key", platformAccountKey),
                },
                null,
                OnRegisterUserResponse,
                onComplete
            );
        }

        /// <summary>
        /// Any exception from parsing, including the one thrown for an error entry, is swallowed so
        /// the callback still runs, with null on failure.
        /// </summary>
        private void OnRegisterUserResponse(WebRequest request, object response)
        {
            var onComplete = (Action<RegisterUserResult>)request.OnComplete;
            RegisterUserResult result = null;
            try
            {
                result = ParseRegisterUserResult((string)response);
            }
            catch (Exception)
            {
            }
            onComplete(result);
        }

        /// <summary>
        /// requiredTags is sent as one comma-joined string, and an empty list sends an empty value.
        /// A null list throws from string.Join before anything is queued.
        /// </summary>
        public void FetchItemsByUserAsync(
            int envID,
            int userID,
            List<string> requiredTags,
            Action<FetchItemsResult> onComplete)
        {
            PostRequestAsync(
                API_URL,
                "fetch_items_by_user",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("env_id", envID.ToString()),
                    new KeyValuePair<string, string>("user_id", userID.ToString()),
                    new KeyValuePair<string, string>("tags", string.Join(",", requiredTags)),
                },
                null,
                OnFetchItemsResponse,
                onComplete
            );
        }

        /// <summary>
        /// Same as FetchItemsByUserAsync without a user filter; the reply goes through the same
        /// handler.
        /// </summary>
        public void FetchItemsRandomAsync(
            int envID,
            List<string> requiredTags,
            Action<FetchItemsResult> onComplete)
        {
            PostRequestAsync(
                API_URL,
                "fetch_items_random",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("env_id", envID.ToString()),
                    new KeyValuePair<string, string>("tags", string.Join(",", requiredTags)),
                },
                null,
                OnFetchItemsResponse,
                onComplete
            );
        }

        /// <summary>
        /// Unlike the other handlers, a server error does not become null here.
        /// ParseFetchItemsResult returns a result with Error set, and only a parse failure yields
        /// null.
        /// </summary>
        private void OnFetchItemsResponse(WebRequest request, object response)
        {
            var onComplete = (Action<FetchItemsResult>)request.OnComplete;
            FetchItemsResult result = null;
            try
            {
                result = ParseFetchItemsResult((string)response);
            }
            catch (Exception)
            {
            }
            onComplete(result);
        }

        /// <summary>
        /// Every file is sent under the same uploads[] field name as an octet-stream with its own
        /// filename, alongside the text fields. onComplete gets the new item ID or null.
        /// </summary>
        public void CreateItemAsync(
            string accessToken,
            string title,
            string description,
            List<UGCItem.UGCFileInfo> files,
            List<string> tags,
            Action<int?> onComplete)
        {
            var fileDataForAPI = new List<KeyValuePair<string, WebServices.FileParameter>>();
            foreach (var ugcFileInfo in files)
            {
                fileDataForAPI.Add(new KeyValuePair<string, WebServices.FileParameter>(
                    "uploads[]",
                    new WebServices.FileParameter(
                        ugcFileInfo.File, ugcFileInfo.Filename, "application/octet-stream")));
            }
            PostRequestAsync(
                API_URL,
                "create_item",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("game_name", API_GAME_NAME),
                    new KeyValuePair<string, string>("access_token", accessToken),
                    new KeyValuePair<string, string>("title", title),
                    new KeyValuePair<string, string>("description", description),
                    new KeyValuePair<string, string>("tags", string.Join(",", tags)),
                },
                fileDataForAPI,
                OnCreateItemResponse,
                onComplete
            );
        }

        /// <summary>
        /// Null reaches the callback when the reply has an error entry, lacks item_id, or is not
        /// valid JSON.
        /// </summary>
        private void OnCreateItemResponse(WebRequest request, object response)
        {
            var onComplete = (Action<int?>)request.OnComplete;
            int? result = null;
            try
            {
                result = ParseCreateItemResult((string)response);
            }
            catch (Exception)
            {
            }
            onComplete(result);
        }

        /// <summary>
        /// Sends the same fields and uploads as CreateItemAsync but keyed by item_id instead of
        /// game_name. onComplete gets true only when the server's result is exactly "success".
        /// </summary>
        public void UpdateItemAsync(
            string accessToken,
            int itemID,
            string title,
            string description,
            List<UGCItem.UGCFileInfo> files,
            List<string> tags,
            Action<bool> onComplete)
        {
            var fileDataForAPI = new List<KeyValuePair<string, WebServices.FileParameter>>();
            foreach (var ugcFileInfo in files)
            {
                fileDataForAPI.Add(new KeyValuePair<string, WebServices.FileParameter>(
                    "uploads[]",
                    new WebServices.FileParameter(
                        ugcFileInfo.File, ugcFileInfo.Filename, "application/octet-stream")));
            }
            PostRequestAsync(
                API_URL,
                "update_item",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("item_id", itemID.ToString()),
                    new KeyValuePair<string, string>("access_token", accessToken),
                    new KeyValuePair<string, string>("title", title),
                    new KeyValuePair<string, string>("description", description),
                    new KeyValuePair<string, string>("tags", string.Join(",", tags)),
                },
                fileDataForAPI,
                OnUpdateItemResponse,
                onComplete
            );
        }

        /// <summary>
        /// Any parse exception leaves the result false, so the callback cannot tell a server error
        /// from an unsuccessful result.
        /// </summary>
        private void OnUpdateItemResponse(WebRequest request, object response)
        {
            var onComplete = (Action<bool>)request.OnComplete;
            bool result = false;
            try
            {
                result = ParseUpdateItemResult((string)response);
            }
            catch (Exception)
            {
            }
            onComplete(result);
        }

        /// <summary>
        /// Posts the item ID and token to delete_item; onComplete gets true only for a "success"
        /// result.
        /// </summary>
        public void DeleteItemAsync(
            string accessToken,
            int itemID,
            Action<bool> onComplete)
        {
            PostRequestAsync(
                API_URL,
                "delete_item",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("item_id", itemID.ToString()),
                    new KeyValuePair<string, string>("access_token", accessToken),
                },
                null,
                OnDeleteItemResponse,
                onComplete
            );
        }

        private void OnDeleteItemResponse(WebRequest request, object response)
        {
            var onComplete = (Action<bool>)request.OnComplete;
            bool result = false;
            try
            {
                result = ParseDeleteItemResult((string)response);
            }
            catch (Exception)
            {
            }
            onComplete(result);
        }

        /// <summary>
        /// Filled from a successful register_user reply.
        /// </summary>
        public class RegisterUserResult
        {
            public int UserID;
            public int EnvID;
            public string AccessToken;
        }

        /// <summary>
        /// Either Error is set from the reply's error entry and Items is null, or Items holds every
        /// returned item.
        /// </summary>
        public class FetchItemsResult
        {
            public string Error;
            public FetchItemsResultItem[] Items;
        }

        public class FetchItemsResultItem
        {
            public int ID;
            public string Title;
            public string Description;
            public int UserID;
            public UGCItem.Visibility Visibility;
            public string CreationTime;
            public string UpdateTime;
            public string[] Tags;
            public FetchItemsResultItemUpload[] Uploads;
        }

        public class FetchItemsResultItemUpload
        {
            public int ID;
            public string Filename;
            public string UploadURL;
        }

        /// <summary>
        /// Polled by the caller while Tick works on it: Tick fills Item, then Files, and sets
        /// Finished. On failure it also sets Failed, and NotFound when the server omitted the item.
        /// </summary>
        public class DownloadRequest
        {
            public int ItemID;

            /// <summary>
            /// Finished is set both on success and on failure; Failed tells them apart.
            /// </summary>
            public bool Finished;
            public bool Failed;
            public bool NotFound;

            /// <summary>
            /// Set once the ID has been queued for a batch fetch, so Tick does not queue it again
            /// on later ticks.
            /// </summary>
            public bool FetchRequested;
            public FetchItemsResultItem Item;

            /// <summary>
            /// Files grows as each upload's bytes arrive; the request finishes when its count
            /// reaches the item's upload count.
            /// </summary>
            public bool FileDownloadStarted;
            public List<UGCItem.UGCFileInfo> Files;

            public DownloadRequest(int itemID)
            {
                ItemID = itemID;
            }
        }

        /// <summary>
        /// Returns the existing request for this ID if one is still pending, so repeated calls
        /// share one download; otherwise a new one is created. Once Tick removes a finished
        /// request, the next call starts over.
        /// </summary>
        public DownloadRequest DownloadItem(int itemID)
        {
            foreach (var downloadRequest in _pendingDownloadRequests)
            {
                if (downloadRequest.ItemID == itemID)
                {
                    return downloadRequest;
                }
            }
            var dr = new DownloadRequest(itemID);
            _pendingDownloadRequests.Add(dr);
            return dr;
        }

        /// <summary>
        /// Supplying the item up front skips the fetch stage, but an Item already set on a shared
        /// request is kept.
        /// </summary>
        public DownloadRequest DownloadItem(FetchItemsResultItem item)
        {
            var downloadRequest = DownloadItem(item.ID);
            if (downloadRequest.Item == null)
            {
                downloadRequest.Item = item;
            }
            return downloadRequest;
        }

        /// <summary>
        /// The IDs are joined right away, so later changes to the list do not affect the queued
        /// request. Tick relies on this when it passes and later clears _currentItemFetches.
        /// </summary>
        public void FetchItemsByIDs(
            List<int> itemIDs,
            Action<FetchItemsResult> onComplete)
        {
            PostRequestAsync(
                API_URL,
                "fetch_items_by_ids",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("item_ids", string.Join(",", itemIDs)),
                },
                null,
                OnFetchItemsResponse,
                onComplete
            );
        }

        /// <summary>
        /// Runs on the main thread during Tick as the callback of a batch fetch. A null result from
        /// a parse failure fails the batch. An error starting with too_many_ids that has three
        /// colon-separated parts sets a new batch size from the third part and asks Tick to resend;
        /// any other error fails the batch.
        /// </summary>
        private void OnFinishFetchItemsForDownloads(FetchItemsResult result)
        {
            if (result == null)
            {
                _finishedCurrentItemFetch = true;
                _failedCurrentItemFetch = true;
                return;
            }
            if (result.Error != null)
            {
                if (result.Error.StartsWith("too_many_ids"))
                {
                    // For an error such as "too_many_ids:x:20" the third part is "20", so the
                    // batch size becomes 20. If that part is not a number, TryParse yields 0 and
                    // Math.Max raises it to 1.
                    var terms = result.Error.Split(':');
                    if (terms.Length == 3)
                    {
                        int.TryParse(terms[2], out int reducedMaxIDsPerFetch);
                        _maxIDsPerFetch = Math.Max(reducedMaxIDsPerFetch, 1);
                        _shouldRetryCurrentItemFetch = true;
                    }
                }
                // The retry flag was cleared when this batch was sent, so it is true here only if
                // the branch above just set it.
                if (!_shouldRetryCurrentItemFetch)
                {
                    _finishedCurrentItemFetch = true;
                    _failedCurrentItemFetch = true;
                }
                return;
            }
            // Each ID in the batch is matched to its pending request. IDs the server returned get
            // their Item so Tick can start file downloads. IDs it did not return are marked
            // finished, failed and not found.
            foreach (var itemID in _currentItemFetches)
            {
                DownloadRequest downloadRequest = null;
                foreach (var kvp in _pendingDownloadRequests)
                {
                    if (kvp.ItemID == itemID)
                    {
                        downloadRequest = kvp;
                    }
                }
                if (downloadRequest != null)
                {
                    bool receivedItem = false;
                    foreach (var item in result.Items)
                    {
                        if (downloadRequest.ItemID == item.ID)
                        {
                            downloadRequest.Item = item;
                            receivedItem = true;
                        }
                    }
                    if (!receivedItem)
                    {
                        downloadRequest.Finished = true;
                        downloadRequest.Failed = true;
                        downloadRequest.NotFound = true;
                    }
                }
            }
            _finishedCurrentItemFetch = true;
        }

        /// <summary>
        /// Any URL that does not parse, or whose host is not on the allow-list, gets
        /// onComplete(null) right away. Otherwise a binary GET of the full URL is queued with an
        /// empty path.
        /// </summary>
        public void DownloadUploadedFileAsync(
            string uploadURL,
            Action<byte[]> onComplete)
        {
            try
            {
                var uri = new Uri(uploadURL);
                if (!API_ASSET_URL_HOST_WHITELIST.Contains(uri.Host))
                {
                    onComplete(null);
                    return;
                }
            }
            catch (Exception)
            {
                onComplete(null);
                return;
            }
            GetRequestAsync(uploadURL, "", true,
                OnDownloadUploadedFileResponse, onComplete);
        }

        /// <summary>
        /// Passes the worker's response straight to the callback as a byte array.
        /// </summary>
        private void OnDownloadUploadedFileResponse(WebRequest request, object result)
        {
            var onComplete = (Action<byte[]>)request.OnComplete;
            onComplete((byte[])result);
        }

        /// <summary>
        /// Must be called repeatedly from the main thread. With no batch in flight, it first walks
        /// the pending downloads and sends the next batch; otherwise it waits for the batch to
        /// finish or resends it smaller. It then hands the last worker response to its handler and
        /// starts the next queued request, so a batch queued in this call can start in the same
        /// call.
        /// </summary>
        public void Tick()
        {
            if (_currentItemFetches.Count == 0)
            {
                // Walks backwards so RemoveAt does not shift entries still to be visited.
                for (int i = _pendingDownloadRequests.Count - 1; i >= 0; --i)
                {
                    var downloadRequest = _pendingDownloadRequests[i];
                    if (downloadRequest.Finished)
                    {
                        _pendingDownloadRequests.RemoveAt(i);
                    }
                    else if (downloadRequest.Item != null)
                    {
                        // An item with zero uploads finishes on the tick after its downloads
                        // start, since 0 equals 0.
                        if (downloadRequest.FileDownloadStarted)
                        {
                            if (downloadRequest.Files.Count == downloadRequest.Item.Uploads.Length)
                            {
                                downloadRequest.Finished = true;
                            }
                        }
                        else
                        {
                            // Marked started before queuing so the uploads are requested only
                            // once. A URL rejected by the allow-list calls back immediately and
                            // fails the request inside this loop.
                            downloadRequest.FileDownloadStarted = true;
                            downloadRequest.Files = new List<UGCItem.UGCFileInfo>();
                            foreach (var itemUpload in downloadRequest.Item.Uploads)
                            {
                                DownloadUploadedFileAsync(
                                    itemUpload.UploadURL,
                                    (result) =>
                                    {
                                        // Callbacks that arrive after the request already
                                        // finished, for example after another of its files failed,
                                        // are ignored.
                                        if (downloadRequest.Finished)
                                        {
                                            return;
                                        }
                                        if (result == null)
                                        {
                                            downloadRequest.Finished = true;
                                            downloadRequest.Failed = true;
                                        }
                                        else
                                        {
                                            downloadRequest.Files.Add(new UGCItem.UGCFileInfo(
                                                itemUpload.Filename, result));
                                        }
                                    }
                                );
                            }
                        }
                    }
                    else if (!downloadRequest.FetchRequested)
                    {
                        // The Contains check keeps an ID from being queued twice.
                        if (!_pendingItemFetches.Contains(downloadRequest.ItemID))
                        {
                            _pendingItemFetches.Add(downloadRequest.ItemID);
                        }
                        downloadRequest.FetchRequested = true;
                    }
                }
                // With 120 IDs pending and a batch size of 50, 50 IDs move into the current batch
                // and 70 stay queued for later ticks.
                if (_pendingItemFetches.Count > 0)
                {
                    int fetchCount = Math.Min(_pendingItemFetches.Count, _maxIDsPerFetch);
                    for (int i = 0; i < fetchCount; ++i)
                    {
                        int nextItemID = _pendingItemFetches.PopFront();
                        _currentItemFetches.Add(nextItemID);
                    }
                    // The flags are reset before sending so state from the previous batch cannot
                    // be read for this one.
                    _finishedCurrentItemFetch = false;
                    _failedCurrentItemFetch = false;
                    _shouldRetryCurrentItemFetch = false;
                    this.FetchItemsByIDs(
                        _currentItemFetches,
                        OnFinishFetchItemsForDownloads
                    );
                }
            }
            else if (_finishedCurrentItemFetch)
            {
                // A failed batch marks every unfinished pending download as failed, including ones
                // outside this batch and ones already downloading files.
                if (_failedCurrentItemFetch)
                {
                    _failedCurrentItemFetch = false;
                    foreach (var downloadRequest in _pendingDownloadRequests)
                    {
                        if (!downloadRequest.Finished)
                        {
                            downloadRequest.Finished = true;
                            downloadRequest.Failed = true;
                        }
                    }
                }
                // Clearing the batch lets the next Tick run the bookkeeping branch again.
                _currentItemFetches.Clear();
            }
            else if (_shouldRetryCurrentItemFetch)
            {
                _shouldRetryCurrentItemFetch = false;
                // If a reply lowered the size to 20 while 50 IDs were in flight, 30 IDs are taken
                // off the end of the batch and put back on the pending list, and the remaining 20
                // are resent.
                if (_currentItemFetches.Count > _maxIDsPerFetch)
                {
                    int removeCount = _currentItemFetches.Count - _maxIDsPerFetch;
                    for (int i = 0; i < removeCount; ++i)
                    {
                        int itemID = _currentItemFetches.PopBack();
                        _pendingItemFetches.Add(itemID);
                    }
                }
                _finishedCurrentItemFetch = false;
                _failedCurrentItemFetch = false;
                this.FetchItemsByIDs(
                    _currentItemFetches,
                    OnFinishFetchItemsForDownloads
                );
            }

            // The worker's fields are read, and a new thread started, only after the previous
            // thread has ended, so at most one request runs at a time.
            if (_workerThread == null || !_workerThread.IsAlive)
            {
                // Run response callback on main thread.
                if (_workerWebRequest != null)
                {
                    _workerWebRequest.OnResponse(_workerWebRequest, _workerResponse);
                    // Cleared after the handler runs so the same response is not delivered twice.
                    _workerWebRequest = null;
                }
                if (_pendingWebRequests.Count > 0)
                {
                    _workerWebRequest = _pendingWebRequests.PopFront();
                    _workerThread = new Thread(ProcessRequest);
                    _workerThread.Start();
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. It picks the GET or POST helper from the request and stores
        /// whatever that helper returns for Tick to deliver.
        /// </summary>
        private void ProcessRequest()
        {
            var request = _workerWebRequest;
            object response = null;
            switch (request.Method)
            {
            case WebRequestMethod.Get:
                if (request.ExpectBinaryResponse)
                {
                    response = WebServices.GetBinaryRequest(request.URL, request.Path);
                }
                else
                {
                    response = WebServices.GetRequest(request.URL, request.Path);
                }
                break;
            case WebRequestMethod.Post:
                if (request.FileParameters != null)
                {
                    response = WebServices.PostFileRequest(
                        request.URL, request.Path, request.PostParameters, request.FileParameters, "");
                }
                else
                {
                    response = WebServices.PostRequest(
                        request.URL, request.Path, request.PostParameters, "");
                }
                break;
            }
            _workerResponse = response;
        }

        /// <summary>
        /// Throws on an error entry, invalid JSON, or a missing user_id or env_id, because casting
        /// a missing token to int throws. The handler turns any of these into null.
        /// </summary>
        private RegisterUserResult ParseRegisterUserResult(string response)
        {
            RegisterUserResult result = null;
            var obj = JObject.Parse(response);
            JToken jsonError = null;
            if (obj.TryGetValue("error", out jsonError))
            {
                throw new Exception($"RegisterUser returned an error: \"{jsonError}\"");
            }
            result = new RegisterUserResult
            {
                UserID = (int)obj.GetValue("user_id"),
                EnvID = (int)obj.GetValue("env_id"),
                AccessToken = (string)obj.GetValue("access_token"),
            };
            return result;
        }

        /// <summary>
        /// An error entry becomes the Error string rather than an exception. Each item needs tags
        /// and uploads arrays; if either is missing, the Count access throws and the handler yields
        /// null.
        /// </summary>
        private FetchItemsResult ParseFetchItemsResult(string response)
        {
            FetchItemsResult result = null;
            var obj = JObject.Parse(response);
            JToken jsonError = null;
            if (obj.TryGetValue("error", out jsonError))
            {
                result = new FetchItemsResult
                {
                    Error = (string)jsonError,
                };
            }
            else
            {
                var jsonItems = (JArray)obj.GetValue("items");
                result = new FetchItemsResult();
                result.Items = new FetchItemsResultItem[jsonItems.Count];
                for (int i = 0; i < jsonItems.Count; ++i)
                {
                    var jsonItem = (JObject)jsonItems[i];
                    var jsonTags = (JArray)jsonItem.GetValue("tags");
                    var jsonUploads = (JArray)jsonItem.GetValue("uploads");
                    var item = new FetchItemsResultItem();
                    item.ID = (int)jsonItem.GetValue("id");
                    item.Title = (string)jsonItem.GetValue("title");
                    item.Description = (string)jsonItem.GetValue("description");
                    item.UserID = (int)jsonItem.GetValue("user_id");
                    item.CreationTime = (string)jsonItem.GetValue("creation_time");
                    item.UpdateTime = (string)jsonItem.GetValue("update_time");
                    item.Tags = new string[jsonTags.Count];
                    item.Uploads = new FetchItemsResultItemUpload[jsonUploads.Count];
                    for (int j = 0; j < jsonTags.Count; ++j)
                    {
                        item.Tags[j] = (string)jsonTags[j];
                    }
                    for (int j = 0; j < jsonUploads.Count; ++j)
                    {
                        var jsonUpload = (JObject)jsonUploads[j];
                        var upload = new FetchItemsResultItemUpload();
                        upload.ID = (int)jsonUpload.GetValue("id");
                        upload.Filename = (string)jsonUpload.GetValue("filename");
                        upload.UploadURL = (string)jsonUpload.GetValue("upload_url");
                        item.Uploads[j] = upload;
                    }
                    result.Items[i] = item;
                }
            }
            return result;
        }

        /// <summary>
        /// Throws on an error entry or a missing item_id; the handler maps either to null.
        /// </summary>
        private int? ParseCreateItemResult(string response)
        {
            int? result = null;
            var obj = JObject.Parse(response);
            JToken jsonError = null;
            if (obj.TryGetValue("error", out jsonError))
            {
                throw new Exception($"CreateItem returned an error: \"{jsonError}\"");
            }
            result = (int)obj.GetValue("item_id");
            return result;
        }

        /// <summary>
        /// True only when result is exactly "success". An error entry throws, and the handler maps
        /// that to false.
        /// </summary>
        private bool ParseUpdateItemResult(string response)
        {
            bool result = false;
            var obj = JObject.Parse(response);
            JToken jsonError = null;
            if (obj.TryGetValue("error", out jsonError))
            {
                throw new Exception($"UpdateItem returned an error: \"{jsonError}\"");
            }
            result = ((string)obj.GetValue("result")) == "success";
            return result;
        }

        /// <summary>
        /// Same rules as ParseUpdateItemResult, applied to delete_item replies.
        /// </summary>
        private bool ParseDeleteItemResult(string response)
        {
            bool result = false;
            var obj = JObject.Parse(response);
            JToken jsonError = null;
            if (obj.TryGetValue("error", out jsonError))
            {
                throw new Exception($"DeleteItem returned an error: \"{jsonError}\"");
            }
            result = ((string)obj.GetValue("result")) == "success";
            return result;
        }
    }
}
