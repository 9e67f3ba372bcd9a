/*
 * Declares an empty sealed class that has no members and holds no state.
 */
namespace FendaVia.Em2s.CentralApplication.Agents
{
	public sealed class ApplicationInstanceStartedInfo
	{
	}
}
