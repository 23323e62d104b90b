/*
 * Raises OnAudioServiceStatus with the service's start-automatic and running flags between Start
 * and Stop.
 */
namespace LensControlService.MtrSettings;

public interface IMtrAudioServiceWatcher
{
    event Action<bool, bool>? OnAudioServiceStatus;

    void Start(CancellationToken cancellationToken);

    void Stop();
}
