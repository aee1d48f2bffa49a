/*
 * Contract with Start, Stop and an IsRunning check for a service.
 */
namespace CabClients;
public interface IForegroundService
{
    void Start();

    void Stop();

    bool IsRunning();
}
