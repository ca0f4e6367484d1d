/*
 * Base view model for a wizard page that is always shown and links to a fixed next page, where a
 * null next page makes it the last page. Navigation starts enabled, and subclasses can change it
 * with change notification.
 */
using System;
using ReactiveUI;

namespace Nonlinear.Controls.Wizard
{
    public abstract class AlwaysShownWizardPageViewModel : ReactiveObject, IWizardPageViewModel
    {
        private readonly IWizardPageViewModel nextPage;
        private bool canMoveToNextPage;
        
        protected AlwaysShownWizardPageViewModel(IWizardPageViewModel nextPage)
        {
            this.nextPage = nextPage;
            CanMoveToNextPage = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Overridable cleanup hook; the base class releases nothing, and the public Dispose always
        /// passes true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public IWizardPageViewModel NextPage
        {
            get { return nextPage; }
        }

        public bool IsLastPage
        {
            get { return nextPage == null; }
        }

        public bool CanMoveToNextPage
        {
            get { return canMoveToNextPage; }
            // RaiseAndSetIfChanged notifies listeners only when the value differs from the current
            // one.
            set { this.RaiseAndSetIfChanged(ref canMoveToNextPage, value); }
        }

        public bool ShouldShowPage
        {
            get { return true; }
        }
    }
}
