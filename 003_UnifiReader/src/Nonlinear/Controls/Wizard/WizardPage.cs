namespace Nonlinear.Controls.Wizard
{
  using System.ComponentModel;
  using System.Windows.Controls;

  /// <summary>
  /// Represents a page in the wizard control.
  /// </summary>
  public sealed class WizardPage : HeaderedContentControl
  {
    /// <summary>
    /// Initializes static members of the <see cref="WizardPage"/> class.
    /// </summary>
    static WizardPage()
    {
      // The static constructor has no instance, so a throwaway object is used to detect design
      // mode. The designer keeps the base style.
      if (!DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject()))
      {
        DefaultStyleKeyProperty.OverrideMetadata(
          typeof(WizardPage),
          new System.Windows.FrameworkPropertyMetadata(typeof(WizardPage)));
      }
    }
  }
}
