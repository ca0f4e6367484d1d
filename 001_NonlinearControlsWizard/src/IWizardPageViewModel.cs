/*
 * Contract each wizard page meets: its successor, whether it may advance, whether it is last, and
 * visibility.
 */
using System;
using System.ComponentModel;

namespace Nonlinear.Controls.Wizard
{
    public interface IWizardPageViewModel : INotifyPropertyChanged, IDisposable
    {
        IWizardPageViewModel NextPage { get; }
        bool CanMoveToNextPage { get; }
        bool IsLastPage { get; }
        bool ShouldShowPage { get; }
    }
}
