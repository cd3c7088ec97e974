// Stand-in for the game engine's (UnityEngine 4.x) components and services that the game's
// scripts call: they keep their values and draw, play or render nothing.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Camera.main here returns any Camera in the scene, unlike Unity, where it is the first
    /// enabled camera tagged MainCamera.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        /// <summary>The scene's camera.</summary>
        public static Camera main { get { return (Camera)FindObjectOfType(typeof(Camera)); } }
    }

    public sealed class Light : Behaviour
    {
        public Color color = new Color(1, 1, 1);
        public float intensity = 1;
    }

    public sealed class Material : Object
    {
        public Color color = new Color(1, 1, 1);
    }

    public sealed class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
        /// <summary>
        /// Both names give one shared object here. In Unity, reading material gives the renderer
        /// its own copy.
        /// </summary>
        public Material sharedMaterial { get { return material; } set { material = value; } }
    }

    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        /// <summary>The last clip played.</summary>
        public AudioClip clip;

        /// <summary>
        /// This sets clip and plays nothing, unlike Unity, where PlayOneShot leaves clip unchanged.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { this.clip = clip; }
        public void Stop() { }
    }

    public sealed class InteractiveCloth : Component
    {
        public bool isTeared;
        public float tearFactor;
    }

    public static class Gizmos
    {
        public static Color color;
        /// <summary>The last line drawn.</summary>
        public static Vector3 lineFrom, lineTo;

        public static void DrawLine(Vector3 from, Vector3 to) { lineFrom = from; lineTo = to; }
    }

    /// <summary>Kept in memory for the run.</summary>
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static string GetString(string key) { return values.TryGetValue(key, out object v) && v is string s ? s : string.Empty; }
        public static void SetString(string key, string value) { values[key] = value; }
        public static int GetInt(string key) { return values.TryGetValue(key, out object v) && v is int i ? i : 0; }
        public static void SetInt(string key, int value) { values[key] = value; }
    }

    public static class Application
    {
        /// <summary>
        /// This is always false here. In Unity it is true when running in the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
    }

    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    /// <summary>Posts the form's fields over HTTP; the answer arrives while frames run.</summary>
    public sealed class WWW
    {
        private static readonly HttpClient Client = new HttpClient();
        private volatile bool _done;
        private volatile string _error;
        private string _text = string.Empty;

        public WWW(string url, WWWForm form)
        {
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await Client.PostAsync(url, new FormUrlEncodedContent(form.fields)))
                    {
                        _text = await response.Content.ReadAsStringAsync();
                        _error = response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (HttpRequestException exception)
                {
                    _error = exception.Message;
                }
                _done = true;
            });
        }

        public bool isDone { get { return _done; } }
        public string error { get { return _error; } }
        public string text { get { return _text; } }

        public void Dispose() { }
    }

    public static class Screen
    {
        public static int width = 1024;
        public static int height = 768;
    }
}

namespace UnityScript.Lang
{
    /// <summary>The scripting language's growable array.</summary>
    public class Array : System.Collections.ArrayList
    {
        public System.Array ToBuiltin(System.Type type) { return ToArray(type); }
    }
}
