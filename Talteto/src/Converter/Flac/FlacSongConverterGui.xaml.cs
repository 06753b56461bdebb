/*
 * Code-behind for the FLAC settings view. The converter passed in becomes its DataContext, set
 * before InitializeComponent, so the markup's bindings resolve against it from the start.
 */
using System.Windows.Controls;
using Talteto.Converter.Commons.Interfaces;

namespace Talteto.Converter.Flac
{
#pragma warning disable

    #region using directives

    /// <summary>
    /// FlacSongConverterGui
    /// </summary>

    #endregion

    public partial class FlacSongConverterGui : UserControl
    {
        #region constructor

        public FlacSongConverterGui(ISongConverter songConverter)
        {
            this.DataContext = songConverter;
            InitializeComponent();
        }

        #endregion
    }


#pragma warning restore
}
