/*
 * Describes one control to capture as a screenshot, with its type and size, defaulting to the
 * screenshot manager's standard height and width. SpecialAction is not among the constructor
 * arguments and stays null until set through its property.
 */
using System;
using System.Windows.Controls;
using Quavelix.Domain.Enums;

namespace Quavelix.Domain.Exchange
{
    public class ScreenshotItem
    {
        public ScreenshotItem(ScreenshotType screenshotType, UserControl control, int height = ScreenshotManager.DEFAULT_HEIGHT, int width = ScreenshotManager.DEFAULT_WIDTH, bool needSpecialGeneration = false)
        {
            this.ScreenshotType = screenshotType;
            this.Control = control;
            this.Height = height;
            this.Width = width;
            this.NeedSpecialGeneration = needSpecialGeneration;
        }

        public ScreenshotType ScreenshotType { get; set; }

        public UserControl Control { get; set; }

        public int Height { get; set; }

        public int Width { get; set; }

        public bool NeedSpecialGeneration { get; set; }

        public Action SpecialAction { get; set; }
    }
}
