/*
 * Code-behind for the MP3 settings view. The converter passed in becomes its DataContext, set
 * before InitializeComponent, so the markup's bindings resolve against it from the start.
 */
using System.Windows.Controls;
using Talteto.Converter.Commons.Interfaces;

namespace Talteto.Converter.Mp3
{
#pragma warning disable

    #region using directives

    /// <summary>
    /// Mp3SongConverterGui
    /// </summary>

    #endregion

    public partial class Mp3SongConverterGui : UserControl
    {
        #region constructor

        public Mp3SongConverterGui(ISongConverter songConverter)
        {
            this.DataContext = songConverter;
            InitializeComponent();
        }

        #endregion
    }

#pragma warning restore
}
