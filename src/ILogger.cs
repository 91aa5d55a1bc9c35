namespace Universe.IoC
{
    /// <summary>
    /// Logger that SampleClass.InitializeMe takes; nothing calls a member of it.
    /// </summary>
    internal interface ILogger
    {
    }
}
