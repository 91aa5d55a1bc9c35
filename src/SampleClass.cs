/*
 * Implements ISampleInterface with empty constructors, an empty method and two auto-properties, so
 * it only stores property values.
 */
using System;

namespace Universe.IoC
{
    internal class SampleClass : ISampleInterface
    {
        public SampleClass()
        { }

        public SampleClass(int arg1, String arg2)
        { }

        public void InitializeMe(decimal arg, ILogger arg2)
        { }


        public object MyProperty
        {
            get;
            set;
        }

        public String MyStringProperty { get; set; }
    }
}
