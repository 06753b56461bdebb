/*
 * Drives the conversion pieces that run without WPF against a real ffmpeg: the console wrappers
 * and their output parser, EBU R128 loudness normalization, the conversion queue, tag writing and
 * file naming. Test audio is made by calling /usr/bin/ffmpeg directly, and results are measured
 * the same way, independently of the code under test. Each test instance works in its own random
 * temp folder, which the constructor creates and Dispose deletes with its contents.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using AbDefault;
using AbLanguage;
using Mp3Lib;
using TagLib;
using Talteto.Converter;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Converter.Commons.Naming;
using Talteto.Core.Commons.Models;
using Talteto.Core.Normalization.EbuR128;
using Talteto.Ffmpeg.ffmpeg3;
using Xunit;

namespace Talteto.Tests
{
    /// <summary>
    /// Conversion and normalization through the classes that load under Mono: ffmpeg beside the
    /// program (Debian's, linked by the build), loudness normalization, tags, file naming, the queue.
    /// The converters themselves (ISongConverter.Gui is a UserControl) need WPF.
    /// </summary>
    public class ConversionTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "TaltetoConversion" + Guid.NewGuid().ToString("N"));

        public ConversionTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>Runs /usr/bin/ffmpeg for test data and for checks independent of the code; returns its log.</summary>
        private static string Ffmpeg(string arguments)
        {
            // ffmpeg writes its log to standard error, so only that stream is redirected; the two
            // flags keep the banner and the running statistics out of it.
            var info = new ProcessStartInfo("/usr/bin/ffmpeg", "-hide_banner -nostats " + arguments) { UseShellExecute = false, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                // Reading to the end before WaitForExit keeps ffmpeg from blocking on a full pipe;
                // the exit code is ignored and only the log is returned.
                string log = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return log;
            }
        }

        /// <summary>A 3 s stereo sine in WAV format, as the recorder writes it.</summary>
        private string MakeWav(string name, double volume)
        {
            string path = Path.Combine(_dir, name);
            // Invariant culture writes the volume as 0.05, not 0,05, under a comma-decimal
            // culture; volume scales the amplitude, so 0.05 yields a quiet file for the
            // normalization tests.
            Ffmpeg($"-f lavfi -i sine=frequency=440:duration=3 -af volume={volume.ToString(CultureInfo.InvariantCulture)} -ac 2 -f wav \"{path}\"");
            return path;
        }

        private static double IntegratedLoudness(string path)
        {
            // The ebur128 filter prints a running I: value for each measurement and then a
            // summary, so the last match is the integrated loudness; for example, I: -16.1 LUFS
            // gives -16.1.
            var matches = Regex.Matches(Ffmpeg($"-i \"{path}\" -af ebur128 -f null -"), @"I:\s+(-?[\d.]+) LUFS");
            return double.Parse(matches[matches.Count - 1].Groups[1].Value, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void FfmpegRunsBesideTheProgramAndItsOutputIsParsed()
        {
            string wav = MakeWav("song.wav", 1);
            var ffmpeg = new FfmpegConsoleWrapper(null);
            var parser = new FfmpegOutputParser();
            var lines = new List<string>();
            ffmpeg.OnErrorDataReceived += (s, e) => lines.Add(e.Data);

            Assert.True(ffmpeg.IsFfmpegExeAvailable());
            Assert.True(ffmpeg.Call($"-i \"{wav}\" -f null -"));

            // The Duration header line gives the full 3 s. The last periodic progress line also
            // carries that duration, but its position may stop short of the end, hence only more
            // than 2 s is required.
            Assert.Equal(TimeSpan.FromSeconds(3), parser.GetDurationFrom(lines.First(l => parser.GetLineType(l) == FfmpegLineTypes.Duration)));
            var progress = parser.GetProgressInformation(lines.Last(l => parser.GetLineType(l) == FfmpegLineTypes.Progress), FfmpegLineTypes.Progress);
            Assert.Equal(TimeSpan.FromSeconds(3), progress.Duration);
            Assert.True(progress.Position > TimeSpan.FromSeconds(2));
            // There is exactly one Finish line, and its position is the full length.
            var finish = parser.GetProgressInformation(lines.Single(l => parser.GetLineType(l) == FfmpegLineTypes.Finish), FfmpegLineTypes.Finish);
            Assert.Equal(TimeSpan.FromSeconds(3), finish.Position);

            // A run that fails ends with false, not with an exception.
            Assert.False(ffmpeg.Call($"-i \"{Path.Combine(_dir, "missing.wav")}\" -f null -"));
            // A relative path is found in the given working directory, by ffprobe too.
            Assert.True(ffmpeg.Call("-i song.wav -f null -", _dir));
            var probe = new FFprobeConsoleWrapper(null);
            var probed = new List<string>();
            probe.OnOutputDataReceived += (s, e) => probed.Add(e.Data);
            probe.Call("-v quiet -print_format json -show_streams song.wav", _dir);
            Assert.Contains(probed, l => l.Contains("\"channels\": 2"));

            // Without the executables the calls end at once instead of waiting for output.
            typeof(FfmpegConsoleWrapper).GetField("_ffmpegPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ffmpeg, Path.Combine(_dir, "ffmpeg.exe"));
            typeof(FFprobeConsoleWrapper).GetField("_ffprobePath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(probe, Path.Combine(_dir, "ffprobe.exe"));
            // Each call runs on a task with a 10 s limit, so a call that waits for output forever
            // fails the test instead of blocking the run.
            Assert.True(System.Threading.Tasks.Task.Run(() => Assert.False(ffmpeg.Call("-version"))).Wait(10000));
            Assert.True(System.Threading.Tasks.Task.Run(() => probe.Call("-version")).Wait(10000));
        }

        [Fact]
        public void NormalizationMeasuresTheWavAndRewritesItAtTheTargetLoudness()
        {
            // Volume 0.05 makes the sine far quieter than the -16 target, so normalization has to
            // raise it.
            string wav = MakeWav("quiet.wav", 0.05);
            var normalization = new EbuR128Normalization(null);
            var events = new List<string>();
            var progress = new List<long>();
            normalization.OnSongNormalizationStarted += i => events.Add("started");
            normalization.OnSongNormalizationProgress += a => progress.Add(a.Value);
            normalization.OnSongNormalizationFinished += i => events.Add("finished");

            Assert.True(normalization.IsFfmpegExeAvailable());
            // The first of the three targets, -16, is the integrated loudness the result is
            // measured against below; the next test probes the bounds of all three.
            normalization.Normalize(new Song { FilePath = wav }, Guid.NewGuid(), -16d, 7d, -1d);

            Assert.Equal(new[] { "started", "finished" }, events);
            // Progress is reported as a percentage and reaches 100.
            Assert.Equal(100, progress.Max());
            Assert.InRange(IntegratedLoudness(wav), -17, -15);
            // The file is rewritten in place as 16-bit stereo at 44.1 kHz, and no temporary file
            // is left beside it.
            Assert.Contains("44100 Hz, stereo, s16", Ffmpeg($"-i \"{wav}\""));
            Assert.Single(Directory.GetFiles(_dir));
        }

        [Fact]
        public void NormalizationChecksItsTargetsAndLeavesAFileItCannotReadAsItIs()
        {
            string path = Path.Combine(_dir, "not-audio.wav");
            System.IO.File.WriteAllText(path, "no audio");
            var song = new Song { FilePath = path };
            var normalization = new EbuR128Normalization(null);
            int finished = 0;
            normalization.OnSongNormalizationFinished += i => finished++;

            // Each target lies just beyond its bound: -4.9 above the first, 20.1 above the second
            // and 0.1 above the third. The check throws before any work starts, so no finished
            // event fires.
            Assert.Throws<ArgumentOutOfRangeException>(() => normalization.Normalize(song, Guid.NewGuid(), -4.9d));
            Assert.Throws<ArgumentOutOfRangeException>(() => normalization.Normalize(song, Guid.NewGuid(), -24d, 20.1d));
            Assert.Throws<ArgumentOutOfRangeException>(() => normalization.Normalize(song, Guid.NewGuid(), -24d, 7d, 0.1d));
            Assert.Equal(0, finished);

            // The bounds themselves are allowed; the probe fails, so nothing is rewritten.
            normalization.Normalize(song, Guid.NewGuid(), -70d, 1d, -9d);
            // The finished event still fires once when the probe fails, and the file's text stays
            // untouched.
            Assert.Equal(1, finished);
            Assert.Equal("no audio", System.IO.File.ReadAllText(path));
        }

        [Fact]
        public void QueueNormalizesASongBeforeItsConversionAndReportsAConversionThatCannotStart()
        {
            string wav = MakeWav("recorded.rectmp", 0.05);
            // NormalizeSongs makes the queue normalize each song before handing it to a converter.
            var queue = new SongConversionQueue(null) { NormalizeSongs = true };
            var events = new List<string>();
            var failed = new ManualResetEventSlim();
            Guid failedId = Guid.Empty;
            queue.OnNormalizationStarted += i => events.Add("normalization started");
            queue.OnNormalizationFinished += i => events.Add("normalization finished");
            // The failure arrives asynchronously after Start, so the handler stores the id and
            // releases the wait.
            queue.OnConversionFailed += (id, s, e) =>
            {
                failedId = id;
                failed.Set();
            };
            queue.Start();

            // Without a converter (the add-ons need WPF) the song is normalized, then reported as failed.
            Guid queued = queue.Add(new Song { FilePath = wav }, (ISongConverter)null, null);
            Assert.True(failed.Wait(60000));
            queue.Stop();

            Assert.Equal(queued, failedId);
            Assert.Equal(new[] { "normalization started", "normalization finished" }, events);
            // No target was set on the queue, yet the result lands within 1 LU of -24.
            Assert.InRange(IntegratedLoudness(wav), -25, -23);
        }

        [Theory]
        [InlineData("mp3", "libmp3lame", true)]
        [InlineData("flac", "flac", false)]
        [InlineData("wav", "pcm_s16le", false)]
        public void TagsAreWrittenInTheFormatsOwnTagAndReadBack(string extension, string codec, bool id3V1)
        {
            string path = Path.Combine(_dir, "song." + extension);
            // Each case builds a one-second file with the encoder that ffmpeg uses for that
            // container.
            Ffmpeg($"-f lavfi -i sine=duration=1 -c:a {codec} \"{path}\"");

            // As the converters call it: cover replaced, other tags cleared, ID3v1 for MP3 only.
            new MusicFile(path).Save("AC/DC", "Title", "Album", string.Empty, 7, null, new Bitmap(4, 4), true, true, id3V1);

            var file = new MusicFile(path);
            // The slash in AC/DC stays in the tag, unlike in file names; the track number reads
            // back as a nullable short.
            Assert.Equal(new object[] { "AC/DC", "Title", "Album", (short?)7 }, new object[] { file.Artist, file.Title, file.Album, file.TrackNum });
            Assert.Equal(new Size(4, 4), file.Picture.Size);
            // TagLib reports the tag types actually on disk, so an ID3v1 tag is required for MP3
            // and must be absent for FLAC and WAV.
            Assert.Equal(id3V1, TagLib.File.Create(path).TagTypesOnDisk.HasFlag(TagTypes.Id3v1));
            // ffmpeg still decodes the file and finds the tags where players look for them.
            string log = Ffmpeg($"-i \"{path}\" -map 0:a -f null -");
            // The match ignores case because each container spells the title key its own way.
            Assert.Matches(new Regex(@"title\s+: Title", RegexOptions.IgnoreCase), log);
            // Any decoder complaint about the tagged file fails the case.
            Assert.DoesNotMatch(new Regex("error|invalid", RegexOptions.IgnoreCase), log);
        }

        [Fact]
        public void FileNameFollowsTheSchemeAndDropsCharactersAPathRefuses()
        {
            // The naming falls back to localized words such as Unknown Album, which need a
            // language helper; an existing helper is kept.
            AbstractApplication.Language = AbstractApplication.Language ?? LanguageHelper.Instance;
            var naming = new TaltetoFileNaming();
            var song = new Song { Artist = "AC/DC", Title = "Live: \"Hells Bells\"?", Album = " ", TrackNumber = 7 };

            // Tracing scheme 8: track 7 is padded to 007, the slash is dropped from AC/DC, the
            // blank album becomes Unknown Album, and the colon, quotes and question mark are
            // dropped from the title.
            string name = naming.GenerateFileName(NamingSchemeFactory.GetNamingSchemeById(8), song);
            Assert.Equal("007. ACDC - Unknown Album - Live Hells Bells", name);
            // Creating the file shows that the name is accepted as a path.
            System.IO.File.WriteAllText(Path.Combine(_dir, name + ".mp3"), string.Empty);

            song.Title = "???";
            song.TrackNumber = 0;
            // With all three question marks dropped the title is empty, so it becomes Unknown
            // Title.
            Assert.Equal("Unknown Title - ACDC", naming.GenerateFileName(NamingSchemeFactory.GetNamingSchemeById(9), song));

            // A language change refills the list that the settings screen already holds.
            var schemes = NamingSchemeFactory.NamingSchemes;
            NamingSchemeFactory.Refresh();
            // The list fetched before Refresh still holds all 12 schemes afterwards.
            Assert.Equal(12, schemes.Count);
        }
    }
}
