namespace Nonlinear.Atlanta.Controls.ValidationPanel
{
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using Extensions;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;

  /// <summary>
  /// A customizable validation panel control.
  /// </summary>
  public partial class ValidationPanel : UserControl
  {
    /// <summary>
    /// Identifies the Message dependency property. 
    /// This field is read-only.
    /// </summary>
    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
        "Message",
        typeof(string),
        typeof(ValidationPanel),
        new UIPropertyMetadata(MessageChanged));

    /// <summary>
    /// Identifies the FormattedMessage property. 
    /// This field is read-only.
    /// </summary>
    public static readonly DependencyProperty FormattedMessageProperty = DependencyProperty.Register(
      "FormattedMessage",
      typeof(IEnumerable<Inline>),
      typeof(ValidationPanel),
      new PropertyMetadata(FormattedMessageChanged));

    /// <summary>
    /// Identifies the PanelHasContentProperty dependency property. 
    /// This field is read-only.
    /// </summary>
    public static readonly DependencyProperty PanelHasContentProperty = DependencyProperty.Register(
      "PanelHasContent",
      typeof(bool),
      typeof(ValidationPanel),
      new PropertyMetadata(false, null, CoercePanelHasContentValue));

    /// <summary>
    /// Gets or sets the severity.
    /// This is a dependency property.
    /// </summary>
    /// <value>The severity.</value>
    public static readonly DependencyProperty SeverityProperty = DependencyProperty.Register(
      "Severity",
      typeof(Severity),
      typeof(ValidationPanel),
      new PropertyMetadata(Controls.ValidationPanel.Severity.Error));

    /// <summary>
    /// Initializes a new instance of the <see cref="ValidationPanel"/> class.
    /// </summary>
    public ValidationPanel()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Gets or sets the alert message.
    /// This is a dependency property.
    /// </summary>
    /// <value>The message.</value>
    public string Message
    {
      get
      {
        return (string)GetValue(MessageProperty);
      }

      set
      {
        SetValue(MessageProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets the message with formatting applied.
    /// This is a dependency property.
    /// </summary>
    /// <value>The message.</value>
    public IEnumerable<Inline> FormattedMessage
    {
      get
      {
        return (IEnumerable<Inline>)GetValue(FormattedMessageProperty);
      }

      set
      {
        SetValue(FormattedMessageProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [panel has content].
    /// This is a dependency property.
    /// </summary>
    /// <value><c>true</c> if [panel has content]; otherwise, <c>false</c>.</value>
    private bool PanelHasContent
    {
      get
      {
        return (bool)GetValue(PanelHasContentProperty);
      }

      set
      {
        SetValue(PanelHasContentProperty, value);
      }
    }

    /// <summary>
    /// Gets or sets the severity.
    /// </summary>
    /// <value>The severity.</value>
    public Severity Severity
    {
      get
      {
        return (Severity)GetValue(SeverityProperty);
      }

      set
      {
        SetValue(SeverityProperty, value);
      }
    }

    /// <summary>
    /// Responds when the formatted message has changed.
    /// </summary>
    /// <param name="d">The dependency object.</param>
    /// <param name="e">The event data.</param>
    private static void FormattedMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var validationPanel = d as ValidationPanel;
      if (validationPanel == null)
      {
        return;
      }

      // Clearing first means a null or empty value leaves the text block empty.
      validationPanel.textBlock.Inlines.Clear();

      var inlines = e.NewValue as IEnumerable<Inline>;
      if (inlines != null)
      {
        // An Inline can have only one parent. Inlines passed here must not already sit in another
        // text block.
        foreach (var inline in inlines)
        {
          validationPanel.textBlock.Inlines.Add(inline);
        }
      }

      // Recompute visibility after the inlines change, because coercion only runs when asked.
      validationPanel.CoerceValue(PanelHasContentProperty);
    }

    /// <summary>
    /// Responds when the message has changed.
    /// </summary>
    /// <param name="d">The dependency object.</param>
    /// <param name="e">The event data.</param>
    private static void MessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // PanelHasContent depends on Message, so it is recomputed on every change.
      d.CoerceValue(PanelHasContentProperty);
    }

    /// <summary>
    /// Computes the value of PanelHasContent.
    /// </summary>
    /// <param name="dependencyObject">The context.</param>
    /// <param name="baseValue">The value before coercion.</param>
    /// <returns></returns>
    private static object CoercePanelHasContentValue(DependencyObject dependencyObject, object baseValue)
    {
      // Any object other than a panel never has content.
      var validationPanel = dependencyObject as ValidationPanel;
      if (validationPanel == null)
      {
        return false;
      }

      // There is content when either the plain message or the formatted inlines are non-empty.
      // Null and empty count alike.
      return !validationPanel.Message.IsNullOrEmpty() || !validationPanel.FormattedMessage.IsNullOrEmpty();
    }
  }
}
