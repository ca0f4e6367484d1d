namespace Nonlinear.Atlanta.Controls.ValidationPanel
{
  /// <summary>
  /// How serious the message of a validation panel is.
  /// </summary>
  public enum Severity
  {
    Error
  }
}
