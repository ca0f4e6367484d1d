namespace Nonlinear.Controls.Wizard
{
  using System.ComponentModel;
  using System.Windows.Controls;

  /// <summary>
  /// A wizard control with page-turning capabilities.
  /// </summary>
  public sealed class WizardControl : Control
  {
    /// <summary>
    /// Initializes static members of the <see cref="WizardControl"/> class.
    /// </summary>
    static WizardControl()
    {
      // The static constructor has no instance, so a throwaway object is used to detect design
      // mode. The designer keeps the base style.
      if (!DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject()))
      {
        DefaultStyleKeyProperty.OverrideMetadata(
          typeof(WizardControl),
          new System.Windows.FrameworkPropertyMetadata(typeof(WizardControl)));
      }
    }
  }
}
