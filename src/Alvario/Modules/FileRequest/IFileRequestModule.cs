using UnityEngine;

using Alvario.Modules.Core;

namespace Alvario.Modules.FileRequest
{
    /// <summary>
    /// File request module interface.
    /// </summary>
    public interface IFileRequestModule : IModule
    {
        /// <summary>
        /// Gets a value indicating whether this instance is loading.
        /// </summary>
        /// <value><c>true</c> if this instance is loading; otherwise, <c>false</c>.</value>
        bool IsLoading { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is done.
        /// </summary>
        /// <value><c>true</c> if this instance is done; otherwise, <c>false</c>.</value>
        bool IsDone { get; }

        /// <summary>
        /// Adds a new request to the list.
        /// </summary>
        /// <param name="containername">Containername.</param>
        /// <param name="absoluteFileUrl">Absolute file url.</param>
        /// <param name="resourceUrl">Resource url.</param>
        /// <param name="useAbsoluteFileUrl">If set to <c>true</c> use absolute url, otherwise use resource url.</param>
        void AddRequest(string containername, string absoluteFileUrl, string resourceUrl, bool useAbsoluteFileUrl);

        /// <summary>
        /// Removes an existing request.
        /// </summary>
        /// <param name="names">Identifier of request</param>
        void RemoveRequest(string names);

        /// <summary>
        /// Aborts the loading process and clears all requests.
        /// </summary>
        void AbortLoad();

        /// <summary>
        /// Starts all requests.
        /// </summary>
        void LoadRequests();

        /// <summary>
        /// Gets the loading results.
        /// </summary>
        /// <returns>The loading result.</returns>
        /// <param name="requestName">Request name.</param>
        string GetLoadingResult(string requestName);

        /// <summary>
        /// Gets all loading results.
        /// </summary>
        /// <returns>The loading results.</returns>
        string[] GetLoadingResults();

        /// <summary>
        /// Sets the coroutine runner.
        /// </summary>
        /// <param name="behaviour">MonoBehaviour.</param>
        void SetCoroutineRunner(MonoBehaviour behaviour);
    }
}
