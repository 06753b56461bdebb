using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AbLog;
using NAudio.Wave;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Core.Commons.Data;
using Talteto.Core.Commons.Models;
using Talteto.Core.Library;
using Talteto.Core.Library.Repositories;
using Talteto.Core.Player;
using Talteto.Core.Storage.Factories;
using Talteto.Services;
using Xunit;

namespace Talteto.Tests
{
    /// <summary>
    /// The library's non-WPF parts: database and folder watch, file hash, BASS player, waveform and
    /// cutting.
    /// </summary>
    public class LibraryTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "TaltetoLibrary" + Guid.NewGuid().ToString("N"));

        public LibraryTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string Wav(string name, string lavfiSource, string filter = "")
        {
            var path = Path.Combine(_folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Process.Start("ffmpeg", $"-v error -f lavfi -i {lavfiSource} {filter} -ac 2 -ar 44100 \"{path}\"").WaitForExit();
            return path;
        }

        [Fact]
        public void LibraryDatabaseFollowsTheFolderAndItsChanges()
        {
            var library = Path.Combine(_folder, "library");
            var data = Path.Combine(_folder, "data");
            Directory.CreateDirectory(data);
            var kept = Wav("library/kept.wav", "sine=duration=1");
            var removedLater = Wav("library/removed.wav", "sine=duration=1");
            var database = Path.Combine(data, "music.db");

            // The converters that turn a file into a Song name WPF (their Gui), so none loads under
            // Mono and the scan adds no file here; the songs an earlier scan stored are put into the
            // database instead, one of them for a file that has gone since.
            var storage = StorageServiceFactory.GetStorageServiceInstance(database, -1, false);
            foreach (var path in new[] { kept, removedLater, Path.Combine(library, "gone.wav") })
                storage.Insert("Songs", new Song { FilePath = path });

            var repository = new LiteDbSongRepository(library);
            var manager = new LibraryManager(repository, new List<ISongConverter>(), data, -1, false, Log.Instance, null);
            var scans = new SemaphoreSlim(0);
            repository.OnUpdateEnd += (_, __) => scans.Release();
            // As LibraryViewModel does: a change in the folder reloads the library.
            repository.OnDataSourceUpdated += manager.RefreshAsync;

            string[] StoredFiles() => StorageServiceFactory.GetStorageServiceInstance(database, -1, false).GetAllItems<Song>("Songs")
                .Select(p => Path.GetFileName(p.FilePath)).OrderBy(p => p).ToArray();

            manager.LoadSongsAsync(library);
            Assert.True(scans.Wait(10000));
            Assert.Equal(new[] { "kept.wav", "removed.wav" }, StoredFiles());

            // Each change is seen by the folder watch and rescanned, with the database opened anew.
            File.Copy(kept, Path.Combine(library, "added.wav"));
            Assert.True(scans.Wait(10000));
            File.Delete(removedLater);
            Assert.True(scans.Wait(10000));
            Assert.Equal(new[] { "kept.wav" }, StoredFiles());

            // Once nobody listens, the folder watch's timer raises nothing. (It fires on a pool
            // thread, whose exceptions the test host swallows, so it is called here.)
            repository.OnDataSourceUpdated -= manager.RefreshAsync;
            typeof(LiteDbSongRepository).GetMethod("OnDataSourceUpdatedTimerCallback", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(repository, new object[] { null });
        }

        [Theory]
        [InlineData("", 0x02CC5D05U)]
        [InlineData("abc", 0x32D153FFU)]
        [InlineData("The quick brown fox jumps over the lazy dog", 0xE85EA4DEU)]
        public void FileHashIsXxHash32(string input, uint expected)
        {
            Assert.Equal(expected, xxHash.CalculateHash(Encoding.ASCII.GetBytes(input)));
        }

        [Fact]
        public void PlayerPlaysPausesSeeksAndReportsTheEndOnce()
        {
            var player = new TaltetoBassPlayer();
            var ends = 0;
            player.OnPlaybackStopped += e => Interlocked.Increment(ref ends);
            try
            {
                player.Load(new Song { FilePath = Wav("song.wav", "sine=duration=2") });
                Assert.Equal(2, player.SongLength);

                player.Play(false);
                Thread.Sleep(700);
                // LibraryViewModel pauses with Stop; that is not the song's end.
                player.Stop();
                Thread.Sleep(600);
                Assert.Equal(1, player.SongPosition);
                Assert.Equal(0, ends);

                player.Play(false);
                player.SongPosition = 1;
                Assert.True(SpinWait.SpinUntil(() => ends > 0, 5000));
                Thread.Sleep(600);
                Assert.Equal(2, player.SongPosition);
                Assert.Equal(1, ends);
            }
            finally
            {
                player.Dispose();
            }
        }

        [Fact]
        public async Task WaveformPeaksFollowTheLoudness()
        {
            // One second of tone, then silence up to 88,250 stereo frames: 176,500 samples make blocks
            // of 1,765 for 100 points, an odd count that would split a frame.
            var path = Wav("half.wav", "sine=duration=1", "-af apad=whole_len=88250");

            var peaks = await new WaveformService(Log.Instance).GeneratePeaksAsync(path, 100);

            Assert.Equal(100, peaks.Count);
            Assert.Equal(1f, peaks.Max());
            Assert.All(peaks.Take(45), p => Assert.True(p > 0.9f));
            Assert.All(peaks.Skip(55), p => Assert.Equal(0f, p));
        }

        [Fact]
        public async Task CutKeepsTheAskedRange()
        {
            var source = Wav("long.wav", "sine=duration=3");
            var output = Path.Combine(_folder, "export", "cut.wav");
            var reported = new List<int>();

            var result = await new AudioCuttingService(Log.Instance).CutAudioAsync(source, 0.5, 2.0, output, "Cut", new Progress<int>(reported.Add));

            Assert.Equal(output, result);
            using (var reader = new WaveFileReader(output))
                Assert.InRange(reader.TotalTime.TotalSeconds, 1.45, 1.55);
            Assert.Equal("Cut", TagLib.File.Create(output).Tag.Title);
            await Task.Delay(100);
            Assert.Contains(100, reported);
        }
    }
}
