/*
 * Ties cleanup work, either an action or an IDisposable, to the disposal of the container that
 * owns a WinForms control. Each cleanup is wrapped in a small IComponent whose Dispose runs it at
 * most once. That component is then added to the first IContainer found in a private "components"
 * field while walking up from the control through its parents. The search runs at once if the
 * handle exists, otherwise on HandleCreated, and again on every parent change.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;

namespace Universe.IoC
{
    /// <summary>
    ///  NOTES: THIS CODE WORKS WITH WINFORMS ONLY
    /// </summary>
    public static class FormLifetime
    {
        public delegate void Action();

        private class DisposingCode : IComponent
        {
            private Action action;

            public DisposingCode(Action action)
            {
                this.action = action;
            }

            #region IComponent Members
            private ISite site;

            public event EventHandler Disposed;
            public void Dispose()
            {
                // Clearing the field before invoking makes Dispose run the action at most once,
                // because a repeated call finds null and does nothing.
                var tmp = action;
                if (tmp != null)
                {
                    action = null;

                    tmp.Invoke();

                    // Disposed is raised with the wrapped action as sender, not this component.
                    if (Disposed != null)
                        Disposed.Invoke(tmp, EventArgs.Empty);
                }

            }

            public ISite Site
            {
                get
                {
                    return site;
                }
                set
                {
                    site = value;
                }
            }

            #endregion
        }

        private class DisposableComponent : IComponent
        {
            private IDisposable target;

            public DisposableComponent(IDisposable target)
            {
                this.target = target;
            }


            private ISite site;

            public event EventHandler Disposed;
            public void Dispose()
            {
                var tmp = target;

                if (tmp != null)
                {
                    // Same run-once guard as DisposingCode: the target is released before its own
                    // Dispose is called.
                    target = null;
                    tmp.Dispose();

                    if (Disposed != null)
                        Disposed.Invoke(tmp, EventArgs.Empty);
                }

            }

            public ISite Site
            {
                get
                {
                    return site;
                }
                set
                {
                    site = value;
                }
            }
        }

        public static void OnDisposingForm(this Control control, Action action)
        {
            AddComponentToControlOwner(control, new DisposingCode(action));
        }

        public static void RegisterDisposable(this Control control, IDisposable disposable)
        {
            AddComponentToControlOwner(control, new DisposableComponent(disposable));
        }

        /// <summary>
        /// Unlike the Control overloads, this adds to the given container immediately, with no
        /// search or waiting.
        /// </summary>
        public static void AddToContainer(this IDisposable disposable, IContainer container)
        {
            container.Add(new DisposableComponent(disposable));
        }

        static private void AddComponentToControlOwner(Control control, IComponent component)
        {
            Action work = () =>
                {
                    var container = FindContainer(control);

                    if (container != null)
                        container.Add(component);
                };

            // Before its handle exists the control may not yet sit under its owner, so the search
            // is deferred to HandleCreated.
            if (control.IsHandleCreated)
            {
                work.Invoke();
            }
            else
            {
                control.HandleCreated += (o, e) =>
                {
                    work.Invoke();
                };
            }

            // The search repeats on each parent change, so a moved control also registers with a
            // container held by its new ancestors.
            control.ParentChanged += (o, e) =>
                {
                    work.Invoke();
                };
        }


        private static IContainer FindContainer(Control control)
        {
            IContainer container = null;

            for (var current = control; current != null; current = current.Parent)
            {
                // GetType().GetField only sees fields declared on the runtime type itself, not
                // private fields of base classes. The first non-null IContainer found going upward
                // wins, and null means the component is not added.
                var fieldInfo = current.GetType().GetField("components", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.NonPublic);
                if (fieldInfo != null)
                {
                    container = fieldInfo.GetValue(current) as IContainer;
                    if (container != null)
                        break;
                }
            }

            return container;
        }
    }
}
