using Alvario.Modules.Core;

namespace Alvario.Modules.ChecksumChecker
{
    /// <summary>
    /// This module creates hashes from strings and files with the passed algorithm.
    /// </summary>
    public interface IChecksumCheckerModule : IModule
    {
        /// <summary>
        /// Gets the json representation.
        /// </summary>
        /// <value>The hashes as json string.</value>
        string JsonRepresentation { get; }

        /// <summary>
        /// Initializes the checksum objects with the passed json string representation.
        /// </summary>
        /// <param name="json">Json file string.</param>
        void InitializeFromJson(string json);

        /// <summary>
        /// Returns the checksum for the checksum with the passed identifier. If there is no such hash
        /// in the checker, this method will return null.
        /// </summary>
        /// <returns>Hash object.</returns>
        /// <param name="id">Identifier.</param>
        string GetChecksumById(string id);

        /// <summary>
        /// Returns the hash for the passed file. If there is no saved hash for the
        /// file, this method will return null.
        /// </summary>
        /// <param name="url">Url.</param>
        string GetChecksumByFile(string url);

        /// <summary>
        /// Adds the hash for the given file with the given algorithm.
        /// </summary>
        /// <param name="identifier">Identifier to load the hash later.</param>
        /// <param name="fileUrl">File URI to file.</param>
        /// <param name="algorithm">Hash algorithm.</param>
        void AddHashForFile(string identifier, string fileUrl, string algorithm);

        /// <summary>
        /// Adds the hash for the given content string with the given algorithm.
        /// </summary>
        /// <param name="identifier">Identifier to load the hash later</param>
        /// <param name="content">Content.</param>
        /// <param name="algorithm">Hash algorithm.</param>
        void AddHashForString(string identifier, string content, string algorithm);

        /// <summary>
        /// Removes the hash information for the given identifier.
        /// </summary>
        /// <param name="identifier">Identifier.</param>
        void RemoveHash(string identifier);

        /// <summary>
        /// Clears all hash infos.
        /// </summary>
        void ClearHashes();

        /// <summary>
        /// Checks, whether the passed content string matches the existing hash.
        /// </summary>
        /// <returns><c>true</c>, if hash is the same, <c>false</c> otherwise.</returns>
        /// <param name="identifier">Identifier.</param>
        /// <param name="contentToHash">String content to check.</param>
        bool CheckString(string identifier, string contentToHash);

        /// <summary>
        /// Checks, whether the passed file string matches the existing hash.
        /// </summary>
        /// <returns><c>true</c>, if file matches existing file, <c>false</c> otherwise.</returns>
        /// <param name="fileUrl">File URI to existing file.</param>
        /// <param name="fileToCheck">File string to check.</param>
        bool CheckFile(string fileUrl, string fileToCheck);

        /// <summary>
        /// Creates hash from passed file and the passed algorithm.
        /// </summary>
        /// <returns>Created hash.</returns>
        /// <param name="filePath">File path.</param>
        /// <param name="algorithm">Has algorithm.</param>
        string CreateHashFromFile(string filePath, string algorithm);

        /// <summary>
        /// Creates hash from string and the passed algorithm.
        /// </summary>
        /// <returns>Created hash.</returns>
        /// <param name="toHash">String to hash.</param>
        /// <param name="algorithm">Has algorithm.</param>
        string CreateHashFromString(string toHash, string algorithm);
    }
}
