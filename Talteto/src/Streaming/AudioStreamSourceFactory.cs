/*
 * Builds the six known audio stream sources and picks one of them. GetAllAudioStreamSources
 * creates new instances on every call and sorts them by Order. GetFirstAudioStreamSource builds
 * that list once, keeps it in a static field and returns its first entry.
 * GetNewAudioStreamingSourceBy searches a freshly built list for a matching Id and falls back to
 * the cached first source. It then returns a brand-new object of the chosen type rather than an
 * instance from either list.
 */
using AbLanguage;
using AbLog.Commons.Interfaces;
using Talteto.Streaming.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Talteto.Streaming.Desktop;
using Talteto.Streaming.Web;
using Talteto.Streaming.Web.Spotify;

namespace Talteto.Streaming
{
    public class AudioStreamSourceFactory
    {
        private static List<IAudioStreamingSource> _audioStreamSources;
        public static IAudioStreamingSource CurrentAudioStreamSource { get; set; }
        public static List<IAudioStreamingSource> GetAllAudioStreamSources(IAbLog log, Language languageHelper)
        {
            var audioStreamSources = new List<IAudioStreamingSource>()
            {
                new DefaultStereoMix(Application.Current),
                new SpotifyWeb(Application.Current),
                new DeezerWeb(Application.Current),
                new AmazonWeb(Application.Current),
                new AppleMusic(Application.Current),
                new YoutubeWeb(Application.Current)
            };

            // OrderBy is a stable sort, so equal Order values keep list order: SpotifyWeb and
            // DeezerWeb both have 1, giving Spotify, Deezer, Amazon (3), Apple Music (4), YouTube
            // (200), then the stereo mix (1000).
            return audioStreamSources.OrderBy(p => p.Order).ToList();
        }

        public static IAudioStreamingSource GetFirstAudioStreamSource(IAbLog log, Language languageHelper)
        {
            log?.Info("Catching first audio stream source.");

            // The list is built on first use only; later calls hand out an entry from that same
            // list.
            if (_audioStreamSources == null)
            {
                _audioStreamSources = GetAllAudioStreamSources(log, languageHelper);
            }

            var audioStreamSource = _audioStreamSources.FirstOrDefault();

            if (audioStreamSource != null)
            {
                log?.Info("Found AudioStreamSource as first source: " + audioStreamSource.Name);
            }

            return audioStreamSource;
        }

        public static IAudioStreamingSource GetNewAudioStreamingSourceBy(IAudioStreamingSource _selectedAudioStreamSource, Language languageHelper, IAbLog log)
        {
            // A null selection is passed on as Guid.Empty, and the lookup then falls back to the
            // first source unless some source reports that Id.
            Guid id = Guid.Empty;
            if (_selectedAudioStreamSource != null)
                id = _selectedAudioStreamSource.Id;

            return GetNewAudioStreamingSourceBy(id, languageHelper, log);
        }

        public static IAudioStreamingSource GetNewAudioStreamingSourceBy(Guid Id, Language languageHelper, IAbLog log = null)
        {
            IAudioStreamingSource audioStreamSource = null;
            var audioStreamSources = GetAllAudioStreamSources(log, languageHelper);
            if (audioStreamSources.Count > 0)
            {
                var audioOutput =
                    audioStreamSources.Where(p => p.Id.Equals(Id)).FirstOrDefault();
                if (audioOutput == null)
                {
                    audioStreamSource = GetFirstAudioStreamSource(log, languageHelper);
                }
                else
                {
                    audioStreamSource = audioOutput;
                }

                //get fresh instance
                if (audioStreamSource != null)
                {
                    // Only the type of the chosen source is used: Activator calls its constructor
                    // that takes an Application, so callers always get a new instance that still
                    // needs Init.
                    audioStreamSource = Activator.CreateInstance(audioStreamSource.GetType(), Application.Current) as IAudioStreamingSource;
                }
            }
            else
            {
                log?.Error("No audio sources found!");
                return null;
            }
            return audioStreamSource;
        }
    }
}
