namespace Universe.IoC
{
    /// <summary>
    /// Contract of the test fixture SampleClass; nothing calls a member of it.
    /// </summary>
    internal interface ISampleInterface
    {
    }
}
