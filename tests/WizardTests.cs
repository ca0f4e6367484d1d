/*
 * Tests wizard navigation, the samples selection, and FAQ launching. The navigation test chains
 * three pages and walks forward and back, checking how each command's CanExecute follows the
 * current page and its CanMoveToNextPage flag. The FAQ test uses a recorder that throws right
 * after storing its action, which stops the launch before any address opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Nonlinear.Controls.Wizard;
using Nonlinear.RawDataReader.Interfaces;
using UnifiReader;
using Xunit;

namespace Tests
{
    public class WizardTests
    {
        /// <summary>
        /// A minimal concrete page. Passing null as the next page makes it the last page.
        /// </summary>
        private class Page : AlwaysShownWizardPageViewModel
        {
            public Page(IWizardPageViewModel nextPage) : base(nextPage) { }
        }

        [Fact]
        public void NavigationFollowsPagesAndReturnsAlongThePathTaken()
        {
            var last = new Page(null);
            var middle = new Page(last);
            var first = new Page(middle);
            var wizard = new WizardNavigationViewModel(first);
            // The commands are captured once; their CanExecute results follow later page changes
            // without being fetched again.
            ICommand next = wizard.MoveToNext, back = wizard.MoveBack, finish = wizard.Finish;

            Assert.False(back.CanExecute(null));
            Assert.False(finish.CanExecute(null));
            // Next is allowed only while the current page permits moving on.
            first.CanMoveToNextPage = false;
            Assert.False(next.CanExecute(null));
            first.CanMoveToNextPage = true;

            next.Execute(null);
            next.Execute(null);
            Assert.Same(last, wizard.CurrentPage);
            Assert.True(wizard.IsAtLastPage);
            Assert.True(finish.CanExecute(null));
            Assert.False(next.CanExecute(null));
            // Finish is also gated by the last page's CanMoveToNextPage, not only by being at the
            // last page.
            last.CanMoveToNextPage = false;
            Assert.False(finish.CanExecute(null));

            back.Execute(null);
            Assert.Same(middle, wizard.CurrentPage);
            // Finish is unavailable once the current page is no longer the last one.
            Assert.False(finish.CanExecute(null));
            back.Execute(null);
            Assert.Same(first, wizard.CurrentPage);
            Assert.False(back.CanExecute(null));

            var cancelled = false;
            // Cancel is used both as an observable through Subscribe and as an ICommand, and
            // executing the command notifies subscribers.
            wizard.Cancel.Subscribe(_ => cancelled = true);
            ((ICommand)wizard.Cancel).Execute(null);
            Assert.True(cancelled);
        }

        [Fact]
        public void NewSampleListClearsSelection()
        {
            var samples = new SamplesViewModel();
            // Adding null just makes the selection non-empty; assigning a new AllSamples list must
            // empty it.
            samples.SelectedSamples.Add(null);
            samples.AllSamples = new List<ISampleViewModel>();
            Assert.Empty(samples.SelectedSamples);
        }

        // Throws once it has recorded, so the test sees the record and the browser never opens.
        private class StoppingRecorder : IRecordPluginUsageData
        {
            public readonly List<IRecordPluginUserAction> Actions = new List<IRecordPluginUserAction>();

            public void RecordAction(IRecordPluginUserAction action)
            {
                Actions.Add(action);
                // Throwing after the Add keeps the recorded action while aborting the launcher's
                // remaining work.
                throw new OperationCanceledException();
            }
        }

        [Fact]
        public void FaqLaunchIsRecordedBeforeTheAddressOpens()
        {
            var recorder = new StoppingRecorder();
            Assert.Throws<OperationCanceledException>(() => new FaqLauncher(recorder).ExplainHowToFixUnprocessedMseData());
            var action = Assert.Single(recorder.Actions);
            Assert.Equal("WebLink.Open", action.Name);
            // The single attribute holds the link; its query names the page and the app and
            // carries a version parameter.
            Assert.Contains("faq.aspx?page=HowToFixUnprocessedMseDataInUnifiExports&app=UnifiReader&ver=", action.Attributes.Single().Value);
        }
    }
}
