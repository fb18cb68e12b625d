/*
 * Grid-based footer that exposes its three named child panels as collections; content written
 * inside the element in XAML goes into the center panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Jalmetor.NovaScope.View
{
    [ContentProperty("CenterElements")]
    public partial class WindowFooter : Grid
    {
        public WindowFooter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the live Children collections of the named panels, so items added here appear
        /// directly in that panel.
        /// </summary>
        public UIElementCollection LeftElements => leftElements.Children;
        public UIElementCollection CenterElements => centerElements.Children;
        public UIElementCollection RightElements => rightElements.Children;
    }
}
