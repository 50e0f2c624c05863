using System;
using System.IO;
using System.Reflection;
using System.Text;
using Pellabex.Outpost;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.Input;
using Pellabex.Outpost.Game.Message;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Levels;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Outpost.Pooling;
using Pellabex.Outpost.Cutscene;
using Pellabex.Parzival.Coroutines;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;
using static Game.Tests.EngineTest;
using SceneManager = UnityEngine.SceneManagement.SceneManager;
using Scene = UnityEngine.SceneManagement.Scene;

namespace Game.Tests.Match
{
    /// <summary>
    /// A match against the server stand-in: the app bootstrapped from the Player's Main scene, then
    /// OutpostApp.SwitchScene(Game). The scenes are not written, so the objects they would hold are
    /// built here when the engine loads them: the pools in Main, GameController with its views and
    /// input in the battle scene, a RuntimeTileManager (and lightmap manager) in each arena scene.
    /// </summary>
    internal sealed class Battle : IDisposable
    {
        public const int UserId = 1, BotId = 2;

        /// <summary>The battle scene's baked lightmap.</summary>
        public static readonly Texture2D Lightmap = new Texture2D(4, 4);

        public readonly ServerStandIn Server;
        public readonly OutpostApp App;
        public GameController Controller;
        public GameView View;
        public GameUIView UI;
        public GameInputManager Input;
        public com.just.joystick.Joystick Joystick, SecondaryJoystick;

        public Battle(GameMode mode = GameMode.Supply, GameUserMode userMode = GameUserMode.Player, bool switchScene = true, params string[] failures)
        {
            Server = new ServerStandIn(failures);
            App = StartApp(Server);
            // Objects that outlive the Main scene while it is disabled for the battle.
            foreach (var keep in new Component[] { CoroutineManager.Instance, Build<OutpostGameObjectPoolManager>("Pools"), Build<VfxPoolContainer>("Vfx") })
            {
                UnityEngine.Object.DontDestroyOnLoad(keep.gameObject);
                keep.gameObject.SetActive(true);
            }
            SceneManager.sceneLoaded += OnSceneLoaded;
            if (switchScene)
            {
                App.SwitchScene(OutpostScene.Game, new GameSceneData(mode, userMode));
            }
        }

        public Pellabex.Senso.Model.Game Game => Controller.Game;

        public Mercenary Mercenary(int id) => Game.Mercenaries[id];

        /// <summary>Runs frames until the match is matched, both MercenaryIn are applied and MatchmakingComplete has
        /// started the countdown.</summary>
        public Battle Matched()
        {
            RunUntil(() => Controller != null && Controller.State == GameControllerState.Matched && Game?.Mercenaries.Count == 2 && Game.State == GameState.Countdown, "the match was not matched");
            return this;
        }

        /// <summary>Runs frames until the stand-in's GameStart and GameResume have started the match.</summary>
        public Battle Started()
        {
            RunUntil(() => Controller != null && Controller.State == GameControllerState.Started, "the match did not start", 15);
            return this;
        }

        /// <summary>Matched, then the match started at once by GameStart (both mercenaries at their spawns) and
        /// GameResume, as the stand-in sends them after its countdown, and a frame run.</summary>
        public Battle Begun()
        {
            Matched();
            Feed(GameMessageProcessor.ProcessGameStartMessage, (byte)0, UserId, new Point(4, 0, 4), 45f, BotId, new Point(19, 0, 19), 225f);
            Feed(GameMessageProcessor.ProcessGameResumeMessage);
            FrameLoop.Tick();
            return this;
        }

        public void Dispose()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            FrameLoop.Reset();
            Server.Dispose();
        }

        /// <summary>Entity info as the readers take it: float angle, Point position, Point speed, float target
        /// linear speed.</summary>
        public sealed class Info
        {
            public Point Position;
            public float Angle;
        }

        public static Info At(float x, float z, float angle = 0) => new Info { Position = new Point(x, 0, z), Angle = angle };

