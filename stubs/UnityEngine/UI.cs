// Stand-in for Unity's UI components, written from what the scripts call.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Button : Behaviour
    {
    }

    public class Slider : Behaviour
    {
        private float _value;

        public float maxValue { get; set; } = 1;

        // Kept between 0 and maxValue.
        public float value
        {
            get => _value;
            // The floor is always 0; Unity has minValue.
            set => _value = System.Math.Clamp(value, 0, maxValue);
        }
    }
}
