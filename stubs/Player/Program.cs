// Stand-in for the Unity player: builds the Main scene's start objects (what the scene file would hold), then runs the
// engine stand-in's frame loop until the game quits or the given seconds have passed.
using System;
using System.Globalization;
using System.Reflection;
using Pellabex.Outpost;
using Pellabex.Parzival.Audio;
using Pellabex.Parzival.Coroutines;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;

namespace Player
{
    public static class Program
    {
        private static readonly string[] UiLayers = { "Backgroud", "Middlegroud", "Foreground", "Uberground" };

        public static int Main(string[] args)
        {
            var seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 60f;
            BuildMainScene();
            FrameLoop.Run(seconds);
            if (!FrameLoop.QuitRequested)
            {
                Application.Quit();
            }
            return 0;
        }

        /// <summary>The Main scene's start objects: the [UI] root with one canvas per UILayer, the event system,
        /// CoroutineManager, AudioManager with its mixer and reference source, and OutpostApp.</summary>
        public static OutpostApp BuildMainScene()
        {
            var uiRoot = new GameObject("[UI]");
            uiRoot.AddComponent<RectTransform>();
            foreach (var layer in UiLayers)
            {
                var canvas = new GameObject(layer);
                canvas.AddComponent<RectTransform>();
                canvas.AddComponent<Canvas>();
                canvas.transform.SetParent(uiRoot.transform, false);
            }

            var eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
            new GameObject("CoroutineManager").AddComponent<CoroutineManager>();

            var audio = new GameObject("AudioManager");
            audio.SetActive(false);
            var audioManager = audio.AddComponent<AudioManager>();
            var mixer = new AudioMixer();
            SetField(audioManager, "audioMixer", mixer);
            SetField(audioManager, "masterAudioMixerGroup", new AudioMixerGroup());
            // The reference source sits on its own child: the pool clones its object, which must not carry the manager.
            var referenceSource = new GameObject("ReferenceSource");
            referenceSource.transform.SetParent(audio.transform, false);
            SetField(audioManager, "referenceSource", referenceSource.AddComponent<AudioSource>());
            audio.SetActive(true);

            var app = new GameObject("OutpostApp");
            app.SetActive(false);
            var outpostApp = app.AddComponent<OutpostApp>();
            SetField(outpostApp, "eventSystem", eventSystem);
            app.SetActive(true);
            return outpostApp;
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .SetValue(target, value);
        }
    }
}
