namespace UnifiReader
{
  using System.Diagnostics.CodeAnalysis;
  using System.Windows;
  using Nonlinear.Atlanta.Extensions;
  using Nonlinear.Controls.Wizard;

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
