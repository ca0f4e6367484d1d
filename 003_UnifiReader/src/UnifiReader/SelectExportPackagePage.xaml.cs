namespace UnifiReader
{
    /// <summary>
    /// The view of <see cref="SelectExportPackagePageViewModel"/>.
    /// </summary>
    public partial class SelectExportPackagePage
    {
        public SelectExportPackagePage()
        {
            InitializeComponent();
        }
    }
}
