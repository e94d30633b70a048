/*
 * Shows an alliance achievement icon on the attached UISprite, using the name NameHelper builds
 * from the type id on Path and the level on the Level path. Bind subscribes OnChange to the type
 * id property only, not to Level. A frame is set only when both properties were found.
 */
using Assets.ViewModel.Base.Common.Contextes.Core;
using Assets.Views.Base.Common.Bindings.Core;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    [AddComponentMenu("Braredex/Bindings/Alliance Achievement Sprite Binding")]
    [RequireComponent(typeof(UISprite))]
    public class AllianceAchievementSpriteBinding : Binding
    {
        public bool MakePixelPerfect = true;
        public BindingPath Level;
        public AllianceAchSpriteNameHelper NameHelper;

        protected UISprite SpriteReceiver;

        private Property<int> _typeIdProperty;
        private Property<int> _achievementLevel;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref Level);
        }

        protected override void OnAwake()
        {
            SpriteReceiver = gameObject.GetComponent<UISprite>();
            if (SpriteReceiver == null)
            {
                throw new System.NullReferenceException("SpriteReceiver == null");
            }
            if (NameHelper == null)
            {
                throw new System.NullReferenceException("AllianceAchSpriteNameHelper == NULL");
            }
        }

        protected override void Unbind()
        {
            base.Unbind();
            this.Unsubscribe(ref _typeIdProperty);
            this.Unsubscribe(ref _achievementLevel);
        }

        protected override void Bind()
        {
            _typeIdProperty = FindProperty<int>(Path);
            // Without a type id property, OnChange sets no frame, so Level is not looked up.
            if (_typeIdProperty == null) return;
            _typeIdProperty.OnChange += OnChange;
            _achievementLevel = FindProperty<int>(Level);
        }


        protected override void OnChange()
        {
            if (_typeIdProperty != null && _achievementLevel != null)
                SetNewFrame(_typeIdProperty.Value, _achievementLevel.Value);
            base.OnChange();
        }

        protected virtual void SetNewFrame(int typeId, int level)
        {
            // NameHelper is checked in OnAwake, and a missing helper throws there instead of here.
            var newFrameName = NameHelper.GetSpriteName(typeId, level);

            SpriteReceiver.spriteName = newFrameName;

            // MakePixelPerfect sizes the sprite to its atlas frame. Otherwise only the atlas frame
            // is looked up by the new name.
            if (MakePixelPerfect)
                SpriteReceiver.MakePixelPerfect();
            else
                SpriteReceiver.GetAtlasSprite();
        }

    }
}
