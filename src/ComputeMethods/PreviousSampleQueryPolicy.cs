namespace FendaVia.Em2s.ComputeMethods
{
    /// <summary>
    /// None is zero, the value an unset policy takes.
    /// </summary>
    public enum PreviousSampleQueryPolicy
    {
        None,
        WhenNoSampleAtStartTime,
        Always
    }
}
