/*
 * Exercises the application's start-up work without WPF: the settings persister creating, saving
 * and re-reading settings.xml, the cache cleaner, the update check answered from a canned reply
 * file and a local HTTP server, and the shutdown broadcast through the mediator. Each test
 * instance gets its own random application name, which the constructor sets into the static
 * AppInformation, so every folder derived from it (local app data, temp cache, common download
 * folder) starts fresh. Dispose removes the local app data folder and clears the static reply
 * path.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AbApi.Models;
using AbApi.Models.DataTransferObjects;
using AbCommons.Models;
using AbDefault;
using AbLog;
using AbRegistration.Model.Api;
using Talteto.Gui;
using Talteto.Patterns;
using Talteto.Services;
using Talteto.Settings;
using Talteto.Settings.File;
using Xunit;

namespace Talteto.Tests
{
    /// <summary>The start's non-WPF parts: settings.xml and the update check.</summary>
    public class AppStartTests : IDisposable
    {
        /// <summary>
        /// The random suffix without hyphens makes every path built from the name unique, so tests
        /// don't see each other's settings, cache or downloads.
        /// </summary>
        private readonly string _appName = "TaltetoTest" + Guid.NewGuid().ToString("N");

        public AppStartTests()
        {
            AbstractApplication.AppInformation = new AppInformation { CompanyName = "Obrotia", AppName = _appName };
        }

        public void Dispose()
        {
            // Resolves, through the AppInformation set in the constructor, the folder the settings
            // persister writes into; it is deleted with all its contents.
            var data = AbCommons.Helper.ApplicationPathHelper.GetApplicationLocalAppDataPath(AbstractApplication.AppInformation);
            Directory.Delete(data, true);
            // The update test points this static at its reply file; clearing it keeps that reply
            // from carrying over into other tests in the process.
            AbApiCall.ReplyFilePath = null;
        }

        [Fact]
        public void SettingsAreCreatedOnFirstStartThenSavedAndReadBack()
        {
            ISettingsPersister persister = new TaltetoSettingsPersister(Log.Instance);
            // The first Init under a fresh app name finds no file, so it writes settings.xml with
            // defaults and creates the library folder, which the asserts below check.
            var settings = persister.Init();

            Assert.True(File.Exists(persister.GetSettingsSource()));
            Assert.Equal("settings.xml", Path.GetFileName(persister.GetSettingsSource()));
            Assert.True(settings.IsAutomaticallyFindUpdates);
            Assert.True(Directory.Exists(settings.LibraryPath));

            // The settings screen writes the automatic-update choice under the name of the base settings.
            settings.IsAutomaticUpdateEnabled = false;
            settings.Language = "de";
            settings.TimeoutForSilence = 12;
            settings.ConverterPluginsSettings["mp3"] = "<quality>320</quality>";
            persister.Save(settings);

            // A new persister reads from disk, so the values must have gone through the file
            // rather than stayed in the first instance.
            var read = new TaltetoSettingsPersister(Log.Instance).Init();
            Assert.False(read.IsAutomaticallyFindUpdates);
            Assert.Equal("de", read.Language);
            Assert.Equal(12, read.TimeoutForSilence);
            Assert.Equal("<quality>320</quality>", read.ConverterPluginsSettings["mp3"]);
            Assert.Equal(settings.LibraryPath, read.LibraryPath);
        }

        [Fact]
        public void CacheCleaningDeletesTheRecordingLeftoversOnly()
        {
            // The cache folder under temp holds one file matching the pattern and one that must
            // survive.
            var cache = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), _appName)).FullName;
            var leftover = Path.Combine(cache, "a.rectmp");
            var song = Path.Combine(cache, "song.mp3");
            foreach (var file in new[] { leftover, song })
                File.WriteAllText(file, "x");

            // As ShellViewModel starts it.
            new CacheCleaningService(Log.Instance).CleanCache(cache, new[] { "*.rectmp" });

            Assert.False(File.Exists(leftover));
            Assert.True(File.Exists(song));
            Directory.Delete(cache, true);
        }

        [Fact]
        public void UpdateReplyDownloadsTheSetupAndAnnouncesBothUpdates()
        {
            var setup = new byte[] { 1, 2, 3, 4, 5 };
            // The port is picked by the OS and released at once, so that the HttpListener below
            // can bind it.
            var port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            // Serves exactly one request, the setup download, with the five test bytes and a
            // matching Content-Length.
            Task.Run(() =>
            {
                var context = listener.GetContext();
                context.Response.ContentLength64 = setup.Length;
                context.Response.OutputStream.Write(setup, 0, setup.Length);
                context.Response.Close();
            });

            var reply = Path.GetTempFileName();
            // The canned reply holds a manual-update event carrying only a URL, and a download
            // event for this app name whose URL points at the local listener.
            File.WriteAllText(reply, "{ \"events\": [" +
                "{ \"event\": \"DownloadUpdateManually\", \"data\": { \"url\": \"https://example.org/talteto\" } }," +
                $"{{ \"event\": \"DownloadUpdate\", \"appName\": \"{_appName}\", \"data\": {{ \"url\": \"http://localhost:{port}/files/setup_2.exe\", \"version\": \"2.0\" }} }} ] }}");
            AbApiCall.ReplyFilePath = reply;

            AbApiEventData manual = null;
            var downloaded = new ManualResetEventSlim();
            Mediator.Instance.Register(MediatorToken.ManualUpdateAvailable, data => manual = data as AbApiEventData);
            // The test treats UpdateAvailable as the sign that the download has ended, so it waits
            // on it before reading the file.
            Mediator.Instance.Register(MediatorToken.UpdateAvailable, _ => downloaded.Set());

            // As ShellViewModel.SearchForUpdateAsync builds the call.
            var call = new AbApiCall(Log.Instance, false)
            {
                Settings = new TaltetoRequestSettings(AbApiDefault.DefaultRequestSettings(AbstractApplication.AppInformation, "en", null, DateTime.Now), RegistrationApi.GetUser()),
                ResponseExecution = new TaltetoResponseExecution(AbApiDefault.GetDefaultAbApiEventHandlers())
            };
            call.Call();

            // This is read straight after Call, so the manual event must be raised within Call;
            // the download may run on, and gets up to 20 s.
            Assert.Equal("https://example.org/talteto", (string)manual.Data["url"]);
            Assert.True(downloaded.Wait(TimeSpan.FromSeconds(20)));
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obrotia", _appName, "Download");
            // The setup is saved as setup.exe, not under the file name in the URL, while the
            // resume file below does use the URL's name.
            Assert.Equal(setup, File.ReadAllBytes(Path.Combine(folder, "setup.exe")));
            // The resume state is removed once the download succeeded.
            Assert.False(File.Exists(Path.Combine(folder, "setup_2.exe.xml")));
            listener.Stop();
            // The .. makes this delete the app's folder above Download.
            Directory.Delete(Path.Combine(folder, ".."), true);
            File.Delete(reply);
        }

        /// <summary>
        /// A view model whose Shutdown only counts calls. The test relies on construction alone
        /// subscribing it to ApplicationShutdown through the shared mediator given to the base
        /// constructor.
        /// </summary>
        private class ShutdownProbe : Talteto.ViewModels.Base.TaltetoViewModel
        {
            public int Shutdowns;
            public ShutdownProbe() : base(AbLog.Log.Instance, Talteto.Patterns.Mediator.Instance) { }
            public override void RegisterCustomListeners() { }
            public override void Shutdown() => Shutdowns++;
        }

        /// <summary>
        /// A second, derived type, so the broadcast must reach view models of more than one class.
        /// </summary>
        private class OtherShutdownProbe : ShutdownProbe { }

        [Fact]
        public void ApplicationShutdownRunsTheShutdownOfEveryViewModel()
        {
            var first = new ShutdownProbe();
            var second = new OtherShutdownProbe();

            Mediator.Instance.NotifyColleagues(MediatorToken.ApplicationShutdown);

            // Exactly one call each: a missed or a repeated delivery fails the test.
            Assert.Equal(new[] { 1, 1 }, new[] { first.Shutdowns, second.Shutdowns });
        }

        private static int FreePort()
        {
            // Port 0 lets the OS choose a free loopback port; Stop releases it for the caller.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
