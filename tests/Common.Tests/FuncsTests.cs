/*
 * Tests the static helpers in CryptFns, FileFns and ProcessFns against real files in a per-test
 * temporary directory that Dispose deletes. Put writes a named text file there and returns its
 * path. The failure cases expect plain return values rather than exceptions: false for writes,
 * copies, deletes and comparisons, null for text reads, and the type's default for JSON reads.
 */
using Common.Funcs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Common.Tests
{
    public class FuncsTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("common-tests").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private string Put(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void HashesFilesAndText()
        {
            string orig = Put("orig.txt", "hello"), same = Put("same.txt", "hello"), other = Put("other.txt", "hellO");
            // The file hash and the text hash must give the same hex string for the same content,
            // so either can be compared with the other.
            Assert.Equal("5d41402abc4b2a76b9719d911017c592", CryptFns.GetFileMD5(orig));
            Assert.Equal("5d41402abc4b2a76b9719d911017c592", CryptFns.MD5Hash("hello"));
            // Matching goes by content, not name: a single changed letter case makes a mismatch,
            // and a missing file gives false.
            Assert.True(CryptFns.isFileMatched(orig, same));
            Assert.False(CryptFns.isFileMatched(orig, other));
            Assert.False(CryptFns.isFileMatched(Path.Combine(dir, "missing.txt"), same));
        }

        [Fact]
        public void Base64RoundTrip()
        {
            Assert.Equal("aGVsbG8=", CryptFns.Base64Encode("hello"));
            Assert.Equal("hello", CryptFns.Base64Decode("aGVsbG8="));
        }

        [Fact]
        public void EncryptsAndDecrypts()
        {
            string cipher = CryptFns.Encrypt("hello");
            Assert.NotEqual("hello", cipher);
            // The cipher of "hello" holds a '+', so the next check proves Decrypt also accepts it
            // after each '+' has become a space.
            Assert.Contains("+", cipher);
            Assert.Equal("hello", CryptFns.Decrypt(cipher));
            Assert.Equal("hello", CryptFns.Decrypt(cipher.Replace("+", " ")));
            // Null in gives null out, not an exception.
            Assert.Null(CryptFns.Decrypt(null));
        }

        [Fact]
        public void WritesAndReadsTextAndJson()
        {
            // missing lies in a subfolder that is never created, so every write and read on it
            // fails.
            string text = Path.Combine(dir, "a.txt"), json = Path.Combine(dir, "a.json"), missing = Path.Combine(dir, "no", "a.txt");
            Assert.True(FileFns.WriteFileString(text, "héllo"));
            Assert.Equal("héllo", FileFns.ReadFileString(text));
            Assert.True(FileFns.WriteFileJson(json, new Dictionary<string, int> { ["x"] = 3 }));
            Assert.Equal(3, FileFns.ReadFileJson<Dictionary<string, int>>(json)["x"]);

            Assert.False(FileFns.WriteFileString(missing, "x"));
            Assert.False(FileFns.WriteFileJson(missing, 1));
            Assert.Null(FileFns.ReadFileString(missing));
            // A failed JSON read gives default(T), which is 0 for int.
            Assert.Equal(0, FileFns.ReadFileJson<int>(missing));
        }

        [Fact]
        public void DeletesCopiesAndRemovesByPrefix()
        {
            string src = Put("patch_1.rar", "one"), keep = Put("keep.txt", "k"), copy = Path.Combine(dir, "copy.txt");
            Put("patch_2.rar", "two");
            Assert.True(FileFns.CopyFile(src, copy));
            Assert.Equal("one", File.ReadAllText(copy));
            Assert.False(FileFns.CopyFile(Path.Combine(dir, "missing"), copy));

            // Only files whose names start with "patch_" go; Order sorts the listing so the check
            // does not depend on file system order.
            FileFns.DirectoryRemoveFiles(dir, "patch_");
            Assert.Equal(new[] { copy, keep }, Directory.GetFiles(dir).Order());

            Assert.True(FileFns.DeleteFile(copy));
            Assert.False(FileFns.DeleteFile(copy));
        }

        [Fact]
        public void BugLogIsReadOnceAndCleared()
        {
            Assert.True(FileFns.GetExecutingDirectory().Exists);
            // Empties anything left from an earlier run, so the log starts empty.
            FileFns.ProcessBugLog();
            FileFns.WriteBugLog("first;");
            FileFns.WriteBugLog("second");
            // Writes are appended with no separator added, and a read returns the text and clears
            // it, so the next read gives an empty string.
            Assert.Equal("first;second", FileFns.ProcessBugLog());
            Assert.Equal("", FileFns.ProcessBugLog());
        }

        [Fact]
        public void SpawnsAndFindsProcess()
        {
            // Taking the process id into the name keeps concurrent test runs from seeing each
            // other's processes.
            string name = "spawn" + Environment.ProcessId % 100000;
            string exe = Path.Combine(dir, name);
            // A copy of /bin/sleep under that name gives the process a name no other process uses;
            // this needs a Unix system with /bin/sleep.
            File.Copy("/bin/sleep", exe);
            Assert.False(ProcessFns.isProcessRunning(name));
            ProcessFns.SpawnProcess(exe, "30");
            // Gives the new process time to start before it is looked up.
            Thread.Sleep(300);
            Assert.True(ProcessFns.isProcessRunning(name));
            // Ends the 30-second sleep so it does not outlive the test.
            foreach (var p in System.Diagnostics.Process.GetProcessesByName(name)) p.Kill();
        }
    }
}
