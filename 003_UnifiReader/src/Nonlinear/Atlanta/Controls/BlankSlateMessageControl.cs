/*
 * Displays a message for when there is nothing to show, with a problem text and a guidance text
 * held as WPF dependency properties so the control's markup and its users can bind or style them;
 * the CLR properties only forward to the dependency property store.
 */
#region

using System.Windows;
using System.Windows.Controls;

#endregion

namespace Nonlinear.Atlanta.Controls
{
    /// <summary>
    /// Interaction logic for BlankSlateMessageControl.xaml
    /// </summary>
    public partial class BlankSlateMessageControl : UserControl
    {
        /// <summary>
        /// Until a caller sets it, Problem reads "No data".
        /// </summary>
        public static readonly DependencyProperty ProblemProperty =
            DependencyProperty.Register("Problem", typeof(string), typeof(BlankSlateMessageControl),
                                        new UIPropertyMetadata("No data"));

        /// <summary>
        /// Guidance defaults to an empty string, so it shows no text until set.
        /// </summary>
        public static readonly DependencyProperty GuidanceProperty =
              DependencyProperty.Register("Guidance", typeof(string), typeof(BlankSlateMessageControl),
                                          new UIPropertyMetadata(string.Empty));

        public BlankSlateMessageControl()
        {
            InitializeComponent();
        }

        public string Problem
        {
            // Reading through GetValue returns the effective value, so a binding, a style or the
            // registered default all show up here.
            get { return (string)GetValue(ProblemProperty); }
            set { SetValue(ProblemProperty, value); }
        }

        public string Guidance
        {
            get { return (string)GetValue(GuidanceProperty); }
            set { SetValue(GuidanceProperty, value); }
        }
    }
}
