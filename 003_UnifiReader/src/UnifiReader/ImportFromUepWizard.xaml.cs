namespace UnifiReader
{
  using System.Diagnostics.CodeAnalysis;
  using System.Reactive.Concurrency;
  using System.Windows;
  using Nonlinear.Atlanta.Extensions;
  using Nonlinear.Controls.Wizard;
  using ReactiveUI;

  /// <summary>
  /// A wizardesque UI for importing from UEPs.
  /// </summary>
  public partial class ImportFromUepWizard : Window
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ImportFromUepWizard"/> class.
    /// </summary>
    public ImportFromUepWizard(IWizardPageViewModel selectExportPackagePage)
    {
      this.InitializeComponent();

      // The wizard's commands hand on their results through RxApp.MainThreadScheduler, which
      // ReactiveUI 20 without its WPF package leaves on the thread pool; DialogResult and the
      // bound pages need this window's thread.
      RxApp.MainThreadScheduler = DispatcherScheduler.Current;

      var wizardVm = new WizardNavigationViewModel(selectExportPackagePage)
      {
        FinishText = "Import"
      };

      // Setting DialogResult closes the window, so it must be opened with ShowDialog. Finish gives
      // true and Cancel gives false.
      wizardVm.Finish.SubscribeChecked(_ =>
      {
        this.DialogResult = true;
      });

      wizardVm.Cancel.SubscribeChecked(_ =>
      {
        this.DialogResult = false;
      });

      // Only the wizard control gets the navigation view model.
      this.wizard.DataContext = wizardVm;
    }
  }
}
