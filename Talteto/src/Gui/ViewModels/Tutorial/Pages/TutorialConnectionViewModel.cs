/*
 * Builds the list of audio sources shown on the tutorial's connection page and preselects one
 * based on the caller's choice. The constructor fills both bound properties on a background task,
 * so they are set from that task after construction returns. The third entry comes from
 * GetDefaultAudioOutput, which also stores the default playback device in a field.
 */
using System.Collections.Generic;
using AbCommons.Commands;
using AbCommons.Extensions;
using AbCommons.ViewModels;
using Talteto.Gui.Patterns;
using System.Threading.Tasks;
using Talteto.Core.Commons.Interfaces;
using Talteto.Core.Commons.Models;
using Talteto.Gui.Helpers;
using Ookii.Dialogs.Wpf;
using CSCore.CoreAudioAPI;
using System.Windows;

namespace Talteto.Gui.ViewModels.Tutorial.Pages
{
    public class TutorialConnectionViewModel : BaseViewModel
    {
        /// <summary>
        /// The choices are always in this order: Spotify, Google Play Music, then the default
        /// output name. The index-based selection in the constructor relies on this order.
        /// </summary>
        private List<string> _audioStreamSources;
        private string _selectedAudioStreamSource;
        private MMDevice defaultDevice;

        public List<string> AudioStreamSources
        {
            get { return _audioStreamSources; }
            set
            {
                _audioStreamSources = value;
                InvokePropertyChanged();
            }
        }
        public string SelectedAudioStreamSource
        {
            get { return _selectedAudioStreamSource; }
            set
            {
                _selectedAudioStreamSource = value;
                InvokePropertyChanged();
            }
        }

        public TutorialConnectionViewModel(string selectedSource)
        {
            Task.Factory.StartNew(() =>
                {
                    // set availabe sources
                    AudioStreamSources = new List<string>()
                            {
                                "Spotify",
                                "Google Play Music",
                                GetDefaultAudioOutput()
                            };

                    // An unknown name falls back to index 0, which is Spotify. "Stereomix" maps to
                    // index 2, whatever device name sits there. Example: "Google Play Music" gives
                    // IndexOf 1, while "Foo" gives -1 and is reset to 0.
                    int ind = 0;
                    // select default source, or spotify
                    if (selectedSource != "Stereomix")
                    {
                        ind = AudioStreamSources.IndexOf(selectedSource);
                        if (ind < 0)
                        {
                            ind = 0;
                        }
                    }
                    else
                    {
                        ind = 2;
                    }

                    SelectedAudioStreamSource = AudioStreamSources[ind];
                }
            );
        }

        /// <summary>
        /// Returns the friendly name of the default render endpoint for the multimedia role. If the
        /// enumerator returns null, it returns "Stereomix" instead, which is the same name the
        /// constructor maps to index 2.
        /// </summary>
        private string GetDefaultAudioOutput()
        {
            defaultDevice = MMDeviceEnumerator.DefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            if (defaultDevice != null) {
                return defaultDevice.FriendlyName;
            }
            return "Stereomix";
        }
    }
}
