/*
 * Tests ConfigurationContainer. Register keeps one factory per type, and a later registration
 * replaces an earlier one. Resolve runs the factory, or returns the type's default when none is
 * registered, while ResolveRequired throws. A factory may resolve other types through the same
 * container. A cycle of factories throws with the chain of type names and leaves the container
 * usable. The last test checks that two threads resolving one type at once are not taken for a
 * cycle.
 */
using System.Threading;
using Xunit;

namespace Universe.IoC.Tests
{
    public class ConfigurationContainerTests
    {
        [Fact]
        public void Resolve_ReturnsWhatTheFactoryMakes_WhichMayResolveItsDependency()
        {
            var container = new ConfigurationContainer();
            var sample = new SampleClass();
            container.Register(() => sample);
            // The lookup of SampleClass runs only when ISampleInterface is resolved, so the two
            // factories form a chain.
            container.Register<ISampleInterface>(() => container.Resolve<SampleClass>());

            Assert.Same(sample, container.Resolve<ISampleInterface>());
        }

        [Fact]
        public void Resolve_WithNothingRegistered_ReturnsDefault()
        {
            var container = new ConfigurationContainer();

            // The default of an interface type is null.
            Assert.Null(container.Resolve<ISampleInterface>());
        }

        [Fact]
        public void Register_Again_ReplacesTheEarlierFactory()
        {
            var container = new ConfigurationContainer();
            var second = new SampleClass();
            container.Register(() => new SampleClass());
            container.Register(() => second);

            Assert.Same(second, container.Resolve<SampleClass>());
        }

        [Fact]
        public void ResolveRequired_ReturnsWhatTheFactoryMakes()
        {
            var container = new ConfigurationContainer();
            var sample = new SampleClass();
            container.Register<ISampleInterface>(() => sample);

            Assert.Same(sample, container.ResolveRequired<ISampleInterface>());
        }

        [Fact]
        public void ResolveRequired_WithNothingRegistered_Throws()
        {
            var container = new ConfigurationContainer();

            var e = Assert.Throws<ConfigurationContainer.ConfigurationException>(() => container.ResolveRequired<ISampleInterface>());
            // The message uses the namespace-qualified type name.
            Assert.Equal("Implementation of 'Universe.IoC.ISampleInterface' is not provided", e.Message);
        }

        [Fact]
        public void Resolve_CircularFactories_ThrowsWithTheChain_AndLeavesTheChainClean()
        {
            var container = new ConfigurationContainer();
            container.Register<ISampleInterface>(() => container.Resolve<SampleClass>());
            // This cast is never reached: entering ISampleInterface a second time while it is
            // still being resolved is what throws.
            container.Register(() => (SampleClass)container.Resolve<ISampleInterface>());

            var e = Assert.Throws<ConfigurationContainer.ConfigurationException>(() => container.Resolve<ISampleInterface>());
            Assert.Equal(
                "Circular reference detected by resolving 'Universe.IoC.ISampleInterface'. Stack is " +
                "Universe.IoC.ISampleInterface --> Universe.IoC.SampleClass --> Universe.IoC.ISampleInterface",
                e.Message);

            var sample = new SampleClass();
            // This plain factory breaks the cycle. If the failed resolution had left types marked
            // as in progress, the next Resolve would throw again.
            container.Register(() => sample);
            Assert.Same(sample, container.Resolve<ISampleInterface>());
        }

        [Fact]
        public void Resolve_TheSameTypeOnTwoThreadsAtOnce_IsNoCycle()
        {
            var container = new ConfigurationContainer();
            var entered = new ManualResetEvent(false);
            var release = new ManualResetEvent(false);
            // The factory reads first when it runs, so only the spawned thread blocks in it, and
            // the main thread passes straight through.
            Thread first = null;
            container.Register(() =>
            {
                if (Thread.CurrentThread == first)
                {
                    entered.Set();
                    // This holds the first thread inside the SampleClass factory, so the type is
                    // mid-resolution there while the main thread resolves it.
                    release.WaitOne();
                }
                return new SampleClass();
            });
            first = new Thread(() => container.Resolve<SampleClass>());
            first.Start();
            entered.WaitOne();

            try
            {
                // If the in-progress chain were shared across threads, this would throw as
                // circular instead of returning an instance.
                Assert.NotNull(container.Resolve<SampleClass>());
            }
            finally
            {
                // Releasing in finally lets Join return even when the assertion fails.
                release.Set();
                first.Join();
            }
        }
    }
}
