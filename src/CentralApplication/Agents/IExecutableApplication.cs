/*
 * Starts and stops an application instance; each call takes a start or stop info and returns an
 * info describing the result.
 */
namespace FendaVia.Em2s.CentralApplication.Agents
{
    public interface IExecutableApplication
    {
        ApplicationInstanceStartedInfo Start(ExecutableApplicationStartInfo startInfo);
        ApplicationInstanceStoppedInfo Stop(ExecutableApplicationStopInfo stopInfo);
    }
}
