/*
 * Code-behind for the AAC settings view; it binds the XAML to the passed converter by setting it
 * as DataContext before InitializeComponent runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Talteto.Converter.Commons.Models;
using Talteto.Converter.Commons.Interfaces;

namespace Talteto.Converter.Aac
{
    /// <summary>
    /// Interaktionslogik für AacSongConverterGui.xaml
    /// </summary>
    public partial class AacSongConverterGui : UserControl
    {
        public AacSongConverterGui(ISongConverter songConverter)
        {
            this.DataContext = songConverter;
            InitializeComponent();
        }
    }
}
