// The start example, continued: the scene objects beside each scene's root view and the children of
// the prefabs that hold more than their view, as the game's scenes and prefabs hold them. No art is in
// this build: a sprite, a model or a widget's look is a blank placeholder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The children that a prefab holds beside its view (a form or popup prefab, by "Forms/X" or "Popups/X").
        /// </summary>
        static readonly Dictionary<string, Action<GameObject>> PrefabParts = new Dictionary<string, Action<GameObject>>
        {
            { "Forms/EmbassyForm", EmbassyFormParts },
            { "Forms/QuestInfoForm", QuestInfoFormParts },
        };

        /// <summary>
        /// The main scene's objects beside its root view: the map (GlobalMapView with its item controllers, two
        /// scroll controllers and the map utilities) and its navigation (GlobalMapNavigationView), the in-game
        /// notification (toast) view, the developer popup's opener and the tutorial's wizard manager.
        /// </summary>
        static void CreateMainSceneObjects()
        {
            // The map's utilities, of both stacks: the units' controller is the Base stack's, with its own scroll controller.
            var map = Node(null, "GlobalMap", "Assets.Views.NGUI.Controls.MainScene.Map.GlobalMapUtils", "Assets.Views.Base.Controls.MainScene.Map.GlobalMapUtils");
            map.SetActive(false);
            var templates = Node(map.transform, "Templates");
            templates.SetActive(false);
            var tile = Node(templates.transform, "Tile", "Assets.Views.NGUI.Controls.MainScene.Map.Controls.GlobalMapTileView");
            Link(tile.transform, tile.transform, 0);
            foreach (var name in new[] { "Controller", "ControllerTowers" })
            {
                var scroll = Node(map.transform, name, "Assets.Views.NGUI.Controls.MainScene.Map.GlobalMapScrollViewController");
                var controller = scroll.GetComponents<MonoBehaviour>()[0];
                var view = Node(scroll.transform, "View", "Assets.Views.NGUI.Extensions.Cameras.DragCamera");
                view.AddComponent<Camera>();
                FillSerialized(view.AddComponent(_game.GetType("Assets.Views.NGUI.Extensions.Animations.Tweens.TweenCameraZoom")), 0);
                var bounds = Node(view.transform, "ViewBounds").AddComponent<UIWidget>();
                bounds.width = 1280;
                bounds.height = 720;
                Set(controller, "View", view.GetComponents<MonoBehaviour>()[0]);
                Set(controller, "ViewBounds", bounds);
                Set(controller, "Template", tile);
                Set(controller, "TileSize", new Vector2(256, 256));
                Set(controller, "TileSprites", TileSprites());
                if (name == "ControllerTowers")
                {
                    Set(controller, "CellType", Enum.ToObject(Field(controller, "CellType").FieldType, 1));
                }
            }
            var mapView = map.AddComponent(_game.GetType("Assets.Views.NGUI.Controls.MainScene.Map.GlobalMapView"));
            FillSerialized(mapView, 0);
            Set(mapView, "Controller", map.transform.Find("Controller").GetComponents<MonoBehaviour>()[0]);
            Set(mapView, "ControllerTowers", map.transform.Find("ControllerTowers").GetComponents<MonoBehaviour>()[0]);
            foreach (var name in new[] { "Sectors", "Raids", "Locations", "TowerLocations", "Units" })
            {
                var field = Field(mapView, name);
                var items = Node(map.transform, name, NordsFirst(field.FieldType).FullName).GetComponent(field.FieldType);
                Set(mapView, name, items);
                var scroll = Field(mapView, "Controller").GetValue(mapView);
                if (Field(items, "ScrollView").FieldType.IsInstanceOfType(scroll))
                {
                    Set(items, "ScrollView", scroll);
                }
                var template = Node(templates.transform, name, ItemViewOf(field.FieldType).FullName);
                Link(template.transform, template.transform, 0);
                Set(items, "Template", template);
            }
            Set(Field(mapView, "TowerLocations").GetValue(mapView), "ScrollViewTower", Field(mapView, "ControllerTowers").GetValue(mapView));
            Link(map.transform, map.transform, 0);
            foreach (var baseScroll in map.GetComponentsInChildren(_game.GetType("Assets.Views.Base.Controls.MainScene.Map.GlobalMapScrollViewController"), true))
            {
                var baseTile = Node(templates.transform, "BaseTile", "Assets.Views.Base.Controls.MainScene.Map.Controls.GlobalMapTileView");
                Link(baseTile.transform, baseTile.transform, 0);
                Set(baseScroll, "Template", baseTile);
            }
            // The towers area's line and hex renderers draw with their prefab's mesh renderer and material: a blank placeholder here.
            foreach (var mesh in map.GetComponentsInChildren<MeshFilter>(true))
            {
                (mesh.GetComponent<MeshRenderer>() ?? mesh.gameObject.AddComponent<MeshRenderer>()).sharedMaterial = new Material((Shader)null);
            }
            map.SetActive(true);
            Log("creating GlobalMap (GlobalMapView with its controllers)");

            var navigation = Node(null, "GlobalMapNavigation");
            navigation.SetActive(false);
            var navigationView = navigation.AddComponent(_game.GetType("Assets.Views.NGUI.Controls.MainScene.Navigation.GlobalMapNavigationView"));
            FillSerialized(navigationView, 0);
            var rulerItem = Node(templates.transform, "RulerItem", "Assets.Views.NGUI.Controls.MainScene.Map.Rulers.GlobalMapRulerItem");
            Link(rulerItem.transform, rulerItem.transform, 0);
            foreach (var name in new[] { "RulersHorizontal", "RulersVertical" })
            {
                var ruler = Node(navigation.transform, name, Field(navigationView, name).FieldType.FullName).GetComponents<MonoBehaviour>()[0];
                Set(ruler, "Template", rulerItem);
                Set(ruler, "Type", Enum.ToObject(Field(ruler, "Type").FieldType, name == "RulersVertical" ? 1 : 0));
                Set(navigationView, name, ruler);
            }
            Link(navigation.transform, navigation.transform, 0);
            navigation.SetActive(true);
            Log("creating GlobalMapNavigation (GlobalMapNavigationView)");

            // The in-game notifications: one on the navigation layer, one over the forms (with its camera).
            var notifications = Node(null, "Notifications");
            notifications.SetActive(false);
            notifications.AddComponent<Camera>().enabled = false;
            foreach (var name in new[] { "ActionPanelNotificationView", "FormsNotificationView" })
            {
                var toast = Node(notifications.transform, name);
                var popup = Node(toast.transform, "Popup");
                popup.AddComponent<UIWidget>();
                popup.AddComponent<TweenHeight>();
                popup.AddComponent<AudioSource>();
                var content = Node(popup.transform, "Content");
                var view = toast.AddComponent(_game.GetType("Assets.Views.NGUI.Controls.MainScene.Notification." + name));
                FillSerialized(view, 0);
                Set(view, "Popup", popup);
                Set(view, "Content", content);
                popup.SetActive(false);
            }
            notifications.SetActive(true);
            Log("creating Notifications (ActionPanelNotificationView, FormsNotificationView)");

            Node(null, "DevelopmentPopupOpener", "Assets.Views.NGUI.Controls.DevelopmentPopupOpener");
            Log("creating DevelopmentPopupOpener");
        }

        /// <summary>
        /// Scene 3 (BattleGround): the battle controller with its view (BattleView), the heroes' controller,
        /// the battleground's corner and attack points, its starting shade and its result header. The units' and heroes' models
        /// are art: the battle controller asks for them by name, the units' ones from its units' folder (UnitModel).
        /// </summary>
        static void CreateBattleSceneObjects()
        {
            var battle = Node(null, "Battleground");
            battle.SetActive(false);
            var controller = battle.AddComponent(_game.GetType("Assets.Views.Base.Common.Animations.BattleController"));
            FillSerialized(controller, 0);
            Set(controller, "BattleView", Node(battle.transform, "BattleView", "Assets.Views.Base.Common.Animations.BattleView").GetComponents<MonoBehaviour>()[0]);
            Set(controller, "UnitsPrefabsDirectoryPath", UnitModels + "U_{0}");
            var points = Field(controller, "PositionPoints").GetValue(controller);
            var z = 0f;
            foreach (var name in new[] { "LeftTopCorner", "LeftAttackPoint", "RightAttackPoint", "RightBottomCorner" })
            {
                var point = Node(battle.transform, name);
                point.transform.localPosition = new Vector3(name == "RightBottomCorner" ? 10 : 0, 0, z);
                z += 3;
                Set(points, name, point);
            }
            var ui = Field(controller, "UiConfig").GetValue(controller);
            Set(ui, "Shade", Node(battle.transform, "Shade").AddComponent<UISprite>());
            var result = Node(battle.transform, "ResultBig");
            result.SetActive(false);
            Set(ui, "ResultBig", result.AddComponent<UIWidget>());
            Link(battle.transform, battle.transform, 0);
            battle.SetActive(true);
            Log("creating Battleground (BattleController, BattleView)");
        }

        /// <summary>The folder of the units' models that the battle controller loads (its UnitsPrefabsDirectoryPath).</summary>
        const string UnitModels = "Prefabs/Battle/Units/";

        /// <summary>
        /// A unit's model: its root moves it (TweenPosition), its child is the blank placeholder model (art) with its
        /// animator, standing in its Idle state, its clips (UnitModelClips) and its BattleUnitAnimationController.
        /// </summary>
        static GameObject UnitModel(string path)
        {
            GameObject unit;
            if (!_prefabs.TryGetValue(path, out unit))
            {
                unit = _prefabs[path] = Prefab(path, typeof(TweenPosition));
                var model = Node(unit.transform, "Model");
                var animator = model.AddComponent<Animator>();
                animator.Play("Idle");
                model.AddComponent<UnitModelClips>();
                var controller = model.AddComponent(_game.GetType("Assets.Views.Base.Common.Animations.BattleUnitAnimationController"));
                FillSerialized(controller, 0);
                Set(controller, "Animator", animator);
                Set(controller, "PositionTweener", unit.GetComponent<TweenPosition>());
            }
            return unit;
        }

        /// <summary>
        /// The placeholder unit model's clips (art): the state its animator's State parameter selects plays a clip of
        /// ClipSeconds; the clips of the states that end by an animation event (Attack, Fatality, TakeHit, Death) send
        /// that event (OnAction) to the model's scripts at their end.
        /// </summary>
        class UnitModelClips : MonoBehaviour
        {
            const float ClipSeconds = 0.5f;
            const string EndEvent = "OnAction";
            /// <summary>Attack, Fatality, TakeHit and Death, by their State values (SubBattleController.AnimationState).</summary>
            static readonly int[] EventStates = { 2, 3, 4, 5 };

            int _state;
            float _time;

            void Update()
            {
                var animator = GetComponent<Animator>();
                if (animator.GetInteger("State") != _state)
                {
                    _state = animator.GetInteger("State");
                    _time = 0;
                }
                var playing = _time < ClipSeconds;
                _time += Time.deltaTime;
                if (!playing || _time < ClipSeconds || !EventStates.Contains(_state))
                {
                    return;
                }
                foreach (var script in GetComponents<MonoBehaviour>())
                {
                    var handler = script.GetType().GetMethod(EndEvent, Type.EmptyTypes);
                    if (handler != null)
                    {
                        handler.Invoke(script, null);
                    }
                }
                // A state the event left (Idle, or the next one already set) plays afresh; a Death that stays ends its clip.
                if (animator.GetInteger("State") != _state)
                {
                    _state = animator.GetInteger("State");
                    _time = 0;
                }
            }
        }

        /// <summary>
        /// The values the scenes set that differ from the code's defaults: _AppView's AppSettings.ActivateWizard
        /// is on (a new player's tutorial runs).
        /// </summary>
        static void SetSceneValues(Component c)
        {
            var settings = c.GetType().GetField("Settings");
            if (settings != null && settings.FieldType.Name == "AppSettings")
            {
                Set(settings.GetValue(c), "ActivateWizard", true);
            }
        }

        /// <summary>The item view a map items controller makes from its template: the Nords one where the scene has it.</summary>
        static Type ItemViewOf(Type controller)
        {
            var t = controller;
            while (!t.IsGenericType)
            {
                t = t.BaseType;
            }
            return NordsFirst(t.GetGenericArguments()[0]);
        }

        /// <summary>The class the Nords scene holds for a field of that type: its Nords subclass if there is one.</summary>
        static Type NordsFirst(Type type)
        {
            return GameTypes().Where(v => !v.IsAbstract && type.IsAssignableFrom(v)).OrderBy(v => v.Name.StartsWith("Nords") ? 0 : 1).First();
        }

        /// <summary>
        /// EmbassyForm: its create-alliance tab (a TabDataContext on the form's Tabs) holds the AllianceLogoHelper,
        /// whose ranges are the emblem art's ids (placeholder ranges here, as no art is in this build).
        /// </summary>
        static void EmbassyFormParts(GameObject form)
        {
            var tab = Node(form.transform, "CreateAllianceTab", "Assets.Views.Base.Common.Bindings.Core.TabDataContext");
            var tabContext = tab.GetComponents<MonoBehaviour>()[0];
            Set(tabContext, "DataContext", form.GetComponents<MonoBehaviour>()[0]);
            Set(tabContext, "Path", BindingPath("Tabs"));
            Set(tabContext, "TabIndex", 2);
            var helper = Node(tab.transform, "AllianceLogoHelper", "Assets.Views.NGUI.Controls.AllianceLogoHelper").GetComponents<MonoBehaviour>()[0];
            Set(helper, "Path", BindingPath("#0"));
            Set(helper, "Backgrounds", new[] { 1, 8 });
            Set(helper, "BackgroundMasks", new[] { 5, 8 });
            Set(helper, "Colors", new[] { 1, 8 });
            Set(helper, "Icons", new[] { 1, 16 });
        }

        /// <summary>
        /// QuestInfoForm: its module loader (loaded on demand, as a child) and one module prefab per quest type
        /// (QuestsUtils.QuestType: achievement, buildings, technologies, troops, locations).
        /// </summary>
        static void QuestInfoFormParts(GameObject form)
        {
            var view = form.GetComponents<MonoBehaviour>()[0];
            var loader = Node(form.transform, "Module", "Assets.Views.Base.Common.Managing.WidgetModuleLoader").GetComponents<MonoBehaviour>()[0];
            Set(loader, "LoadType", Enum.Parse(Field(loader, "LoadType").FieldType, "OnDemand"));
            Set(view, "ModuleLoader", loader);
            var names = new[] { "AchievementQuestInfo", "BuildingQuestInfo", "TechnologyQuestInfo", "TroopsQuestInfo", "LocationsQuestInfo" };
            var modules = names.Select(n => Node(_prefabRoot.transform, n)).ToArray();
            foreach (var m in modules)
            {
                m.AddComponent<UIWidget>();
            }
            Set(view, "QuestInfoPrefabs", modules);
        }

        /// <summary>A binding path as a scene serializes it.</summary>
        static object BindingPath(string path)
        {
            return Activator.CreateInstance(_game.GetType("Assets.Views.Base.Common.Bindings.Core.BindingPath"), path);
        }

        /// <summary>An object under the parent with the named game components, their serialized fields at their defaults.</summary>
        static GameObject Node(Transform parent, string name, params string[] typeNames)
        {
            var go = new GameObject(name);
            if (parent)
            {
                go.transform.SetParent(parent, false);
            }
            foreach (var typeName in typeNames)
            {
                FillSerialized(go.AddComponent(_game.GetType(typeName) ?? Type.GetType(typeName, true)), 0);
            }
            return go;
        }

        static FieldInfo Field(object target, string name)
        {
            return SerializedFields(target.GetType()).First(f => f.Name == name);
        }

        static void Set(object target, string name, object value)
        {
            Field(target, name).SetValue(target, value);
        }

        /// <summary>The map's ground tiles: one blank 256-pixel sprite.</summary>
        static List<Sprite> TileSprites()
        {
            return new List<Sprite> { new Sprite { rect = new Rect(0, 0, 256, 256) } };
        }

        /// <summary>Whether the object is in the tree proper, not under an inactive template holder.</summary>
        static bool InTree(Transform root, Transform t)
        {
            for (; t != root; t = t.parent)
            {
                if (!t.gameObject.activeSelf)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The references a scene sets that the code above leaves alone: a component field left null points at
        /// that component in the object's tree (nearest first), or at a new child carrying it (a camera's
        /// component on a camera, a progress animator on a progress bar); an object field at a new blank child
        /// (a template, which names a prefab, stays as the code above sets it);
        /// a font, material or texture at a blank one; an empty list of map tiles gets the blank tile.
        /// </summary>
        static void Link(Transform root, Transform node, int depth)
        {
            foreach (var c in node.GetComponents<MonoBehaviour>())
            {
                foreach (var f in SerializedFields(c.GetType()))
                {
                    if (f.GetValue(c) as UnityEngine.Object || depth > 3)
                    {
                        continue;
                    }
                    var t = f.FieldType;
                    if (t == typeof(GameObject) && !f.Name.EndsWith("Template", StringComparison.Ordinal))
                    {
                        f.SetValue(c, Node(node, f.Name));
                    }
                    else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                    {
                        var found = node.GetComponentsInChildren(t, true).Concat(root.GetComponentsInChildren(t, true)).FirstOrDefault(x => InTree(root, x.transform));
                        if (!found)
                        {
                            var child = Node(node, f.Name);
                            if (t.Name.Contains("Camera") && t != typeof(Camera))
                            {
                                child.AddComponent<Camera>();
                            }
                            if (t.GetField("ProgressReceiver", BindingFlags.Instance | BindingFlags.NonPublic) != null)
                            {
                                FillSerialized(child.AddComponent(_game.GetType("Assets.Views.Base.Common.UI.SpriteProgressBar")), 0);
                            }
                            found = child.AddComponent(t);
                            FillSerialized(found, 0);
                        }
                        f.SetValue(c, found);
                    }
                    else if (t == typeof(Font) || t == typeof(Material) || t == typeof(Texture2D))
                    {
                        f.SetValue(c, Activator.CreateInstance(t));
                    }
                    else if (f.Name == "TileSprites" && ((IList)f.GetValue(c)).Count == 0)
                    {
                        f.SetValue(c, TileSprites());
                    }
                }
            }
            foreach (Transform child in node.Cast<Transform>().ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Link(root, child, depth + 1);
                }
            }
        }
    }
}
