using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.Models;
using Talteto.Core.Recording;
using Talteto.Streaming.Commons.Listener;
using Talteto.Streaming.Web;
using Xunit;

namespace Talteto.Tests
{
    /// <summary>
    /// The browser-extension listener and the recorder over the WASAPI loopback stand-in, which
    /// plays the WAV named by TALTETO_LOOPBACK_WAV.
    /// </summary>
    public class RecordingTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "TaltetoRecording" + Guid.NewGuid().ToString("N"));

        public RecordingTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TALTETO_LOOPBACK_WAV", null);
            Directory.Delete(_folder, true);
        }

        /// <summary>Runs what is posted to it one after another on the thread that drains it.</summary>
        private sealed class UiThreadContext : SynchronizationContext
        {
            public readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
            public override void Post(SendOrPostCallback d, object state) => Queue.Add(() => d(state));
        }

        private static string Track(string title, int position) =>
            "{\"SongTitle\":\"" + title + "\",\"SongArtist\":\"Artist\",\"SongAlbum\":\"Album\",\"IsPlaying\":true," +
            "\"PlaybackPosition\":" + position + ",\"PlaybackDuration\":200}";

        private static Task<string> Post(string json) => new WebClient().UploadStringTaskAsync("http://localhost:60023/", json);

        [Fact]
        public async Task PostedTracksStartUpdateAndStopSongsAndTheRecordedSongIsALoopbackWav()
        {
            var sine = Path.Combine(_folder, "sine.wav");
            Process.Start("ffmpeg", $"-v error -f lavfi -i sine=frequency=440:duration=20 -ac 2 -ar 44100 \"{sine}\"").WaitForExit();
            Environment.SetEnvironmentVariable("TALTETO_LOOPBACK_WAV", sine);

            // SpotifyWeb's constructor names WPF's Application, which Mono lacks, so the source is
            // made without it; Init sets what the constructor would.
            var source = (SpotifyWeb)FormatterServices.GetUninitializedObject(typeof(SpotifyWeb));
            // The program gives web sources the StereomixBassRecorder, whose song stop reads
            // App.IsWebsiteVersion (WPF); this recorder differs only in that stop.
            var recorder = new UserControlledBassRecorder(source, _folder, _folder);

            var events = new List<string>();
            var converted = new List<Song>();
            Song lastStarted = null;
            var connected = new TaskCompletionSource<bool>();
            recorder.OnSongStarted += song => { events.Add("started " + song.Title); lastStarted = song; };
            recorder.OnSongDataUpdated += e => events.Add("updated " + e.Song.Title + " at " + e.Song.PlaybackPosition);
            recorder.OnSongStopped += song => events.Add("stopped " + song.Title);
            recorder.OnConvertSong += e => converted.Add(e.Song);
            recorder.OnStreamIsConnected += () => connected.TrySetResult(true);
            // As HomeViewModel does once the extension has reported the first track.
            recorder.OnAudioSourceIsReady += () => recorder.Connect(null, RecordingMode.Single);
            // As on the program's UI thread, the readiness check reports back to the preparing
            // thread; a second prepare while the first still waits for the extension takes its place.
            var prepared = new ManualResetEventSlim();
            var ui = new UiThreadContext();
            new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(ui);
                recorder.PrepareForConnection();
                recorder.PrepareForConnection();
                prepared.Set();
                foreach (var work in ui.Queue.GetConsumingEnumerable()) work();
            }).Start();
            try
            {
                Assert.True(prepared.Wait(5000));

                Assert.Equal("Thanks", await Post(Track("A", 10)));
                Assert.Same(connected.Task, await Task.WhenAny(connected.Task, Task.Delay(10000)));
                Assert.True(source.IsTaltetoReady);
                Assert.Empty(events);

                Assert.Equal("Thanks!", await Post(Track("A", 10)));
                Assert.Equal("Thanks!", await Post(Track("A", 11)));
                recorder.StartRecording();
                await Task.Delay(300);
                await Post(Track("B", 0));
                await Task.Delay(1500);
                recorder.StopRecording();

                Assert.Equal(new[] { "started A", "updated A at 11", "started A", "stopped A", "started B" }, events);
                Assert.Equal("A", Assert.Single(converted).Title);

                // Song B was written from its start until the user's stop: 32-bit float stereo at
                // 44100 Hz at real-time pace, carrying the sine (amplitude 1/8, -3 dB on each of
                // the two channels).
                Assert.Equal(_folder, Path.GetDirectoryName(lastStarted.FilePath));
                Assert.EndsWith(".rectmp", lastStarted.FilePath);
                using (var reader = new BinaryReader(File.OpenRead(lastStarted.FilePath)))
                {
                    reader.BaseStream.Position = 20;
                    Assert.Equal(3, reader.ReadInt16());
                    Assert.Equal(2, reader.ReadInt16());
                    Assert.Equal(44100, reader.ReadInt32());
                    reader.BaseStream.Position = 54;
                    int dataSize = reader.ReadInt32();
                    Assert.Equal(reader.BaseStream.Length - 58, dataSize);
                    Assert.InRange(dataSize / (44100 * 8.0), 1.0, 2.5);

                    float peak = 0;
                    for (int i = 0; i < dataSize / 4; i++) peak = Math.Max(peak, Math.Abs(reader.ReadSingle()));
                    Assert.InRange(peak, 0.08f, 0.1f);
                }
            }
            finally
            {
                recorder.Disconnect();
                ui.Queue.CompleteAdding();
            }
            // Disconnecting frees the port.
            await Assert.ThrowsAnyAsync<WebException>(() => Post(Track("C", 0)));
        }

        [Fact]
        public void ListenerAnswersAndRefusesASecondServerOnItsPort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string prefix = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();

            var server = new WebServer(request => "first", null, prefix);
            try
            {
                server.Run();
                Assert.Throws<HttpListenerException>(() => new WebServer(request => "second", null, prefix));
                Assert.Equal("first", new WebClient().DownloadString(prefix));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