        /// <summary>Feeds one server message to its processor, its payload written value by value in the layout of
        /// game.md §2.5 (BinaryWriter's encodings; a Point as three floats), and checks that all of it was read.</summary>
        public void Feed(GameController.MessageProcessor processor, params object[] payload)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream, Encoding.UTF8);
            foreach (var value in payload)
            {
                switch (value)
                {
                    case int v: w.Write(v); break;
                    case uint v: w.Write(v); break;
                    case long v: w.Write(v); break;
                    case float v: w.Write(v); break;
                    case byte v: w.Write(v); break;
                    case bool v: w.Write(v); break;
                    case string v: w.Write(v); break;
                    case Point v: w.Write(v.X); w.Write(v.Y); w.Write(v.Z); break;
                    case Info v: w.Write(v.Angle); Write(w, v.Position); Write(w, new Point(0, 0, 0)); w.Write(0f); break;
                    default: throw new ArgumentException(value.GetType().Name);
                }
            }
            stream.Position = 0;
            processor(new BinaryReader(stream), Controller, Game, View, UI);
            Assert.Equal(stream.Length, stream.Position);
        }

        private static void Write(BinaryWriter w, Point p)
        {
            w.Write(p.X);
            w.Write(p.Y);
            w.Write(p.Z);
        }

        private void OnSceneLoaded(Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            if (scene.buildIndex == 1)
            {
                BuildBattleScene(scene);
            }
            else if (scene.name.StartsWith("Arena0"))
            {
                // The lobby map is 12 tiles wide, the arena 24 with a breakable wall on its diagonal x + z = 23.
                int size = scene.name.EndsWith("Matchmaking") ? 12 : 24;
                var tiles = Build<RuntimeTileManager>(scene.name, ("width", size), ("height", size), ("mapTexture", new Texture2D(size, size)));
                for (int x = 8; x <= 15 && size == 24; x++)
                {
                    var tile = new GameObject($"Wall_{x}");
                    tile.transform.SetParent(tiles.transform, false);
                    tile.transform.position = new Vector3(x, 0, 23 - x);
                }
                if (size == 24)
                {
                    SetField(tiles.gameObject.AddComponent<RuntimeLightmapManager>(), "lightmapColors", new[] { Lightmap });
                }
                SceneManager.MoveGameObjectToScene(tiles.gameObject, scene);
                tiles.gameObject.SetActive(true);
            }
        }

        private void BuildBattleScene(Scene scene)
        {
            SceneManager.MoveGameObjectToScene(BuildUiRoot(), scene);
            var eventSystem = new GameObject("EventSystem");
            eventSystem.AddComponent<UnityEngine.EventSystems.EventSystem>();
            SceneManager.MoveGameObjectToScene(eventSystem, scene);

            var camera = Build<GameCamera>("GameCamera");
            camera.gameObject.AddComponent<ShakeModifier>();
            var unityCamera = new GameObject("Camera") { tag = "MainCamera" };
            unityCamera.AddComponent<UnityEngine.Camera>();
            unityCamera.transform.SetParent(camera.transform, false);

            UI = Build<GameUIView>("GameUIView");
            var survival = Field<SurvivalScoreView>(UI, "survivalScoreView");
            FieldOf(typeof(SurvivalScoreView), "compassPrefabGameObject").SetValue(survival, Prefab<CompassView>(typeof(Canvas)).gameObject);
            FieldOf(typeof(SurvivalScoreView), "shrinkCompassPrefabGameObject").SetValue(survival, Prefab<ShrinkCompassView>(typeof(Canvas)).gameObject);
            UI.gameObject.AddComponent<Canvas>();
            Joystick = Field<com.just.joystick.Joystick>(UI.ControlView, "joystick");
            SecondaryJoystick = Field<com.just.joystick.Joystick>(UI.ControlView, "secondaryJoystick");

            View = Build<GameView>("GameView",
                ("matchmakingCutscenePrefabGameObject", MatchmakingCutscene()),
                ("landingCutscenePrefabGameObject", Prefab<CutsceneController>(typeof(PlayableDirector)).gameObject));
            foreach (var area in new Component[] { Field<ShrinkAreaView>(View, "shrinkAreaView"), Field<ShrinkTargetAreaView>(View, "shrinkTargetAreaView") })
            {
                FieldOf(area.GetType(), "arcLength").SetValue(area, 0.5f);
                area.gameObject.AddComponent<MeshFilter>();
                area.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
                area.gameObject.SetActive(false);
            }
            Field<GameObject>(Field<ShrinkAreaView>(View, "shrinkAreaView"), "stormOverlay").AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            Input = Build<GameInputManager>("GameInputManager", ("joystick", Joystick), ("secondaryJoystick", SecondaryJoystick));
            Controller = Build<GameController>("GameController", ("gameView", View), ("gameUIView", UI), ("gameInputManager", Input));

            foreach (Component root in new Component[] { camera, UI, View, Input, Controller })
            {
                SceneManager.MoveGameObjectToScene(root.gameObject, scene);
                root.gameObject.SetActive(true);
            }
        }

        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>The waiting cutscene: a director whose loop timeline binds its "Mercenary" output to a stand-in
        /// model with hips, which PlayLoop replaces with the user's mercenary.</summary>
        private static GameObject MatchmakingCutscene()
        {
            var cutscene = Prefab<MatchmakingCutsceneController>(typeof(PlayableDirector));
            var stand = new GameObject("Mercenary");
            new GameObject("hips").transform.SetParent(stand.transform, false);
            stand.transform.SetParent(cutscene.transform, false);
            var track = ScriptableObject.CreateInstance<TimelineAsset>();
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            object output = new PlayableBinding();
            FieldOf(typeof(PlayableBinding), "m_StreamName").SetValue(output, "Mercenary");
            FieldOf(typeof(PlayableBinding), "m_SourceObject").SetValue(output, track);
            Field<System.Collections.Generic.List<PlayableBinding>>(timeline, "m_Outputs").Add((PlayableBinding)output);
            FieldOf(typeof(TimelineAsset), "m_Duration").SetValue(timeline, 10.0);
            cutscene.GetComponent<PlayableDirector>().SetGenericBinding(track, stand);
            FieldOf(typeof(MatchmakingCutsceneController), "loopTimeline").SetValue(cutscene, timeline);
            return cutscene.gameObject;
        }

        /// <summary>An object holding T as a prefab field names it: its own object is active, but it sits under an
        /// inactive holder, so only its instances wake.</summary>
        private static T Prefab<T>(params Type[] with) where T : Component
        {
            var holder = new GameObject("Prefab");
            holder.SetActive(false);
            var go = new GameObject(typeof(T).Name);
            go.transform.SetParent(holder.transform, false);
            foreach (var type in with)
            {
                go.AddComponent(type);
            }
            return go.AddComponent<T>();
        }

        /// <summary>
        /// An inactive object with T, its given fields set, and every other serialized field that
        /// holds a game object or a component filled with a child object built the same way.
        /// </summary>
        public static T Build<T>(string name, params (string, object)[] fields) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var component = go.AddComponent<T>();
            foreach (var (field, value) in fields)
            {
                FieldOf(typeof(T), field).SetValue(component, value);
            }
            Wire(component, 0);
            return component;
        }

        private static void Wire(Component component, int depth)
        {
            if (depth > 4)
            {
                return;
            }
            for (var type = component.GetType(); type != null && type.Assembly != typeof(Component).Assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(Flags | BindingFlags.DeclaredOnly))
                {
                    if ((!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) || field.GetValue(component) as UnityEngine.Object != null)
                    {
                        continue;
                    }
                    if (field.FieldType == typeof(Sprite))
                    {
                        field.SetValue(component, Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero));
                        continue;
                    }
                    var fieldType = field.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : field.FieldType;
                    if (fieldType == typeof(GameObject) || fieldType == typeof(Transform) || fieldType == typeof(RectTransform))
                    {
                        var child = Child(component, field.Name);
                        field.SetValue(component, fieldType == typeof(GameObject) ? child : child.transform);
                    }
                    else if (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract)
                    {
                        var child = Child(component, field.Name);
                        var value = child.GetComponent(fieldType) ?? child.AddComponent(fieldType);
                        if (value is Pellabex.Parzival.UI.View.BaseUIView)
                        {
                            child.AddComponent<Canvas>();
                        }
                        else if (value is UnityEngine.UI.Button)
                        {
                            child.AddComponent<UnityEngine.UI.Image>();
                        }
                        field.SetValue(component, value);
                        Wire(value, depth + 1);
                    }
                }
            }
        }

        private static GameObject Child(Component parent, string name)
        {
            var child = new GameObject(name);
            child.AddComponent<RectTransform>();
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
