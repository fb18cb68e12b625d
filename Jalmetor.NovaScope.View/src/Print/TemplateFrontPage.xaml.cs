/*
 * Front-page user controls for printed reports: one full page and three reduced variants, each
 * with its own XAML. Each one loads a company logo from the system directory when that file
 * exists. Its data-bound constructor sets a TemplateData as the data context, then measures,
 * arranges and lays itself out for one page.
 */
using Jalmetor.NovaScope.Settings;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalmetor.NovaScope.View.Print
{
    /// <summary>
    /// Interaction logic for TemplateFrontPage.xaml
    /// </summary>
    public sealed partial class TemplateFrontPage : UserControl
    {
        public TemplateFrontPage()
        {
            InitializeComponent();

            // The logo is optional. When the file is absent, the image keeps whatever source the
            // XAML gives it.
            var path = System.IO.Path.Combine(General.FactorySettings.Instance.SystemDirectory, "CompanyLogo.png");
            if (System.IO.File.Exists(path))
            {
                imCompanyLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(path));
            }
        }
        /// <summary>
        /// The data context is set before Measure and Arrange, so layout sizes the bound text.
        /// UpdateLayout then finishes the pass before the caller uses the visual.
        /// </summary>
        public TemplateFrontPage(TemplateData templateData, 
            Size pageSize,
            Rect writableRegion) : this ()
        {
            DataContext = templateData;
            Measure(pageSize);
            Arrange(writableRegion);
            UpdateLayout();
        }
    }


    public partial class TemplateFrontPageNoMarkers : UserControl
    {
        public TemplateFrontPageNoMarkers()
        {
            InitializeComponent();

            var path = System.IO.Path.Combine(General.FactorySettings.Instance.SystemDirectory, "CompanyLogo.png");
            if (System.IO.File.Exists(path))
            {
                imCompanyLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(path));
            }
        }
        public TemplateFrontPageNoMarkers(TemplateData templateData,
            Size pageSize,
            Rect writableRegion) : this()
        {
            DataContext = templateData;
            Measure(pageSize);
            Arrange(writableRegion);
            UpdateLayout();
        }

        /// <summary>
        /// Null when the data context is not a TemplateData.
        /// </summary>
        public TemplateData TemplateData => DataContext as TemplateData;
    }

    public partial class TemplateFrontPageNoAdditional : UserControl
    {
        public TemplateFrontPageNoAdditional()
        {
            InitializeComponent();

            var path = System.IO.Path.Combine(General.FactorySettings.Instance.SystemDirectory, "CompanyLogo.png");
            if (System.IO.File.Exists(path))
            {
                imCompanyLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(path));
            }
        }
        public TemplateFrontPageNoAdditional(TemplateData templateData,
            Size pageSize,
            Rect writableRegion) : this()
        {
            DataContext = templateData;
            Measure(pageSize);
            Arrange(writableRegion);
            UpdateLayout();
        }

        public TemplateData TemplateData => DataContext as TemplateData;
    }

    public partial class TemplateFrontPageNoRemarks : UserControl
    {
        public TemplateFrontPageNoRemarks()
        {
            InitializeComponent();

            var path = System.IO.Path.Combine(General.FactorySettings.Instance.SystemDirectory, "CompanyLogo.png");
            if (System.IO.File.Exists(path))
            {
                imCompanyLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(path));
            }
        }
        public TemplateFrontPageNoRemarks(TemplateData templateData,
            Size pageSize,
            Rect writableRegion) : this()
        {
            DataContext = templateData;
            Measure(pageSize);
            Arrange(writableRegion);
            UpdateLayout();
        }
        public TemplateData TemplateData => DataContext as TemplateData;
    }
}
