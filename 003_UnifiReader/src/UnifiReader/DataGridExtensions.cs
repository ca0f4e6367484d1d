namespace UnifiReader
{
  using System;
  using System.Collections;
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Provies enhanced <see cref="DataGrid"/> capabilities.
  /// </summary>
  public static class DataGridExtensions
  {
    /// <summary>
    /// Identifies the <see cref="DataGridExtensions.SelectedItemsSource"/> attached property.
    /// This field is read-only.
    /// </summary>
    public static readonly DependencyProperty SelectedItemsSourceProperty =
        DependencyProperty.RegisterAttached(
            "SelectedItemsSource",
            typeof(IList),
            typeof(DataGridExtensions),
            new PropertyMetadata(null, OnSelectedItemsSourceChanged));

    /// <summary>
    /// A property that is true when the grid is synching the list to the items selected if syncing two-way.
    /// </summary>
    private static readonly DependencyPropertyKey IsResynchingPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("IsResynching", typeof(bool), typeof(DataGridExtensions), new PropertyMetadata(false));

    /// <summary>
    /// Gets the synchronized list of selected items.
    /// </summary>
    /// <param name="element">The element for which to retrieve the property's setting.</param>
    /// <returns>The setting.</returns>
    public static IList GetSelectedItemsSource(DependencyObject element)
    {
      if (element == null)
      {
        throw new ArgumentNullException(nameof(element));
      }

      return (IList)element.GetValue(SelectedItemsSourceProperty);
    }

    /// <summary>
    /// Sets the synchronized list of selected items.
    /// </summary>
    /// <param name="element">The element on which to set the property.</param>
    /// <param name="value">The new property setting.</param>
    public static void SetSelectedItemsSource(DependencyObject element, IList value)
    {
      if (element == null)
      {
        throw new ArgumentNullException(nameof(element));
      }

      element.SetValue(SelectedItemsSourceProperty, value);
    }

    /// <summary>
    /// This is the method that responds when the SelectedItemsSource attached property changes
    /// after the visual tree is built.
    /// </summary>
    /// <param name="d">The object that changed.</param>
    /// <param name="e">Additional information about the event.</param>
    private static void OnSelectedItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // Applying the property to anything other than a DataGrid throws rather than being ignored.
      var dataGrid = d as DataGrid;

      // Since we will only be responding to this event on a data grid, it should never be null in the application.
      // Tests can change this, but by convention only an actual DataGrid should be passed in. We still check it here
      // for cleanliness and to avoid a warning on later dereferences of dataGrid.
      if (dataGrid == null)
      {
        throw new InvalidOperationException("The DataGridExtensions.SelectedItemsSource attached property can only be applied to DataGrid controls.");
      }

      // Ensure that we don't have an event handler attached multiple times
      dataGrid.SelectionChanged -= OnDataGridSelectionChanged;

      // A null list leaves the grid detached and its current selection untouched.
      if (e.NewValue != null)
      {
        ListenForChanges(dataGrid);
      }
    }

    /// <summary>
    /// Often (but not always) the grid's items are not available when the originating callback is first invoked.
    /// This method defers things until they are available (foces loading them if that fails).
    /// </summary>
    /// <param name="dataGrid">The data grid to extend.</param>
    private static void ListenForChanges(DataGrid dataGrid)
    {
      // Force evaluation if it did not already happen because the grid is not yet initialized
      if (!dataGrid.IsInitialized)
      {
        // Declared before assignment so the lambda can unsubscribe itself after its single run.
        EventHandler callback = null;
        callback = (b, c) =>
        {
          // Remove the local reference to the callback to avoid a memory leak
          dataGrid.Initialized -= callback;

          // Re-enter this method
          ListenForChanges(dataGrid);
        };

        // Deferred until Initialized fires. Selection sync then runs from the callback.
        dataGrid.Initialized += callback;
        return;
      }

      // Add an event handler that will respond to selection changes
      dataGrid.SelectionChanged += OnDataGridSelectionChanged;

      // Since the list is available, synchronize the selective items against it
      ResynchList(dataGrid);
    }

    /// <summary>
    /// This is method that responds when the sender's select changes.
    /// </summary>
    /// <param name="sender">The object that sent the event.</param>
    /// <param name="e">Additional information about the event.</param>
    private static void OnDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var dataGrid = sender as DataGrid;

      // Since we will only be responding to this event on a data grid, it should never be null in the application.
      // Tests can change this, but by convention only an actual DataGrid should be passed in. We still check it here
      // for cleanliness and to avoid a warning on later dereferences of dataGrid.
      if (dataGrid == null)
      {
        return;
      }

      // If the synchronization of the selection and list is underway, do nothing
      if ((bool)dataGrid.GetValue(IsResynchingPropertyKey.DependencyProperty))
      {
        return;
      }

      // Check if there is an observable collection
      var selectedItemsSource = GetSelectedItemsSource(dataGrid);
      if (selectedItemsSource == null)
      {
        return;
      }

      // If items were removed in the selection off the data grid, remove them from the observable collection
      foreach (var item in e.RemovedItems)
      {
        // Removals are processed before additions, so an item both removed and added in one event
        // stays in the list.
        if (selectedItemsSource.Contains(item))
        {
          selectedItemsSource.Remove(item);
        }
      }

      // If items were added to the selection on the data grid, add them to the observable collection
      foreach (var item in e.AddedItems)
      {
        // The Contains check keeps the list free of duplicates.
        if (!selectedItemsSource.Contains(item))
        {
          selectedItemsSource.Add(item);
        }
      }
    }

    /// <summary>
    /// This is the method that synchronizes the items in the grid when the observable collection changes.
    /// </summary>
    /// <param name="dataGrid">The data grid.</param>
    private static void ResynchList(DataGrid dataGrid)
    {
      if (dataGrid == null)
      {
        return;
      }

      // Mark this object as synchronizing so this doesn't result in a recursive loop via OnDataGridSelectionChanged()
      dataGrid.SetValue(IsResynchingPropertyKey, true);

      var observableCollection = GetSelectedItemsSource(dataGrid);

      // If we're in single selection mode (default DataGrid setting), select the item
      if (dataGrid.SelectionMode == DataGridSelectionMode.Single)
      {
        // Cleared first so an empty list leaves nothing selected.
        dataGrid.SelectedItem = null;

        if (observableCollection != null)
        {
          // Single mode accepts at most one item. More than one throws.
          if (observableCollection.Count > 1)
          {
            dataGrid.SetValue(IsResynchingPropertyKey, false);
            throw new InvalidOperationException("DataGrid is in Single selection mode, but was given more than one selected value.");
          }

          if (observableCollection.Count == 1)
          {
            dataGrid.SelectedItem = observableCollection[0];
          }
        }
      }

      // Otherwise, select all known matching items
      else
      {
        dataGrid.SelectedItems.Clear();

        if (observableCollection != null)
        {
          // Only items present in the grid are selected. List entries not in the grid are left in
          // the list but show no selection.
          foreach (var item in dataGrid.Items)
          {
            if (observableCollection.Contains(item))
            {
              dataGrid.SelectedItems.Add(item);
            }
          }
        }
      }

      // Resynchronization is done
      dataGrid.SetValue(IsResynchingPropertyKey, false);
    }
  }
}
