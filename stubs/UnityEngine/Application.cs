// Stand-in for Unity's engine services that the scripts call: application, display, random numbers,
// JSON and the inspector's Header attribute. Written from what the scripts call.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        private static NetworkReachability? _reachability;

        // This machine's network state, unless a test has set it.
        public static NetworkReachability internetReachability
        {
            get => _reachability ?? (NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable);
            // Unity's internetReachability has no setter; this stub adds one so a test can force a
            // state.
            set => _reachability = value;
        }

        // No browser here: the URL is printed.
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
        }

        public static void Quit()
        {
            Engine.Quit = true;
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    // A stand-in display of 1920 x 1080 whose window keeps the size it is set to.
    public static class Screen
    {
        /// <summary>
        /// Fixed here; Unity gives the monitor's real resolution.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Random
    {
        public static int Range(int minInclusive, int maxExclusive)
        {
            return System.Random.Shared.Next(minInclusive, maxExclusive);
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj.GetType().GetFields().ToDictionary(f => f.Name, f => f.GetValue(obj) ?? ""));
        }

        // Fills the public fields of a T made without its constructor; text that is not JSON is an ArgumentException.
        public static T FromJson<T>(string json)
        {
            object result = RuntimeHelpers.GetUninitializedObject(typeof(T));
            try
            {
                foreach (JsonProperty property in JsonDocument.Parse(json).RootElement.EnumerateObject())
                {
                    FieldInfo field = typeof(T).GetField(property.Name);
                    field?.SetValue(result, property.Value.Deserialize(field.FieldType));
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException(e.Message, e);
            }
            return (T)result;
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        // Degrees about z, then x, then y.
        public static Quaternion Euler(float x, float y, float z)
        {
            return Turn(0, 1, 0, y) * Turn(1, 0, 0, x) * Turn(0, 0, 1, z);
        }

        private static Quaternion Turn(float x, float y, float z, float degrees)
        {
            float sin = MathF.Sin(degrees * MathF.PI / 360), cos = MathF.Cos(degrees * MathF.PI / 360);
            return new Quaternion(x * sin, y * sin, z * sin, cos);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The text is dropped; Unity keeps it in a header field.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }
}
