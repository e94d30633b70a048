/*
 * Picks an icon for technology, building, troop or sector skin content, and sets the sprite's
 * atlas, anchor and name plus the visibility of related objects. Bind accepts a Path property
 * holding a SceneObjectType, a SectorSkinType, an int id or a long id, and records which one in
 * BindingType. For a raw id it searches the scene object types in StaticData first and the sector
 * skins second. OnChange re-resolves raw ids, takes one id and an optional level, and decides the
 * content kind from Type or the resolved object. It then applies the atlas and anchor for that
 * kind, toggles DisableTargets and assigns the name built from Templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Model.Base.Gameplay.Common.SceneObjectTypes;
using Assets.Model.Base.Gameplay.Static;
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.Base.Common.Bindings.Core.Helpers;
using Assets.Model.Base.Gameplay.SectorScene;
using Assets.Model.Base.Gameplay.Common;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{

    [AddComponentMenu("Braredex/Bindings/Game/Content Icon Binding")]
    public class ContentIconBinding : Binding
    {
        /// <summary>
        /// Replaces the troop template when the troop's TroopsInfo.SupportParameters is not null.
        /// With this default, troop id 4 gives "u_4_p".
        /// </summary>
        public string StrategyTroopTemplate = "u_{0}_p";
        /// <summary>
        /// Sprite name formats keyed by content kind. Only the building entry has a second slot,
        /// which gets "_level" or nothing. Auto has no entry, and OnChange never passes it because
        /// a Type of Auto is replaced by a detected kind first.
        /// </summary>
        private static readonly Dictionary<int, string> Templates = new Dictionary<int, string>(){
{(int)ContentType.Technology, "t_{0}"},
{(int)ContentType.Building, "b_p_{0}{1}"},
{(int)ContentType.Troop, "u_{0}"},
{(int)ContentType.SectorSkin, "s_{0}"}
        };

        /// <summary>
        /// Auto lets OnChange detect the kind from the resolved scene object or skin. Any other
        /// value forces that kind, along with its atlas and anchor.
        /// </summary>
        public ContentType Type = ContentType.Auto;

        public Atlases AtlasesParams = default(Atlases);
        public AnchorTargets AnchorTargetsObjects = default(AnchorTargets);
        /// <summary>
        /// Kind chosen by the last OnChange. It keeps its earlier value when OnChange returns
        /// without finding a kind.
        /// </summary>
        public ContentType CurrentContentType;

        public bool TransparentStrategy = false;
        public BindingPath Level;
        public List<DisableTarget> DisableTargets;

        protected Property<int> ContentIdInt;
        protected Property<long> ContentIdLong;
        protected Property<SceneObjectType> SceneObjectType;
        protected Property<SectorSkinType> SectorSkinType;
        protected Property<int> SceleObjectLevel;
        protected UISprite Sprite;
        /// <summary>
        /// Records which Path type matched in Bind. OnChange uses it to re-resolve only raw int or
        /// long ids.
        /// </summary>
        protected BindType BindingType;

        protected override void OnAwake()
        {
            Sprite = gameObject.GetComponent<UISprite>();

            if (Sprite == null)
            {
                Debug.LogWarning("ContentIconBinding.Bind - sprite is null");
            }


        }

        protected override void Bind()
        {

            if (!Model.Base.AppModel.IsActive) return;

            var p = FindProperty(Path);
            if (p == null)
                return;


            // A SceneObjectType or SectorSkinType on Path is used directly. A raw id is matched
            // against StaticData below.
            if (p.TryGetProperty(out SceneObjectType))
            {
                BindingType = BindType.SceneObjectType;
            }
            else if (p.TryGetProperty(out SectorSkinType))
            {
                BindingType = BindType.SectorSkinType;
            }
            else if (p.TryGetProperty(out ContentIdInt))
            {
                // Scene object types take precedence over sector skins for the same id; the skin
                // list is searched only when no scene object type has the id. An id found in
                // neither list creates no wrapper property.
                var type = StaticData.Current.SceneObjectTypes.Find(t => t.Id == ContentIdInt);
                if (type != null)
                {

                    // This wrapper is a standalone Property that nothing subscribes to. OnChange
                    // replaces it through ResolveContentId.
                    SceneObjectType = new Property<SceneObjectType>(type);
                }
                else
                {
                    var skinType = StaticData.Current.SectorSkinTypes.FirstOrDefault(t => t.Id == ContentIdInt);
                    if (skinType != null)
                    SectorSkinType = new Property<Model.Base.Gameplay.SectorScene.SectorSkinType>(skinType);
                }

                BindingType = BindType.ContentIdInt;
            }
            else if (p.TryGetProperty(out ContentIdLong))
            {
                var type = StaticData.Current.SceneObjectTypes.Find(t => t.Id == ContentIdLong);
                if (type != null)
                {

                    SceneObjectType = new Property<SceneObjectType>(type);
                }
                else
                {
                    var skinType = StaticData.Current.SectorSkinTypes.FirstOrDefault(t => t.Id == ContentIdLong);
                    if (skinType != null)
                    SectorSkinType = new Property<Model.Base.Gameplay.SectorScene.SectorSkinType>(skinType);
                }

                BindingType = BindType.ContentIdLong;
            }
            else
            {
                return;
            }

            // Only the Path property, and Level below, trigger OnChange. The wrappers built above
            // are not subscribed.
            p.OnChange += OnChange;

            // Level is optional. Without it the level stays 0, and building names get no suffix.
            if (Level == null || Level.Empty)
                return;

            var p2 = FindProperty(Level);
            if (p2 == null)
                return;


            if (!p2.TryGetProperty(out SceleObjectLevel))
            {
                return;
            }

            p2.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            this.Unsubscribe(ref ContentIdInt);
            this.Unsubscribe(ref ContentIdLong);
            this.Unsubscribe(ref SceneObjectType);
            this.Unsubscribe(ref SectorSkinType);
            this.Unsubscribe(ref SceleObjectLevel);
        }

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref Level);
        }

        protected override void OnChange()
        {
            long contentId = -1;
            var level = 0;

            // Raw ids are resolved again on every change, so a new id picks up its own scene
            // object type or sector skin. An id that matches neither list clears both wrappers.
            if (BindingType == BindType.ContentIdInt && ContentIdInt != null)
            {
                ResolveContentId(ContentIdInt.Value);
            }
            else if (BindingType == BindType.ContentIdLong && ContentIdLong != null)
            {
                ResolveContentId(ContentIdLong.Value);
            }

            // Id priority is the scene object type, then the raw int, then the raw long, then the
            // sector skin. For a raw id that names a sector skin, the raw id is taken, which is
            // the same number as the skin's Id.
            if (SceneObjectType != null && SceneObjectType.Value != null)
            {
                contentId = SceneObjectType.Value.Id;
            }
            else if (ContentIdInt != null)
            {
                contentId = ContentIdInt.Value;
            }
            else if (ContentIdLong != null)
            {
                contentId = ContentIdLong.Value;
            }
            else if(SectorSkinType != null && SectorSkinType.Value != null)
            {
                contentId = SectorSkinType.Value.Id;
            }

            if (SceleObjectLevel != null)
            {
                level = SceleObjectLevel.Value;
            }

            // A forced Type wins. Otherwise a scene object is classified as technology, building
            // or troop, in that order, and a sector skin as SectorSkin. An object of none of these
            // kinds, or no resolved object at all, leaves the sprite untouched and skips
            // base.OnChange.
            if (Type != ContentType.Auto)
            {
                CurrentContentType = Type;
            }
            else if(SceneObjectType != null && SceneObjectType.Value != null)
            {
                if(SceneObjectType.Value.IsTechnology)
                {
                    CurrentContentType = ContentType.Technology;
                }
                else if(SceneObjectType.Value.IsBuilding)
                {
                    CurrentContentType = ContentType.Building;
                }
                else if(SceneObjectType.Value.IsTroop)
                {
                    CurrentContentType = ContentType.Troop;
                }
                else
                {
                    return;
                }
            }
            else if (SectorSkinType != null && SectorSkinType.Value != null)
            {
                CurrentContentType = ContentType.SectorSkin;
            }
            else
            {
                return;
            }

            // GetSpriteName returns an empty name for a null sot, except for a sector skin.
            var spriteName = GetSpriteName(SceneObjectType, contentId, level, CurrentContentType);

            // Each kind swaps in its atlas and anchors the sprite to its target with all offsets
            // 0, but only when those are assigned. Otherwise the current atlas and anchor stay.
            switch (CurrentContentType)
            {
                case ContentType.Troop:
                    // Troops can span several atlases. GetUiAtlas picks the first that contains
                    // the name and returns null if none does.
                    if(AtlasesParams.TroopsAtlases != null)
                    Sprite.atlas = GetUiAtlas(AtlasesParams.TroopsAtlases, spriteName);
                    if (AnchorTargetsObjects.TroopsWidget != null)
                        Sprite.SetAnchor(AnchorTargetsObjects.TroopsWidget, 0, 0, 0, 0);
                    break;
                case ContentType.Technology:
                    if (AtlasesParams.TechnologyAtlas != null)
                        Sprite.atlas = AtlasesParams.TechnologyAtlas;
                    if (AnchorTargetsObjects.TechnologyWidget != null)
                        Sprite.SetAnchor(AnchorTargetsObjects.TechnologyWidget, 0, 0, 0, 0);
                    break;
                case ContentType.SectorSkin:
                    if (AtlasesParams.SectorSkinAtlas != null)
                        Sprite.atlas = AtlasesParams.SectorSkinAtlas;
                    if (AnchorTargetsObjects.SectorSkinWidget != null)
                        Sprite.SetAnchor(AnchorTargetsObjects.SectorSkinWidget, 0, 0, 0, 0);
                    break;
                case ContentType.Building:
                    if (AtlasesParams.BuildingAtlas != null)
                        Sprite.atlas = AtlasesParams.BuildingAtlas;
                    if (AnchorTargetsObjects.BuildingWidget != null)
                        Sprite.SetAnchor(AnchorTargetsObjects.BuildingWidget, 0, 0, 0, 0);
                    break;
                default:
                    break;
            }

            // Each target is hidden when its TargetType equals the chosen kind and shown
            // otherwise.
            DisableComponentsByType(CurrentContentType, DisableTargets);

            // The name is set after the atlas, so GetAtlasSprite looks it up in the atlas chosen
            // above.
            Sprite.spriteName = spriteName;

            Sprite.GetAtlasSprite();

            base.OnChange();
        }


        /// <summary>
        /// Atlases set in the inspector for each content kind. A null entry keeps the sprite's
        /// current atlas for that kind.
        /// </summary>
        [Serializable]
        public class Atlases
        {
            public UIAtlas TechnologyAtlas;
            public UIAtlas SectorSkinAtlas;
            public List<UIAtlas> TroopsAtlases;
            public UIAtlas BuildingAtlas;
        }

        /// <summary>
        /// Objects the sprite anchors to for each content kind. A null entry leaves the anchor as
        /// it is.
        /// </summary>
        [Serializable]
        public class AnchorTargets
        {
            public GameObject TechnologyWidget;
            public GameObject SectorSkinWidget;
            public GameObject TroopsWidget;
            public GameObject BuildingWidget;
        }

        /// <summary>
        /// An object whose active state follows the content kind: inactive when TargetType matches
        /// the shown kind, active otherwise.
        /// </summary>
        [Serializable]
        public class DisableTarget
        {
            public ContentType TargetType;
            public GameObject Target;
        }

        /// <summary>
        /// Auto is meaningful only for Type and has no template in Templates.
        /// </summary>
        public enum ContentType
        {
            Auto,
            Technology,
            Building,
            Troop,
            SectorSkin,
        }

        protected enum BindType
        {
            SceneObjectType,
            SectorSkinType,
            ContentIdInt,
            ContentIdLong
        }

        /// <summary>
        /// Examples: a building with id 12 at level 2 gives "b_p_12_2", a technology with id 7
        /// gives "t_7", and a sector skin with id 3 gives "s_3" even with a null sot.
        /// </summary>
        protected virtual string GetSpriteName(SceneObjectType sot, long contentId, int level, ContentType contentType)
        {
            if (sot == null && contentType != ContentType.SectorSkin)
            {
                return string.Empty;
            }

            var template = Templates[(int)contentType];

            // The && stops before sot is dereferenced for any kind other than Troop, so a sector
            // skin with a null sot does not reach TroopsInfo.
            if (contentType == ContentType.Troop && sot.TroopsInfo.SupportParameters != null)
            {
                template = StrategyTroopTemplate;
            }

            if (contentType == ContentType.Building)
            {
                var contentLevel = level != 0 ? string.Format("_{0}", level) : string.Empty;
                return string.Format(template, contentId, contentLevel);
            }


            return string.Format(template, contentId);
        }

        /// <summary>
        /// Scene object types are searched first, and sector skins only when no scene object type
        /// has the id. Both fields are set to null when nothing matches, so wrappers from an
        /// earlier id are not kept.
        /// </summary>
        private void ResolveContentId(long id)
        {
            var type = StaticData.Current.SceneObjectTypes.Find(t => t.Id == id);
            SceneObjectType = type != null ? new Property<SceneObjectType>(type) : null;
            var skinType = type == null ? StaticData.Current.SectorSkinTypes.FirstOrDefault(t => t.Id == id) : null;
            SectorSkinType = skinType != null ? new Property<Model.Base.Gameplay.SectorScene.SectorSkinType>(skinType) : null;
        }

        private static void DisableComponentsByType(ContentType type, IEnumerable<DisableTarget> targets)
        {
            if (targets == null)
            {
                return;
            }

            // Entries with no Target are skipped.
            foreach (var t in targets.Where(t => t.Target != null))
            {
                t.Target.SetActive(t.TargetType != type);
            }
        }

        /// <summary>
        /// List order is the priority: the first non-null atlas that holds a sprite with this exact
        /// name is returned.
        /// </summary>
        private static UIAtlas GetUiAtlas(List<UIAtlas> atlases, string value)
        {
            if (atlases == null || atlases.Count == 0)
            {
                return null;
            }

            foreach (var a in atlases)
            {
                if(a == null)
                    continue;

                if (a.GetSprite(value) != null)
                {
                    return a;
                }
            }

            return null;
        }
    }
}
