/*
 * Shows a moving unit on the global map as a pooled animated model, with a tinted stub widget in
 * its place while no model is loaded. SelectAnimation derives a unit id from the unit's troops,
 * and LoadAnimation either takes a ready instance from the parent InstantiatedPrefabsPool or
 * starts an on-demand load through ModuleLoader. When that load finishes, OnChange moves the
 * loaded instance into the cached item. TurnAnimModel rotates the model or the stub along the line
 * from the offset start position to the offset target position. The units controller's
 * UpdatedLocation event lets the view follow its target's view, and every position change of that
 * view runs OnChange again.
 */
using Assets.Views.Base;
using Assets.Views.Base.Common.Managing;
using Assets.Views.Base.Common.Misc;
using Assets.Views.NGUI.Controls;
using Assets.Views.NGUI.Controls.MainScene.Map.Controls;
using Assets.Views.Base.Controls.MainScene.Map.Units;
using Assets.Views.NGUI.Extensions.Cameras;
using Assets.ViewModel.Base.Controls.MainScene.Map;
using Assets.ViewModel.Base.Common.Contextes.Core;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Assets.Views.Nords.Controls.MainScene.Map.Units
{
    public class NordsGlobalMapUnitView : GlobalMapUnitView
    {
        /// <summary>
        /// Written to the model's localScale in TurnAnimModel each time the model is turned.
        /// </summary>
        public Vector3 AnimationModelScale = new Vector3(50, 50, 50);
        public GameObject AttackPinsHolder;
        public GameObject DefPinsHolder;
        /// <summary>
        /// Unit id used when the static state has no Troops; it goes through the same name formats
        /// as a real troop id.
        /// </summary>
        public int StrangerActionOnMeUnitId = 16;
        /// <summary>
        /// Both format strings receive the unit id as their first argument: AnimationNameFormat
        /// gives the prefab name, and ResourcesPathAnimUnits gives the folder prefix added to it
        /// when the name is not a bundle.
        /// </summary>
        public string AnimationNameFormat;
        public string ResourcesPathAnimUnits;
        public string ResourcesPathAnimOther;
        public ModuleLoader ModuleLoader;

        public UIWidget Stub;
        /// <summary>
        /// Indexed by GetColorIndex; an index of -1 or one past the end of the list gives
        /// Vector3(0, 1, 1) instead.
        /// </summary>
        public Vector3[] StubHsvList;

        

        private InstantiatedPrefabsPool _pool;
        /// <summary>
        /// Pool entry for the shown model; its Key is resourcesPath + animName, and while a load is
        /// pending it holds only that Key and no Object.
        /// </summary>
        private InstantiatedPrefabsPool.CachedItem _currentItem;
        private Animator _currentAnimator;
        
        private NordsGlobalMapUnitsController _unitsController;
        /// <summary>
        /// Target id with its sign flipped for locations and towers; OnUpdateMapLocation compares
        /// it with the ids raised by the controller.
        /// </summary>
        private long? _convertedTargetId;

        /// <summary>
        /// True only for army units moving forward; it decides whether the attack pins or the
        /// defence pins are shown.
        /// </summary>
        protected bool IsAttack
        {
            get { return Context.CurrentStaticState.Value.UnitType == GlobalMapUnitContext.UnitType.Army && Context.CurrentDynamicState.Value.IsForwardDirection; }
        }

        /// <summary>
        /// Does nothing without a Stub, and skips writes that differ from the current alpha by less
        /// than 0.001.
        /// </summary>
        private float StubAlpha
        {
            set
            {
                if (Stub && Mathf.Abs(Stub.alpha - value) >= 0.001) Stub.alpha = value;
            }
        }

        private GlobalMapItemView _targetView;

        protected override void OnIntializing()
        {
            base.OnIntializing();
            // Null when the controller is not the Nords type, in which case Bind and Unbind skip
            // the location subscription.
            _unitsController = Controller as NordsGlobalMapUnitsController;
            if (_pool == null)
            {
                // Looked up once among the parents; LoadAnimation draws every model from this
                // pool.
                _pool = gameObject.GetComponentInParent<InstantiatedPrefabsPool>();
            }


        }

        protected override void Bind()
        {
            base.Bind();
            if (_unitsController)
            {
                _unitsController.UpdatedLocation += OnUpdateMapLocation;
            }
            if (ModuleLoader)
            {
                // A finished on-demand load runs OnChange, which puts the loaded instance into the
                // pending item.
                ModuleLoader.ModuleLoaded += OnChange;
            }
        }

        protected override void Unbind()
        {
            base.Unbind();
            if (_unitsController)
            {
                _unitsController.UpdatedLocation -= OnUpdateMapLocation;
            }
            // The target view subscription is made in OnUpdateMapLocation and released here.
            if (_targetView)
            {
                _targetView.PositionUpdated -= OnChange;
            }
            if(ModuleLoader)
            {
                ModuleLoader.ModuleLoaded -= OnChange;

            }

        }
        
        protected override void UpdatePosition(MapPosStruct pos, int cellSize)
        {
            base.UpdatePosition(pos, cellSize);
            // Runs OnChange so that the model is turned again for the new position.
            OnChange();
        }

        protected void OnChange()
        {
            base.OnChange();
            // After LoadOnDemand, _currentItem holds only a key; once the loader has an Instance,
            // it becomes the item's Object, is reset to the local origin, and is turned and
            // animated.
            if (_currentItem != null && ModuleLoader.Instance)
            {
                _currentItem.Object = ModuleLoader.Instance;
                _currentItem.Object.transform.localPosition = Vector3.zero;
                _currentAnimator = _currentItem.Object.GetComponentInChildren<Animator>();
                SetupAndPlayAnim();
            }
            // The stub is hidden whenever a model object exists.
            if (_currentItem != null && _currentItem.Object) StubAlpha = 0f;
        }

        protected override void OnDynamicStateChange()
        {
            base.OnDynamicStateChange();
            _convertedTargetId = GetConvertedTargetId();
            UpdateAttackState();
            var i = GetColorIndex(Context.CurrentDynamicState.Value.IsForwardDirection);
            // For example, an index of 2 with two list entries falls back to (0, 1, 1).
            Stub.Hsv = i != -1 && StubHsvList.Length > i ? StubHsvList[i] : new Vector3(0f, 1f, 1f);
        }

        private void UpdateAttackState()
        {
            var attacking = IsAttack;
            AttackPinsHolder.SetActive(attacking);
            DefPinsHolder.SetActive(!attacking);
            UpdateAngle(AttackPinsHolder);
            UpdateAngle(DefPinsHolder);
        }

        private void UpdateAngle(GameObject holder)
        {
            if (!holder) return;
            var cam = Controller.CurrentCameraZoom.gameObject;
            foreach (Transform t in holder.transform)
            {
                // Each pin looks along the camera's back vector with the camera's up as its up, so
                // it faces the camera at any zoom.
                t.LookAt(t.position + cam.transform.rotation * Vector3.back, cam.transform.rotation * Vector3.up);
            }
        }

        public override void OnCameraZoomed(Assets.Views.Base.Common.Cameras.CameraZoom zoom)
        {
            base.OnCameraZoomed(zoom);
            UpdateAngle(AttackPinsHolder);
            UpdateAngle(DefPinsHolder);
        }

        private void OnUpdateMapLocation(GlobalMapItemView view, long id)
        {
            // Only the view of this unit's own target is followed; the old handler is removed
            // before the new one is added, so at most one view is subscribed.
            if (_convertedTargetId.HasValue && _convertedTargetId.Value == id)
            {
                OnChange();
                if (_targetView)
                {
                    _targetView.PositionUpdated -= OnChange;
                }
                _targetView = view;
                if (_targetView)
                {
                    _targetView.PositionUpdated += OnChange;
                }
            }
        }

        protected override Vector2 GetToOffset(MapPosStruct pos)
        {
            var unitStatic = Context.CurrentStaticState.Value;
            long id = GetConvertedTargetId();
            // The controller returns null when the target view or its holder is not found, and
            // that becomes a zero offset.
            Vector2? result = _unitsController.GetLocationOffset(pos, unitStatic.TargetType, id);
            return !result.HasValue ? Vector2.zero : result.Value;
        }

        private long GetConvertedTargetId()
        {
            var unitStatic = Context.CurrentStaticState.Value;
            // Locations and towers use the negated TargetId, and other target types use the raw
            // TargetId; for example, a TargetId of 7 for a Tower gives -7.
            long id = unitStatic.TargetType != GlobalMapUnitContext.MapTargetType.Location && unitStatic.TargetType != GlobalMapUnitContext.MapTargetType.Tower
                ? Context.TargetId
                : -Context.TargetId;
            return id;
        }

        private void SetupAndPlayAnim()
        {
            TurnAnimModel();
            PlayAnimationRun();
        }

        protected void TurnAnimModel()
        {
            // Turns the loaded model when there is one, otherwise the stub; it returns early only
            // when neither exists.
            var setStub = _currentItem != null && _currentItem.Object != null;
            if (!(setStub || Stub))
            {
                return;
            }

            var unitStatic = Context.CurrentStaticState.Value;
            var firstPos = unitStatic.FromMapPos;
            var secondPos = unitStatic.ToMapPos;

            var firstOffset = GetFromOffset(firstPos);
            var secondOffset = GetToOffset(secondPos);

            var firstModPos = GetModifiedPosition(firstPos, firstOffset);
            var secondModPos = GetModifiedPosition(secondPos, secondOffset);

            // Moving backward adds 180 degrees, so an angle of 30 becomes 210; the stub also gets
            // a 90-degree X rotation.
            var angle = -GetLineAngle(firstModPos, secondModPos);
	        bool forwardDirection = Context.CurrentDynamicState.Value.IsForwardDirection;

            if (setStub)
            {
				_currentItem.Object.transform.localEulerAngles = new Vector3(0, (float)angle + (!forwardDirection ? 180 : 0), 0);
                _currentItem.Object.transform.localScale = AnimationModelScale;
            }
            else Stub.transform.localEulerAngles = new Vector3(90, (float)angle + (!forwardDirection ? 180 : 0), 0);
        }

        protected void PlayAnimationRun()
        {
            if (_currentAnimator == null)
            {
                return;
            }
            // Sets the animator's "State" integer to 1 to start the run animation; this file sets
            // no other value for it.
            _currentAnimator.SetInteger("State", 1);
        }

        protected void LoadAnimation(string animName, string resourcesPath)
        {
            // Skips when there is no loader, when the name is empty, or when the item with the
            // same key is already current, whether loaded or still loading.
            if (!ModuleLoader || string.IsNullOrEmpty(animName) || _currentItem != null && _currentItem.Key == resourcesPath + animName)
            {
                return;
            }
            // Stops any pending on-demand load before a new model is chosen.
            ModuleLoader.StopLoadOnDemand();
            var isBundle = AppView.Bundles.CanGetBundleForGameObject(animName);
            // Bundle names are used bare, and local resources get the path prefix, while the Key
            // always uses the prefixed form, so the skip check above works for both.
            var fullAnimName = isBundle ? animName : resourcesPath + animName;
            _currentItem = _pool.GetFreeObject(fullAnimName, _currentItem);
            if (_currentItem != null && _currentItem.Object)
            {
                StubAlpha = 0f;
                var gameObject = _currentItem.Object;
                gameObject.transform.parent = transform;
                gameObject.transform.localPosition = Vector3.zero;
                gameObject.SetActive(true);
                _currentAnimator = gameObject.GetComponentInChildren<Animator>();
                SetupAndPlayAnim();
            }
            else
            {
                // The stub is shown while loading, and a key-only item is stored so that repeated
                // calls for the same model return early.
                StubAlpha = 1f;
                ModuleLoader.LoadSource = isBundle ? ModuleLoader.LoadSources.RemoteBundle : ModuleLoader.LoadSources.LocalResource;
                _currentItem = new InstantiatedPrefabsPool.CachedItem {Key = resourcesPath + animName};
                ModuleLoader.BundleObjectName = fullAnimName;
                ModuleLoader.LoadOnDemand(false);
            }
        }

        protected override void SelectAnimation(float angle, bool forwardDirection)
        {
            var unitStatic = Context.CurrentStaticState.Value;
            // Build units show the stub, and any loaded instance is destroyed.
            if (unitStatic.UnitType == GlobalMapUnitContext.UnitType.Build)
            {
                StubAlpha = 1f;
                if (ModuleLoader && ModuleLoader.Instance)
                {
                    Destroy(ModuleLoader.Instance);
                }
                SetupAndPlayAnim();
                return;
            }
            int unitId;
            if (Context.CurrentStaticState.Value.Troops == null)
            {
                unitId = StrangerActionOnMeUnitId;
            }
            else
            {
                KeyValuePair<int, long>? maxTroop = null;
                // Folds CountByType down to the pair that SelectMaxPowerTroop keeps, given
                // TroopsOrderId; an empty set leaves maxTroop null, and the model is left
                // unchanged.
                foreach (var pair in Context.CurrentStaticState.Value.Troops.CountByType)
                {
                    maxTroop = maxTroop.HasValue ? SelectMaxPowerTroop(pair, maxTroop.Value, unitStatic.TroopsOrderId) : pair;
                }
                if (!maxTroop.HasValue)
                {
                    return;
                }
                // The troop key is converted with MutantsToBaseUnitsIds before it goes into the
                // name formats.
                unitId = MutantsToBaseUnitsIds.GetBaseUnitId(maxTroop.Value.Key);
            }
            LoadAnimation(string.Format(AnimationNameFormat, unitId), string.Format(ResourcesPathAnimUnits, unitId));
            SetupAndPlayAnim();
        }
    }
}
