/*
 * Lazily creates one shared instance that loads first-name lists per gender and a shared last-name
 * list from text resources, then builds full names from them. Initialization must finish before
 * Generate is called, since the lists start empty.
 */
using System;

using System.Linq;
using System.Collections.Generic;

using UnityEngine;

namespace NonPlayerCharacter
{
    using PelnoLor.Core;

    public class NamesContainer : SingleInitializable
    {
        /// <summary>
        /// Created on first access to Instance and reused afterwards.
        /// </summary>
        private static NamesContainer unique;
        private const string path = "Config/Names/";
        /// <summary>
        /// Each key's enum name is appended to the resource path, so each gender listed here needs
        /// a matching text asset.
        /// </summary>
        private readonly Dictionary<NPCGenders, List<string>> names = new Dictionary<NPCGenders, List<string>>
        {
            { NPCGenders.Male, new List<string>() },
            { NPCGenders.Female, new List<string>() }
        };

        private readonly List<string> common = new List<string>();

        private NamesContainer()
        {}

        public static NamesContainer Instance
        {
            get
            {
                if (NamesContainer.unique == null)
                {
                    NamesContainer.unique = new NamesContainer();
                }
                return unique;
            }
        }

        public override bool CanBeInitialized
        {
            get
            {
                return true;
            }
        }

        protected override void TryToInitialize()
        {
            TextAsset texts;
            foreach (KeyValuePair<NPCGenders, List<string>> name in names)
            {
                // Concatenating the enum uses its name, so Male loads "Config/Names/Male".
                texts = Resources.Load<TextAsset>(NamesContainer.path + name.Key);
                if (texts == null)
                {
                    throw new ArgumentNullException("Unable to load names: " + name.Key);
                }

                // Splitting on both '\n' and '\r' with RemoveEmptyEntries keeps CRLF line endings
                // from producing blank names.
                name.Value.AddRange(texts.text.Trim().Split(new char[2] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
            }

            texts = Resources.Load<TextAsset>(NamesContainer.path + "Last");
            if (texts == null)
            {
                throw new ArgumentNullException("Unable to load names: Last");
            }

            this.common.AddRange(texts.text.Trim().Split(new char[2] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));

            this.IsInitialized = true;
        }

        public string Generate(NPCGenders gender)
        {
            // Random.Range with integers excludes the upper bound, so indices fall within
            // 0..Count-1; the result is a first name, a space, then a last name.
            return this.names[gender][UnityEngine.Random.Range(0, this.names[gender].Count)] + " " + this.common[UnityEngine.Random.Range(0, this.common.Count)];
        }
    }
}
