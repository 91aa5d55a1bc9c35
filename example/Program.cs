/*
 * Shows the container and the lifetime helpers together. Main registers a string factory and a
 * Greeter factory, prints the greeting, then prints the exception message ResolveRequired gives
 * for a type with no factory. It then runs a form that closes itself once shown; a cleanup
 * callback and a Resource are tied to that form's button. Finally a Resource is added to a
 * standalone Container, which is then disposed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Universe.IoC;

namespace Example
{
    class Greeter
    {
        readonly string name;

        public Greeter(string name)
        {
            this.name = name;
        }

        public string Greet()
        {
            return "Hello, " + name + "!";
        }
    }

    class Resource : IDisposable
    {
        readonly string name;

        public Resource(string name)
        {
            this.name = name;
        }

        public void Dispose()
        {
            // Writing a line here lets the demo output show when each resource gets disposed.
            Console.WriteLine(name + " disposed");
        }
    }

    /// <summary>
    /// Written as the designer writes a form: a private components container and the Dispose override.
    /// </summary>
    class MainForm : Form
    {
        /// <summary>
        /// FormLifetimeTests expect OnDisposingForm cleanup to run for a form with this
        /// designer-style field and not for a plain Form, so keep it.
        /// </summary>
        private IContainer components = new Container();
        private Button button = new Button();

        public MainForm()
        {
            Controls.Add(button);
            button.OnDisposingForm(() => Console.WriteLine("cleanup code ran"));
            button.RegisterDisposable(new Resource("form's resource"));
            // Closing on Shown ends Application.Run without waiting for the user.
            Shown += (sender, e) => Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    static class Program
    {
        static void Main()
        {
            var configuration = new ConfigurationContainer();
            configuration.Register(() => "world");
            // The string is resolved each time this factory runs, not at registration, so it uses
            // whatever string factory is registered at that moment.
            configuration.Register(() => new Greeter(configuration.Resolve<string>()));
            Console.WriteLine(configuration.Resolve<Greeter>().Greet());

            try
            {
                // Nothing is registered for IFormatProvider, so this throws, and the message names
                // the missing type.
                configuration.ResolveRequired<IFormatProvider>();
            }
            catch (ConfigurationContainer.ConfigurationException e)
            {
                Console.WriteLine(e.Message);
            }

            Application.Run(new MainForm());

            var container = new Container();
            // FormLifetimeTests expect disposing the container to dispose the added object exactly
            // once.
            new Resource("container's resource").AddToContainer(container);
            container.Dispose();
        }
    }
}
