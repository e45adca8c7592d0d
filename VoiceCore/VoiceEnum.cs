namespace VoiceCore
{
    /// <summary>
    /// The voice preset last picked; the save path refuses DefaultVoice.
    /// </summary>
    public enum VoiceEnum
    {
        DefaultVoice,
        Minions,
        BoyVoice2,
        GirlVoice1,
        GirlVoice2,
        GirlVoice3
    }
}
