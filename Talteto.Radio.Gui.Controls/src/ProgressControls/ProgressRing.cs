namespace Talteto.Radio.Gui.Controls.ProgressControls
{
    /// <summary>
    ///     A circular ring control that displays indeterminate progress.
    /// </summary>
    public class ProgressRing :CircularProgressAnimation
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ProgressRing" /> class.
        /// </summary>
        public ProgressRing()
        {
        }      
    }
}
