using System;

namespace VoiceCore.Effects
{
    /// <summary>
    /// Binds a value to one parameter of an effect. Setting SliderValue writes the parameter and
    /// raises ValueChanged, on which the owner makes the effect read its parameters again.
    /// </summary>
    public class EffectSlider
    {
        private Slider slider;

        public event Action ValueChanged;

        public void Initialize(Slider slider)
        {
            this.slider = slider;
        }

        public float SliderValue
        {
            get => slider.Value;
            set
            {
                slider.Value = value;
                ValueChanged?.Invoke();
            }
        }
    }
}
