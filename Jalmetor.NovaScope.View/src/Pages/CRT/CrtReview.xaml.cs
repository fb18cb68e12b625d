namespace Jalmetor.NovaScope.View.Pages.CRT
{
    /// <summary>
    /// Interaction logic for CrtReview.xaml
    /// </summary>
    public partial class CrtReview
    {
        /// <summary>
        /// Code-behind holds only component initialization; the page's behavior lives in its XAML.
        /// </summary>
        public CrtReview()
        {
            InitializeComponent();
        }
    }
}
