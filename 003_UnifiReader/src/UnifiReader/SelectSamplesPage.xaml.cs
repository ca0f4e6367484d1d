using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Nonlinear.Atlanta.Extensions;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;
using System.Windows.Controls.Primitives;


namespace UnifiReader
{
    public partial class SelectSamplesPage
    {
        #region Construction
        public SelectSamplesPage()
        {
            InitializeComponent();
        }
        #endregion
        #region Ui events
        private void SelectResultSet_OnClick(object sender, RoutedEventArgs e)
        {
            var hyperLink = sender as Hyperlink;
            if(hyperLink == null)
            {
                return;
            }

            var textBlock = hyperLink.Parent as TextBlock;
            if(textBlock == null)
            {
                return;
            }

            var collectionViewGroup = textBlock.DataContext as CollectionViewGroup;
            if(collectionViewGroup == null)
            {
                return;
            }

            // Adds to the existing selection rather than replacing it, so several result sets can
            // be selected in turn; runs lacking lock-mass data are removed again by the
            // SelectedCellsChanged handler.
            collectionViewGroup.Items.ForEach(x => dataGrid.SelectedItems.Add(x));
            ExpandContainingResultSet(textBlock);
        }

        private static void ExpandContainingResultSet(TextBlock textBlock)
        {
            // Relies on the group template: the TextBlock sits in a Grid whose template also holds
            // the ToggleButton named "toggleButton".
            var grid = textBlock.Parent as Grid;
            if(grid != null)
            {
                var toggleButton = grid.FindName("toggleButton") as ToggleButton;
                if(toggleButton != null)
                {
                    // Checking the toggle clears the template trigger that collapses the items
                    // presenter, so the result set expands.
                    toggleButton.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Prevents the right-click context menu from unselecting the selected rows
        /// </summary>
        private void DataGrid_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview event handled stops the grid from changing selection on
            // right-click; the button-up event, which opens the context menu, is left alone.
            e.Handled = true;
        }

        /// <summary>
        /// Prevents samples with LockMassCorrectionData=false from being selected
        /// Not the perfect solution bc you can keyboard select them.
        /// </summary>
        private void DataGrid_OnSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            foreach(var addedCell in e.AddedCells)
            {
                var sample = addedCell.Item as ISampleViewModel;
                if(sample != null && !sample.HasLockMassCorrectionData)
                {
                    // Rows are deselected through their container; ContainerFromItem returns null
                    // for rows not realized (virtualized or in a collapsed group), so those are
                    // removed from the grid's selected items instead.
                    var dataGridRow = dataGrid.ItemContainerGenerator.ContainerFromItem(sample) as DataGridRow;
                    if(dataGridRow != null)
                    {
                        dataGridRow.IsSelected = false;
                    }
                    else
                    {
                        dataGrid.SelectedItems.Remove(sample);
                    }
                }
            }
        }

        private void SelectAllRuns_OnClick(object sender, RoutedEventArgs e)
        {
            (DataContext as SelectSamplesPageViewModel)?.RecordSelectAll("FromHyperlink");
            // SelectAll still raises SelectedCellsChanged, which deselects runs without lock-mass
            // data.
            dataGrid.SelectAll();
        }

        private void SelectAllCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            (DataContext as SelectSamplesPageViewModel)?.RecordSelectAll("FromApplicationCommand");
            dataGrid.SelectAll();
        }
       #endregion
    }
}
