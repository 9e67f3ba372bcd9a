/*
 * String tag constants marking hidden types and required members.
 */
namespace FendaVia.Em2s.Metadata
{
    public static class MetadataTags
    {
        public const string HiddenType = "em2s.hidden-type";
        public const string RequiredMember = "em2s.required";
    }
}
