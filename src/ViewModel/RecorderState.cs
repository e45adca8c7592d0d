/*
 * Names three recorder states: not recording, recording and paused.
 */
namespace VoiceChanger.ViewModel
{
    public enum RecorderState
    {
        NotRecording,
        Recording,
        Paused
    }
}
