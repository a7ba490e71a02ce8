/*
 * Exercises ChecksumCheckerModule. A hash added under an identifier, for a string or a file, is
 * checked against new input. The hashes can be exported as JSON into a fresh module, and a
 * repeated or unknown identifier is rejected.
 */
using System;
using Alvario.Modules.ChecksumChecker;
using Xunit;

namespace Game.Tests
{
    public class ChecksumTests
    {
        [Fact]
        public void AddsAndChecksStringChecksums()
        {
            var checker = new ChecksumCheckerModule();
            checker.AddHashForString("greeting", "hello", "SHA256");

            // The stored checksum comes back as uppercase hexadecimal of the SHA256 digest.
            Assert.Equal("2CF24DBA5FB0A30E26E83B2AC5B9E29E1B161E5C1FA7425E73043362938B9824", checker.GetChecksumById("greeting"));
            Assert.True(checker.CheckString("greeting", "hello"));
            // Only the case of the last letter differs, and that is enough to fail the check.
            Assert.False(checker.CheckString("greeting", "hellO"));
        }

        [Fact]
        public void AFileChecksIntactAgainstItsAddedHashAndAChangedCopyDoesNot()
        {
            string file = System.IO.Path.GetTempFileName(), copy = System.IO.Path.GetTempFileName();
            try
            {
                System.IO.File.WriteAllText(file, "saved game");
                System.IO.File.WriteAllText(copy, "saved game!");
                var checker = new ChecksumCheckerModule();
                checker.AddHashForFile("save", file, "SHA256");

                // Both calls pass the added file's path first, not the "save" identifier; only the
                // second argument changes between them.
                Assert.True(checker.CheckFile(file, file));
                Assert.False(checker.CheckFile(file, copy));
            }
            finally
            {
                // GetTempFileName creates both files on disk, so they are deleted here even when
                // an assertion fails.
                System.IO.File.Delete(file);
                System.IO.File.Delete(copy);
            }
        }

        [Fact]
        public void ChecksumsSurviveAJsonRoundTrip()
        {
            var checker = new ChecksumCheckerModule();
            checker.AddHashForString("greeting", "hello", "MD5");

            var restored = new ChecksumCheckerModule();
            restored.InitializeFromJson(checker.JsonRepresentation);

            Assert.True(restored.CheckString("greeting", "hello"));
        }

        [Fact]
        public void DuplicateAndUnknownIdentifiersAreRejected()
        {
            var checker = new ChecksumCheckerModule();
            checker.AddHashForString("greeting", "hello", "SHA1");

            // ThrowsAny accepts any exception type, so these checks fix only that the call fails,
            // not how it fails.
            Assert.ThrowsAny<Exception>(() => checker.AddHashForString("greeting", "other", "SHA1"));
            Assert.ThrowsAny<Exception>(() => checker.CheckString("unknown", "hello"));
        }
    }
}
