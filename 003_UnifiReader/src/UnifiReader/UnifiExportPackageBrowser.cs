/*
 * Shows a file dialog for picking a UEP export package; FileName reads from the dialog made by the
 * latest ShowDialog call, so it is only usable after ShowDialog.
 */
using UnifiReader.Properties;
using Microsoft.Win32;

namespace UnifiReader
{
    public class UnifiExportPackageBrowser : IBrowseForUnifiExportPackages
    {
        OpenFileDialog dialog;
        
        public bool? ShowDialog()
        {
            dialog = new OpenFileDialog()
            {
                Filter = Resources.UnifiExportPackageFileFilter,
                Title = Resources.SelectExportFileDialogTitle
            };
            return dialog.ShowDialog();
        }

        public string FileName
        {
            get { return dialog.FileName; }
        }
    }
}
