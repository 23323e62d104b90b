/*
 * Results of the audio service check: ready, or one of three failure reasons.
 */
namespace LensControlService.MtrSettings;

public enum AudioServiceSettingStatus
{
    AudioServiceReady,
    AudioServiceNotInstalled,
    AudioServiceNotConfigured,
    AudioServiceNotMicrosoftTeamsRoom
}
