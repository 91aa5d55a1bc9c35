/*
 * Tests Lazy.Get. The test expects a second call with the same key to return the first caller's
 * instance, and reusing a key for another type to throw InvalidOperationException. Each test uses
 * its own key.
 */
using System;
using Xunit;

namespace Universe.IoC.Tests
{
    public class LazyTests
    {
        [Fact]
        public void Get_KeepsTheFirstCallersInstance()
        {
            var first = Lazy.Get("LazyTests.first", () => new SampleClass());

            Assert.Same(first, Lazy.Get("LazyTests.first", () => new SampleClass()));
        }

        [Fact]
        public void Get_AKeyReusedWithAnotherType_Throws()
        {
            Lazy.Get("LazyTests.typed", () => new SampleClass());

            Assert.Throws<InvalidOperationException>(() => Lazy.Get("LazyTests.typed", () => "other"));
        }
    }
}
