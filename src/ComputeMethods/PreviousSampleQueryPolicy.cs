namespace FendaVia.Em2s.ComputeMethods
{
    /// <summary>
    /// None is zero, the value an unset policy takes. Never, OnlyWhenBeginSampleIsMissing and
    /// AlwaysGetExistingEvenWhenAfterStartTime are the names some callers give None,
    /// WhenNoSampleAtStartTime and Always.
    /// </summary>
    public enum PreviousSampleQueryPolicy
    {
        None,
        WhenNoSampleAtStartTime,
        Always,
        Never = None,
        OnlyWhenBeginSampleIsMissing = WhenNoSampleAtStartTime,
        AlwaysGetExistingEvenWhenAfterStartTime = Always
    }
}
