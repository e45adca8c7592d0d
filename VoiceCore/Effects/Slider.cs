namespace VoiceCore.Effects
{
    /// <summary>
    /// One parameter of an effect: its description and its current value.
    /// </summary>
    public class Slider
    {
        public Slider(string description, float value)
        {
            Description = description;
            Value = value;
        }

        public string Description { get; }

        public float Value { get; set; }
    }
}
