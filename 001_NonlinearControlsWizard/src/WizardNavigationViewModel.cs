/*
 * Drives a wizard's page-to-page navigation as a reactive view model. MoveToNext pushes the
 * current page onto a history and shows its NextPage. MoveBack pops that history to return. The
 * current page's CanMoveToNextPage and IsLastPage flags decide whether Next or Finish is enabled.
 * Every command returns its parameter unchanged, so callers observe the command results to react
 * to Finish or Cancel.
 */
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Nonlinear.Atlanta.Extensions;
using System.Reactive.Linq;

namespace Nonlinear.Controls.Wizard
{
    public sealed class WizardNavigationViewModel : ReactiveObject
    {
        private IWizardPageViewModel currentPage;
        private ReactiveCommand<object, object> finish;
        private string finishText = "Finish";
        private string cancelText = "Cancel";
        private readonly ReactiveCommand<object, object> cancel;
        private readonly ReactiveCommand<object, object> moveToNext;
        private readonly ReactiveCommand<object, object> moveBack;
        /// <summary>
        /// Pages left through MoveToNext, oldest first; its last entry is where MoveBack returns,
        /// and its count drives whether Back is enabled.
        /// </summary>
        private readonly ObservableCollection<IWizardPageViewModel> previousPages;
        private readonly ObservableAsPropertyHelper<bool> isAtLastPage;

        public WizardNavigationViewModel(IWizardPageViewModel startingPage)
        {
            this.previousPages = new ObservableCollection<IWizardPageViewModel>();
            // CollectionChanged fires only on changes, so StartWith(false) disables Back before the
            // first page is pushed.
            IObservable<bool> hasValidPreviousPagesHistory = Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(h => this.previousPages.CollectionChanged += h, h => this.previousPages.CollectionChanged -= h).Select(_ => this.previousPages.Count > 0).StartWith(false);
            // Tracks IsLastPage through whichever page is current, so both swapping pages and a
            // page changing its own flag update it; it reads false until a value arrives.
            this.isAtLastPage = this.WhenAnyValue(me => me.CurrentPage.IsLastPage).StartWith(false).ToProperty(this, me => me.IsAtLastPage);

            // Shared by Finish and MoveToNext: the page's permission gates finishing on the last
            // page and advancing on any other.
            IObservable<bool> canMoveToNextPage = this.WhenAnyValue(me => me.CurrentPage.CanMoveToNextPage);

            // Cancel has no guard and the navigator does not react to it itself.
            this.cancel =  ReactiveCommand.Create<object, object>(p => p);

            // Enabled only when the page is last and also allows moving on; for example last=true
            // with canFinish=false leaves Finish disabled.
            this.finish = ReactiveCommand.Create<object, object>(p => p, Observable.CombineLatest(this.WhenAnyValue(me => me.IsAtLastPage), canMoveToNextPage, (last, canFinish) => last ? canFinish : false));

            // The last page has no next page to move to, whatever its own permission says.
            this.moveToNext = ReactiveCommand.Create<object, object>(p => p, Observable.CombineLatest(this.WhenAnyValue(me => me.IsAtLastPage), canMoveToNextPage, (last, canMove) => !last && canMove));

            this.moveToNext.SubscribeChecked(_ =>
            {
                // Push before switching so MoveBack can return here; for example, going from A to
                // B leaves the history as [A] with B current.
                this.previousPages.Add(this.CurrentPage);
                this.CurrentPage = this.CurrentPage.NextPage;
            });

            this.moveBack = ReactiveCommand.Create<object, object>(p => p, hasValidPreviousPagesHistory);

            this.moveBack.SubscribeChecked(_ =>
            {
                // Take the newest entry; RemoveAt raises CollectionChanged, so emptying the
                // history (for example [A] back to A) disables Back again.
                IWizardPageViewModel previousPage = this.previousPages.Last();
                this.previousPages.RemoveAt(this.previousPages.Count - 1);
                this.CurrentPage = previousPage;
            });

            // Assigned only after every observable and handler is wired, so the starting page
            // flows through them as the first CurrentPage change, with an empty history.
            this.CurrentPage = startingPage;
        }

        public IWizardPageViewModel CurrentPage
        {
            get
            {
                return this.currentPage;
            }
            // Only the constructor and the navigation handlers change pages; RaiseAndSetIfChanged
            // feeds the WhenAnyValue chains built in the constructor.
            private set
            {
                this.RaiseAndSetIfChanged(ref this.currentPage, value);
            }
        }

        public ReactiveCommand<object, object> MoveToNext
        {
            get
            {
                return this.moveToNext;
            }
        }

        public ReactiveCommand<object, object> MoveBack
        {
            get
            {
                return this.moveBack;
            }
        }

        public ReactiveCommand<object, object> Finish
        {
            get
            {
                return finish;
            }
            set
            {
                // Replacing the command raises a change notification so bound views pick up the
                // new instance.
                this.RaiseAndSetIfChanged(ref this.finish, value);
            }
        }

        public string FinishText
        {
            get
            {
                return this.finishText;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref finishText, value);
            }
        }

        public ReactiveCommand<object, object> Cancel
        {
            get
            {
                return this.cancel;
            }
        }

        public string CancelText
        {
            get
            {
                return this.cancelText;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref cancelText, value);
            }
        }

        public bool IsAtLastPage
        {
            get
            {
                // Returns the value last produced by the IsLastPage observable set up in the
                // constructor.
                return this.isAtLastPage.Value;
            }
        }
    }
}
