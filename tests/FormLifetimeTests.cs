/*
 * Tests the helpers that tie cleanup callbacks and disposables to the lifetime of a form or a
 * Container. DesignerForm copies designer code with a components field. CountingDisposable counts
 * Dispose calls, so a double disposal shows up. CleanupRunsWhenDisposing hangs a callback on a
 * button of a shown form, disposes the form and returns how often the callback ran. The expected
 * count is 1 for DesignerForm and 0 for a plain Form.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Xunit;

namespace Universe.IoC.Tests
{
    /// <summary>
    /// Every test that makes a form stays in this class, since xunit runs classes in parallel.
    /// </summary>
    public class FormLifetimeTests
    {
        class DesignerForm : Form
        {
            private IContainer components = new Container();

            protected override void Dispose(bool disposing)
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        class CountingDisposable : IDisposable
        {
            /// <summary>
            /// A counter rather than a flag, so the tests can assert exactly one Dispose call.
            /// </summary>
            public int Count;

            public void Dispose()
            {
                Count++;
            }
        }

        static int CleanupRunsWhenDisposing(Form form)
        {
            var button = new Button();
            form.Controls.Add(button);
            var runs = 0;
            button.OnDisposingForm(() => runs++);
            // Showing creates the form's and the button's handles before disposal.
            form.Show();

            form.Dispose();

            return runs;
        }

        [Fact]
        public void OnDisposingForm_RunsOnceWhenTheFormIsDisposed()
        {
            Assert.Equal(1, CleanupRunsWhenDisposing(new DesignerForm()));
        }

        [Fact]
        public void RegisterDisposable_OnAControlReparentedOntoTheForm_DisposesItOnce()
        {
            var form = new DesignerForm();
            var button = new Button();
            // The button gets its handle while it has no parent. It is then added, removed and
            // added again, and the disposable must still be disposed only once.
            button.CreateControl();
            var disposable = new CountingDisposable();
            button.RegisterDisposable(disposable);
            form.Controls.Add(button);
            form.Controls.Remove(button);
            form.Controls.Add(button);

            form.Dispose();

            Assert.Equal(1, disposable.Count);
        }

        [Fact]
        public void OnDisposingForm_WithNoComponentsField_DoesNothing()
        {
            Assert.Equal(0, CleanupRunsWhenDisposing(new Form()));
        }

        [Fact]
        public void AddToContainer_DisposesWithTheContainer_OnlyOnce()
        {
            var container = new Container();
            var disposable = new CountingDisposable();
            disposable.AddToContainer(container);

            // Disposing the added component directly and then the container must not dispose the
            // object a second time.
            container.Components[0].Dispose();
            container.Dispose();

            Assert.Equal(1, disposable.Count);
        }
    }
}
