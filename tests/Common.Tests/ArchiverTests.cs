/*
 * Runs the archive helpers against the unrar program built next to the test assembly, using the
 * sample archives in its data folder. Each test gets its own temporary directory, which Dispose
 * deletes. Extract records every state event in order and keeps only the last progress event, so
 * each test can check both the event sequence and how the run ended. The constructor resets the
 * static rar_exec_path, because some tests point it at a path where no program exists.
 */
using Common.Archiver;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using static Common.Archiver.ExtractWorker;

namespace Common.Tests
{
    // ExtractCMDHelper.rar_exec_path is static: the archive tests stay in this one class, which xunit runs in sequence.
    public class ArchiverTests : IDisposable
    {
        private static readonly string data = Path.Combine(AppContext.BaseDirectory, "data");
        private readonly string dir = Directory.CreateTempSubdirectory("common-tests").FullName;
        /// <summary>
        /// Every ExtractStateUpdated value, in the order raised, so tests can check the whole
        /// sequence and not only the final State.
        /// </summary>
        private readonly List<ExtractResult> states = new List<ExtractResult>();
        private ExtractProgressEventArgs last;

        public ArchiverTests()
        {
            // xunit builds a new instance per test, so this restores a working path even when an
            // earlier test left it pointing at a missing program.
            ExtractCMDHelper.rar_exec_path = Path.Combine(AppContext.BaseDirectory, "unrar");
        }

        public void Dispose() => Directory.Delete(dir, true);

        private ExtractWorker Extract(string archive)
        {
            var worker = new ExtractWorker(archive, Path.Combine(dir, "out"));
            // Handlers are attached before Execute so no event from the run is missed.
            Assert.Equal(ExtractResult.INIT, worker.State);
            worker.ExtractStateUpdated += (s, e) => states.Add(e.state);
            worker.ExtractProgressUpdated += (s, e) => last = e;
            worker.Execute();
            return worker;
        }

        [Fact]
        public void ListsAndCounts()
        {
            // Names come out in the order the list command prints them, with paths inside the
            // archive written using forward slashes.
            Assert.Equal(new[] { "readme.txt", "data/game.cfg" }, ExtractCMDHelper.List(Path.Combine(data, "patch.rar")));
            Assert.Equal(2, ExtractCMDHelper.Count(Path.Combine(data, "patch.rar")));
            // A second volume counts only the files it holds itself: one here, not the two of the
            // whole set.
            Assert.Equal(1, ExtractCMDHelper.Count(Path.Combine(data, "update.part2.rar")));
        }

        [Fact]
        public void ListAndCountCheckTheirInput()
        {
            string notRar = Path.Combine(dir, "patch.zip");
            File.Copy(Path.Combine(data, "patch.rar"), notRar);
            foreach (Func<string, object> job in new Func<string, object>[] { p => ExtractCMDHelper.List(p), p => ExtractCMDHelper.Count(p) })
            {
                // The copy at notRar holds real RAR bytes, so INVALID_RAR for it comes from the
                // .zip name and not from the content.
                Assert.Equal("INVALID_PATH", Assert.Throws<Exception>(() => job(Path.Combine(dir, "missing.rar"))).Message);
                Assert.Equal("INVALID_RAR", Assert.Throws<Exception>(() => job(notRar)).Message);
                // A program path inside the temp directory, where nothing exists; it is restored
                // within the loop so the second job starts from a working path.
                ExtractCMDHelper.rar_exec_path = Path.Combine(dir, "unrar");
                Assert.Equal("NOT_FOUND_SERVICE", Assert.Throws<Exception>(() => job(Path.Combine(data, "patch.rar"))).Message);
                ExtractCMDHelper.rar_exec_path = Path.Combine(AppContext.BaseDirectory, "unrar");
            }
        }

        [Fact]
        public void ExtractsPlainArchiveWithProgress()
        {
            Assert.Equal(ExtractResult.SUCCESS, Extract(Path.Combine(data, "patch.rar")).State);
            Assert.Equal("hello", File.ReadAllText(Path.Combine(dir, "out", "readme.txt")));
            Assert.Equal("level=1", File.ReadAllText(Path.Combine(dir, "out", "data", "game.cfg")));
            Assert.Equal(new[] { ExtractResult.EXTRACTING, ExtractResult.SUCCESS }, states);
            // The closing progress event carries "OK!" as its file name, with index equal to
            // total: 2 of 2, 100 percent.
            Assert.Equal(("OK!", 2, 2, 100d), (last.current_file, last.current_idx, last.total, last.percent));
        }

        [Fact]
        public void ExtractsMultiVolumeArchive()
        {
            // Only the first volume is passed in; b.txt can only appear if the files held by the
            // next volume are extracted as well.
            Extract(Path.Combine(data, "update.part1.rar"));
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(dir, "out", "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(dir, "out", "b.txt")));
            Assert.Equal(2, last.total);
            Assert.Equal(ExtractResult.SUCCESS, states[^1]);
        }

        [Fact]
        public void FailedExtractionEndsInError()
        {
            // A missing archive gives ERROR alone, with no EXTRACTING state before it.
            Assert.Equal(ExtractResult.ERROR, Extract(Path.Combine(dir, "missing.rar")).State);
            Assert.Equal(new[] { ExtractResult.ERROR }, states);

            string truncated = Path.Combine(dir, "truncated.rar");
            File.WriteAllBytes(truncated, File.ReadAllBytes(Path.Combine(data, "patch.rar"))[..100]);
            Assert.Equal(ExtractResult.ERROR, Extract(truncated).State);

            // Not restored here, since the constructor resets the path for the next test.
            ExtractCMDHelper.rar_exec_path = Path.Combine(dir, "unrar");
            Assert.Equal(ExtractResult.ERROR, Extract(Path.Combine(data, "patch.rar")).State);
        }
    }
}
