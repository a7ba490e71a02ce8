/*
 * Keeps a list of named hash checksums for files and strings and checks new content against them.
 * Entries live in a Checksums object, which JsonRepresentation saves and InitializeFromJson
 * restores. Each entry stores the name of the algorithm that produced it, so CheckString and
 * CheckFile rehash with that same algorithm. Hash objects are created by name through
 * HashAlgorithm.Create and cached per name until Dispose frees them and empties the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Alvario.Modules.Core;
using UnityEngine;

namespace Alvario.Modules.ChecksumChecker
{
    public class ChecksumCheckerModule : IChecksumCheckerModule, IModule
    {
        private Checksums checksums;
        /// <summary>
        /// Keyed by the exact name string with the default comparer, so "SHA256" and "sha256" get
        /// separate instances.
        /// </summary>
        private Dictionary<string, HashAlgorithm> algorithms = new Dictionary<string, HashAlgorithm>();

        public ChecksumCheckerModule()
        {
            checksums = new Checksums();
        }

        class ChecksumCheckerException : Exception
        {
            public ChecksumCheckerException(string message) : base(message)
            { }
        }

        public string JsonRepresentation => JsonUtility.ToJson(checksums, true);

        public void InitializeFromJson(string json)
        {
            // Null or empty JSON keeps the current list instead of replacing it.
            if (!string.IsNullOrEmpty(json))
                checksums = new Checksums(json);
        }

        public void AddHashForFile(string identifier, string fileUrl, string algorithm)
        {
            // Identifiers must be unique, and a duplicate throws before the file is read or
            // hashed.
            if (checksums.Contains(identifier)) throw new ChecksumCheckerException($"Entry '{identifier}' already exists!");
            checksums.Add(new ChecksumEntry(identifier, fileUrl, CreateHashFromFile(fileUrl, algorithm), algorithm));
        }

        public void AddHashForString(string identifier, string content, string algorithm)
        {
            if (checksums.Contains(identifier)) throw new ChecksumCheckerException($"Entry '{identifier}' already exists!");
            checksums.Add(new ChecksumEntry(identifier, CreateHashFromString(content, algorithm), algorithm));
        }

        public void RemoveHash(string identifier)
        {
            if (!checksums.Contains(identifier)) throw new ChecksumCheckerException($"Entry '{identifier}' doesn't exists!");
            checksums.Remove(checksums.GetById(identifier));
        }

        public void ClearHashes()
        {
            checksums.Clear();
        }

        public string CreateHashFromFile(string filePath, string algorithm)
        {
            HashAlgorithm hashAlgorithm = GetAlgorithm(algorithm);

            // The 100000-byte buffer sits in front of the file stream, and disposing the
            // BufferedStream also closes the file.
            using (var stream = new BufferedStream(File.OpenRead(filePath), 100000))
            {
                // Produces upper-case hex with the dashes removed; for example, bytes 0x0A,0xFF
                // give "0A-FF" and then "0AFF".
                return BitConverter.ToString(hashAlgorithm.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }

        public string CreateHashFromString(string strData, string algorithm)
        {
            HashAlgorithm hashAlgorithm = GetAlgorithm(algorithm);

            return BitConverter.ToString(hashAlgorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(strData))).Replace("-", string.Empty);
        }

        public string GetChecksumById(string id)
        {
            ChecksumEntry entry = checksums.GetById(id);
            if (entry == null) throw new ChecksumCheckerException($"Unable to find a entry for identifier = {id}");
            return entry.Checksum;
        }

        public string GetChecksumByFile(string url)
        {
            ChecksumEntry entry = checksums.GetByUrl(url);
            if (entry == null) throw new ChecksumCheckerException($"Unable to find a entry for url = {url}");
            return entry.Checksum;
        }

        public bool CheckString(string identifier, string contentToHash)
        {
            ChecksumEntry entry = checksums.GetById(identifier);
            if (entry == null) throw new ChecksumCheckerException($"Unable to find a entry for identifier = {identifier}");
            // Ordinal, case-sensitive comparison, so it only matches hex produced by
            // CreateHashFromString.
            return entry.Checksum.Equals(CreateHashFromString(contentToHash, entry.Algorithm));
        }

        public bool CheckFile(string fileUrl, string fileToCheck)
        {
            // Finds the entry by its stored URL but hashes fileToCheck, which can be a different
            // path. Entries from AddHashForString have an empty FileUrl, so an empty url matches
            // the first of those.
            ChecksumEntry entry = checksums.GetByUrl(fileUrl);
            if (entry == null) throw new ChecksumCheckerException($"Unable to find a entry for url = {fileUrl}");
            return entry.Checksum.Equals(CreateHashFromFile(fileToCheck, entry.Algorithm));
        }

        private HashAlgorithm GetAlgorithm(string algorithm)
        {
            if (!algorithms.ContainsKey(algorithm))
            {
                // HashAlgorithm.Create returns null for a name it does not recognise, and that
                // null is stored like any other value.
                algorithms.Add(algorithm, HashAlgorithm.Create(algorithm));
            }

            return algorithms[algorithm];
        }

        public void OnRegister()
        { }

        public void OnGameInitialized()
        { }

        public void Dispose()
        {
            // The null-conditional call covers the nulls the cache can hold for unrecognised
            // names.
            foreach (HashAlgorithm hashAlgorithm in algorithms.Values)
                hashAlgorithm?.Dispose();
            algorithms.Clear();
        }
    }
}
