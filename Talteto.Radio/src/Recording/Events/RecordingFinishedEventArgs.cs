/*
 * Carries the outcome of a finished recording to its handlers. The station, duration and file path
 * are fixed by the constructor and cannot be changed from outside. Id and CueSheet stay settable,
 * so a receiver can attach them afterwards.
 */
using Talteto.Radio.Commons.Models;
using Talteto.Radio.Indexing;
using System;

namespace Talteto.Radio.Recording.Events
{
    public class RecordingFinishedEventArgs
    {
        
        private Guid _id;
        private string _recordingFilePath;
        private Station _currentStation;
        private TimeSpan _duration;
        private CueSheet _cueSheet;

        public Guid Id { set => _id = value; get => _id; }
        public string RecordingFilePath { get => _recordingFilePath; private set => _recordingFilePath = value; }
        public Station CurrentStation { get => _currentStation; private set => _currentStation = value; }
        public TimeSpan Duration { get => _duration; private set => _duration = value; }
        /// <summary>
        /// Id is left as Guid.Empty and CueSheet as null until a caller assigns them.
        /// </summary>
        public RecordingFinishedEventArgs(Station currentStation, TimeSpan duration, String recordingFilePath)
        {
            _recordingFilePath = recordingFilePath;
            _currentStation = currentStation;
            _duration = duration;
        }
        public CueSheet CueSheet { get => _cueSheet; set => _cueSheet = value; }
    }
}
