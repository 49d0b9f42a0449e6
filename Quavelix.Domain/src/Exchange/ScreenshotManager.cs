/*
 * Renders WPF controls to PNG files in the user temp folder, either directly through
 * GenerateScreenshots or on a BackgroundWorker thread, where OnDoWork processes ScreenshotItemList
 * and stores the result in e.Result. For each item, TestGenerateAndAdaptImage switches to the
 * given Dispatcher, sizes and lays out the control, can host it in a hidden window through
 * ForceRender, runs any special action, then captures it with GenerateImage. The _window field is
 * shared: ForceRender creates and shows it, and TestGenerateAndAdaptImage detaches the control and
 * closes it after the capture.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Quavelix.Data;
using System.ComponentModel;
using Quavelix.Domain.Enums;
using System.Windows.Threading;
using System.IO;

namespace Quavelix.Domain.Exchange
{
    /// <summary>
    /// Classe utilitaire permettant de gérer l'image d'un contrôle wpf
    /// </summary>
    public class ScreenshotManager : BackgroundWorker
    {
        #region Members

        /// <summary>
        /// Set by ForceRender and closed later in the same dispatcher call, for items with
        /// NeedSpecialGeneration.
        /// </summary>
        private Window _window;
        public const int DEFAULT_HEIGHT = 440;
        public const int DEFAULT_WIDTH = 640;

        #endregion

        #region Constructor

        /// <summary>
        /// This must be the dispatcher owning the controls to capture, since all layout and
        /// rendering run through it.
        /// </summary>
        public ScreenshotManager(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        #endregion

        #region Properties

        public Dispatcher Dispatcher { get; private set; }
        /// <summary>
        /// Must be set before RunWorkerAsync; OnDoWork hands it to GenerateScreenshots on the
        /// worker thread.
        /// </summary>
        public List<ScreenshotItem> ScreenshotItemList { get; set; }

        #endregion

        #region Screenshot Method

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            base.OnDoWork(e);

            // The dictionary becomes the worker result, readable in RunWorkerCompleted.
            e.Result = GenerateScreenshots(ScreenshotItemList);
        }

        public Dictionary<ScreenshotType, string> GenerateScreenshots(IEnumerable<ScreenshotItem> screenshotItems)
        {
            Dictionary<ScreenshotType, string> filenameDictionary = new Dictionary<ScreenshotType, string>();

            foreach (ScreenshotItem item in screenshotItems)
            {
                // Example: temp folder C:\Tmp and a type named X give C:\Tmp\X-<new guid>.png; the
                // guid keeps names distinct across runs.
                string filename = string.Format("{0}\\{1}-{2}.png", DataFileManager.Instance.UserTempFolder, item.ScreenshotType, Guid.NewGuid().ToString());

                // The caller disposes the returned stream; each file is written and closed before
                // the next item starts.
                using (MemoryStream sourceStream = TestGenerateAndAdaptImage(item))
                {
                    using (FileStream fileStream = new FileStream(filename, FileMode.OpenOrCreate))
                    {
                        sourceStream.WriteTo(fileStream);
                    }
                }

                // Add throws ArgumentException if two items share a ScreenshotType, after the
                // second file has already been written.
                filenameDictionary.Add(item.ScreenshotType, filename);
            }

            return filenameDictionary;
        }

        /// <summary>
        /// Arrange control then create screenshot
        /// </summary>
        public MemoryStream TestGenerateAndAdaptImage(ScreenshotItem screenshotItem)
        {
            MemoryStream stream = new MemoryStream();
            
            // Invoke blocks the calling thread until the lambda has run on the dispatcher thread
            // at Loaded priority, so stream holds the capture when returned.
            Dispatcher.Invoke(DispatcherPriority.Loaded, new Action(() =>
                                                                        {
                                                                            screenshotItem.Control.Height = screenshotItem.Height;
                                                                            screenshotItem.Control.Width = screenshotItem.Width;
                                                                            
                                                                            // Measure and Arrange at the item size give the
                                                                            // control a layout even outside a visible tree;
                                                                            // UpdateLayout completes it before the capture.
                                                                            screenshotItem.Control.Measure(new Size(screenshotItem.Width, screenshotItem.Height));

                                                                            screenshotItem.Control.Arrange(new Rect(new Size(screenshotItem.Width, screenshotItem.Height)));

                                                                            screenshotItem.Control.UpdateLayout();

                                                                            if (screenshotItem.NeedSpecialGeneration)
                                                                            {
                                                                                // Runs before SpecialAction and GenerateImage so
                                                                                // both see the control hosted and rendered in the
                                                                                // window.
                                                                                ForceRender(screenshotItem.Control);
                                                                            }

                                                                            if (screenshotItem.SpecialAction != null)
                                                                            {
                                                                                screenshotItem.SpecialAction();
                                                                            }

                                                                            // Replaces the empty stream created above; the new
                                                                            // stream is positioned at its start.
                                                                            stream = GenerateImage(screenshotItem.Control, screenshotItem.Width, screenshotItem.Height);

                                                                            if (screenshotItem.NeedSpecialGeneration)
                                                                            {
                                                                                // Once captured, the chart leaves the rendering window, which is closed.
                                                                                ((ScrollViewer)_window.Content).Content = null;
                                                                                _window.Close();
                                                                            }
                                                                        }));

            return stream;
        }

        /// <summary>
        /// Force specific object (appear to not work on wisgui chart) to render on screen as it need to, so the final PNG will have the right size and no ugly "red path"
        /// </summary>
        public void ForceRender(FrameworkElement chart)
        {
            // Hosting the chart in a real, nearly invisible window makes WPF render it fully;
            // TestGenerateAndAdaptImage takes the chart out and closes the window after the capture.
            ScrollViewer scroll = new ScrollViewer();
            scroll.Content = chart;
            scroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;

            _window = new Window
                          {
                              Content = scroll
                          };

            _window.WindowStyle = WindowStyle.None;
            _window.AllowsTransparency = true;
            _window.Opacity = 0.001;
            _window.ShowInTaskbar = false;
            // Matches the chart's explicit size, which TestGenerateAndAdaptImage set to the item
            // size just before.
            _window.Width = chart.Width;
            _window.Height = chart.Height;
            _window.Show();
        }

        /// <summary>
        /// Generate the control image.
        /// </summary>
        /// <param name="visual">The visual to capture, ForceRender before if necessary</param>
        public MemoryStream GenerateImage(UserControl visual, int width, int height)
        {
            MemoryStream memoryStream = new MemoryStream();

            VisualBrush visualBrush = new VisualBrush(visual);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                // The brush paints the visual scaled into the rectangle from 0,0 to width,height.
                drawingContext.DrawRectangle(visualBrush, null, new Rect(new Point(0, 0), new Point(width, height)));
            }

            // At 96 dpi one device-independent unit is one pixel, so a 640 by 440 request yields a
            // 640 by 440 PNG.
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            renderTargetBitmap.Render(drawingVisual);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
            encoder.Save(memoryStream);
            // Rewinds so a reader starts at the first PNG byte.
            memoryStream.Seek(0, SeekOrigin.Begin);

            return memoryStream;
        }

        #endregion

    }

}
