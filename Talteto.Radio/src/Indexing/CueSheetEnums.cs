using System;
using System.Diagnostics.Contracts;
using System.Security.Permissions;
using System.Security;

namespace Talteto.Radio.Indexing
{
    /*
	 * Flags passed back from the assorted direct adage reading (addrRead) functions.  These tell whether the read
	 * operation failed as a whole or partially, and tell about address overlap possibilities.
	 */
    public enum Flags
    {
        /// <summary>
        /// adageFlagDCP.  If this is set, no further copies are permitted.  If unset, further copies are permitted.
        /// </summary>
        DCP = 0,

        /// <summary>
        /// adageFlagCH4.  Indicates if the message contains 4 channels per sample.  If set, 4 channels per sample. If unset, 2.
        /// </summary>
        CH4 = 1,

        /// <summary>
        /// adageFlagPRE.  Preemphasis.  If set, 50/15us.  If unset, none.
        /// </summary>
        PRE = 2,

        /// <summary>
        /// adageFlagSCMS.  A bit for the Serial Copy Management System.  When set, no SCMS copies.  When unset, no restrictions.
        /// </summary>
        SCMS = 3,

        /// <summary>
        /// adageFlagDATA.  Used instead of adageFlagCH4 when the high bits of the audio are being used for data.  If set, audio data is present.
        /// </summary>
        DATA = 4,

        /// <summary>
        /// adageFlagNONE.  Makes it clear to the caller that there were no flags.  Not a success.
        /// </summary>
        NONE = 5
    }

    /*
	 * Types of things that can be stored in the data set.  These values refer to the adage attribute stored in ADG_TYPE adage data.
	 */
    public enum DataType
    {
        /// <summary>
        /// adageTypeDATAAUDIO.  This is an audio track, like from a normal CD.  These are the channels that the CD player uses to
        /// play music.
        /// </summary>
        AUDIO,

        /// <summary>
        /// adageTypeDATACDG.  Data on the CDG format.
        /// </summary>
        CDG,

        /// <summary>
        /// adageTypeDATAMODE1_2048.  Data track with Yellow Book mode 1, 2048 user bytes/sector.  This isn't often used.
        /// </summary>
        MODE1_2048,

        /// <summary>
        /// adageTypeDATAMODE1_2352.  Data track with Yellow Book mode 1, 2352 user bytes/sector.  This is the most
        /// common mode for data CDs.
        /// </summary>
        MODE1_2352,

        /// <summary>
        /// adageTypeDATAMODE2_2336.  Data track with Yellow Book mode 2, 2336 user bytes/sector.  Not as common as mode 1.
        /// </summary>
        MODE2_2336,

        /// <summary>
        /// adageTypeDATAMODE2_2352.  Data track with Yellow Book mode 2, 2352 user bytes/sector.  Not as common as mode 1.
        /// </summary>
        MODE2_2352,

        /// <summary>
        /// adageTypeDATACDI_2336.  Data track with CD-I mode 2, 2336 user bytes/sector.
        /// </summary>
        CDI_2336,

        /// <summary>
        /// adageTypeDATACDI_2352.  Data track with CD-I mode 2, 2352 user bytes/sector.
        /// </summary>
        CDI_2352
    }

    /*
	 * Types of disc files that can be recorded.  These values refer to the adage attribute stored in the ADG_UFTP adage data.
	 */
    public enum FileType
    {
        /// <summary>
        /// adageFileTypeMS_BINARY.  Microsoft binary type.  Not useful.
        /// </summary>
        BINARY,

        /// <summary>
        /// adageFileTypeMOTOROLA.  Store in Motorola format.
        /// </summary>
        MOTOROLA,

        /// <summary>
        /// adageFileTypeAIFF.  Audio Interchange File Format (AIFF), used by Apple.
        /// </summary>
        AIFF,

        /// <summary>
        /// adageFileTypeWAVE.  Waveform Audio File Format (WAVE)
        /// </summary>
        WAVE,

        /// <summary>
        /// adageFileTypeMP3.  MP3 audio format.
        /// </summary>
        MP3
    };
}
