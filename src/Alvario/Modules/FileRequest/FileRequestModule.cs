/*
 * Loads text files by request on a coroutine of the given runner. Each request is named and loads
 * either its Resources path (a TextAsset) or, when the request says so, its absolute file path.
 * The results are kept by request name until the requests are removed or the load is aborted.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

using Alvario.Modules.Core;

namespace Alvario.Modules.FileRequest
{
    public class FileRequestModule : IFileRequestModule
    {
        /// <summary>
        /// One named load: UseAbsoluteFileUrl picks which of the two paths is read, and Result
        /// stays null until the load finds the file.
        /// </summary>
        private class Request
        {
            public string AbsoluteFileUrl;
            public string ResourceUrl;
            public bool UseAbsoluteFileUrl;
            public string Result;
        }

        /// <summary>
        /// Keyed by request name; the load writes its results into these same Request objects.
        /// </summary>
        private readonly Dictionary<string, Request> requests = new Dictionary<string, Request>();
        private MonoBehaviour runner;
        private Coroutine loading;

        /// <summary>
        /// IsLoading lasts from LoadRequests until the coroutine finishes or AbortLoad runs; IsDone
        /// turns false again whenever a request is added.
        /// </summary>
        public bool IsLoading { get; private set; }
        public bool IsDone { get; private set; }

        public FileRequestModule(MonoBehaviour runner)
        {
            this.runner = runner;
        }

        public void SetCoroutineRunner(MonoBehaviour behaviour)
        {
            runner = behaviour;
        }

        public void AddRequest(string containername, string absoluteFileUrl, string resourceUrl, bool useAbsoluteFileUrl)
        {
            // A second request under the same name replaces the first, dropping any result it had.
            requests[containername] = new Request
            {
                AbsoluteFileUrl = absoluteFileUrl,
                ResourceUrl = resourceUrl,
                UseAbsoluteFileUrl = useAbsoluteFileUrl
            };
            IsDone = false;
        }

        public void RemoveRequest(string names)
        {
            requests.Remove(names);
        }

        public void AbortLoad()
        {
            if (loading != null && runner != null)
            {
                runner.StopCoroutine(loading);
            }

            loading = null;
            // Aborting also forgets every request and its result, so requests must be added again
            // before the next LoadRequests.
            requests.Clear();
            IsLoading = false;
            IsDone = false;
        }

        public void LoadRequests()
        {
            if (IsLoading)
            {
                // A call while loading is ignored, so requests added meanwhile wait for the next
                // call.
                return;
            }

            IsLoading = true;
            IsDone = false;
            // The coroutine walks a copy of the request list, so adding or removing requests
            // during the load doesn't disturb it; the runner must be set by then.
            loading = runner.StartCoroutine(Load(requests.Values.ToList()));
        }

        /// <summary>
        /// The loaded text of the request, or null when it isn't loaded or its file was not found.
        /// </summary>
        public string GetLoadingResult(string requestName)
        {
            Request request;
            return requests.TryGetValue(requestName, out request) ? request.Result : null;
        }

        public string[] GetLoadingResults()
        {
            // Results follow the dictionary's order, with null for each request not found or not
            // yet loaded.
            return requests.Values.Select(r => r.Result).ToArray();
        }

        private IEnumerator Load(List<Request> toLoad)
        {
            foreach (Request request in toLoad)
            {
                if (request.UseAbsoluteFileUrl)
                {
                    // A missing file leaves Result as it was, null on a fresh request, and only
                    // logs an error.
                    if (File.Exists(request.AbsoluteFileUrl))
                    {
                        request.Result = File.ReadAllText(request.AbsoluteFileUrl);
                    }
                    else
                    {
                        Debug.LogError("[FileRequestModule] Unable to find file '" + request.AbsoluteFileUrl + "'!");
                    }
                }
                else
                {
                    TextAsset asset = Resources.Load<TextAsset>(request.ResourceUrl);
                    if (asset != null)
                    {
                        request.Result = asset.text;
                    }
                    else
                    {
                        Debug.LogError("[FileRequestModule] Unable to find resource '" + request.ResourceUrl + "'!");
                    }
                }

                // Waits a frame after each request, so n requests take at least n frames before
                // IsDone is set.
                yield return null;
            }

            loading = null;
            IsLoading = false;
            // IsDone is set even when some files were missing; check each result for null.
            IsDone = true;
        }

        public void OnRegister()
        {
            //noop
        }

        public void OnGameInitialized()
        {
            //noop
        }

        public void Dispose()
        {
            AbortLoad();
        }
    }
}
