/*
 * Code-behind for the WAV settings view. The converter passed in becomes its DataContext, set
 * before InitializeComponent, so the markup's bindings resolve against it from the start.
 */
using System.Windows.Controls;
using Talteto.Converter.Commons.Interfaces;

namespace Talteto.Converter.Wav
{
#pragma warning disable

    #region using directives

    /// <summary>
    /// WavSongConverterGui
    /// </summary>

    #endregion

    public partial class WavSongConverterGui : UserControl
    {
        #region constructor
        
        public WavSongConverterGui(ISongConverter songConverter)
        {
            this.DataContext = songConverter;
            InitializeComponent();
        }

        #endregion
    }


#pragma warning restore
}
