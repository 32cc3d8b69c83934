namespace DesktopScreenshot
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Threading;

    /// <summary>
    /// 截屏主界面
    /// </summary>
    public partial class ScreenshotWindow : Window
    {
        /// <summary>
        /// The wait time.
        /// </summary>
        private const int WaitTime = 200;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenshotWindow"/> class.
        /// </summary>
        public ScreenshotWindow()
        {
            this.InitializeComponent();
        }

        #region Private Methods

        /// <summary>
        /// The close button_ on click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The rectangle screen shot button_ on click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void RectangleScreenShotButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Hide the toolbar and wait 200 ms so it is off the screen before the capture window
            // is built. RectangleScreenshotWindow takes its desktop snapshot in its constructor.
            // The sleep blocks the UI thread.
            this.Hide();
            Thread.Sleep(WaitTime);
            new RectangleScreenshotWindow().EnsureShowModalDialog();
            // ShowDialog blocks, so the toolbar returns only after the capture window closes.
            this.Show();
        }

        /// <summary>
        /// The free screen shot button_ on click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void FreeScreenShotButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.Hide();
            Thread.Sleep(WaitTime);
            new FreeScreenshotWindow().EnsureShowModalDialog();
            this.Show();
        }

        /// <summary>
        /// The screenshot window mouse move.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ScreenShotWindow_OnMouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is called only while the left button is down, because WPF throws otherwise.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        #endregion
    }

    // A helper class to work with an attached geometry property.
    internal static class ControlsHelper
    {
        /// <summary>
        /// Attached Geometry property for any DependencyObject, defaulting to null.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.RegisterAttached("Geometry", typeof(Geometry), typeof(ControlsHelper), new PropertyMetadata(null));

        #region Methods

        public static void SetGeometry(DependencyObject element, Geometry value)
        {
            element.SetValue(GeometryProperty, value);
        }

        public static Geometry GetGeometry(DependencyObject element)
        {
            return (Geometry)element.GetValue(GeometryProperty);
        }

        #endregion
    }
}
