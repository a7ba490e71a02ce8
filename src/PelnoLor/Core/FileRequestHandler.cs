/*
 * Loading step that fills data containers (animations, language, tutorials) with their files. Each
 * request names a container, the file's path on the balancing file share and its Resources path.
 * Load hands the requests to the registered file request module once, waits until it is done and
 * then gives every container its text; the requests load their Resources path (the file-share path
 * is only used where the module is told to). Check reports the containers that got no text.
 */
using System.Collections.Generic;
using Alvario.Modules.Core;
using Alvario.Modules.FileRequest;
using PelnoLor.Container;
using UnityEngine;

namespace PelnoLor.Core
{
    public class FileRequestHandler : ILoadAsync
    {
        private class Request
        {
            public RawDataContainer Container;
            public string NetworkPath;
            public string ResourcePath;
        }

        private readonly List<Request> requests = new List<Request>();
        private bool started;

        public bool Done { get; private set; }
        public bool Checked { get; private set; }

        public void AddRequest(RawDataContainer container, string networkPath, string resourcePath)
        {
            requests.Add(new Request { Container = container, NetworkPath = networkPath, ResourcePath = resourcePath });
        }

        public void Load()
        {
            if (Done)
            {
                return;
            }

            IFileRequestModule module = ModuleManager.GetModule<IFileRequestModule>();
            if (!started)
            {
                foreach (Request request in requests)
                {
                    module.AddRequest(request.ResourcePath, request.NetworkPath, request.ResourcePath, false);
                }

                module.LoadRequests();
                started = true;
            }

            if (!module.IsDone)
            {
                return;
            }

            foreach (Request request in requests)
            {
                string result = module.GetLoadingResult(request.ResourcePath);
                if (result != null)
                {
                    request.Container.RawData = result;
                }
            }

            Done = true;
        }

        public void Check()
        {
            if (Checked)
            {
                return;
            }

            foreach (Request request in requests)
            {
                if (request.Container.RawData == null)
                {
                    Debug.LogError("[FileRequestHandler] No data for " + request.Container + " from '" + request.ResourcePath + "'!");
                }
            }

            Checked = true;
        }
    }
}
