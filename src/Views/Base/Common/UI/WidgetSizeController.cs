using UnityEngine;

namespace Assets.Views.Base.Common.UI
{
    public class WidgetSizeController : MonoBehaviour
    {
        public enum ResizeTypeEnum
        {
            FitKeepProportions
        }

        public ResizeTypeEnum ResizeStrategy;

        public UIWidget Parent;
        public UIWidget Target;

        protected float OriginalRatio;

        public void ForceUpdateSize()
        {
            TargetOnChange();
        }

        protected virtual void Awake()
        {
            // По идее прохождение по Awake может происходить несколько раз, например, когда клонируется или активируется 
            // родительский PrefabRoot т.е. подписка может случаться несколько раз, что так же может вызывать вызов колбека несколько раз
            // (или может в этом не быть смысла, но на всякий случай, укажу.)
            if (Target != null)
                Target.onChange -= TargetOnChange;

            // Если в Target ничего не указали в конструкторе скрипта, то скрипт попробует найти его здесь же на игровом объекте, у которого он висит
            if (Target == null)
                Target = FindTarget();
        }

        protected void OnEnable()
        {
            if (Target)
                Target.onChange += TargetOnChange;

            if (Parent)
                Parent.onChange += ParentChanged;

            // Если при запуске компонент еще не был включен, то TargetOnChange не произойдет, так что делаем принудительно вызов
            TargetOnChange();
        }

        protected void OnDisable()
        {
            if (Target)
                Target.onChange -= TargetOnChange;

            if (Parent)
                Parent.onChange -= ParentChanged;
        }

        protected virtual UIWidget FindTarget()
        {
            return GetComponent<UIWidget>();
        }

        protected virtual void TargetOnChange()
        {
            // A zero height gives an infinite or NaN ratio.
            OriginalRatio = Target.width / (float)Target.height;
            ParentChanged();
        }

        protected virtual void ParentChanged()
        {
            if (!enabled || !Parent || !Target) return;

            var parentSizeVector = Parent.localSize;
            var parentRatio = parentSizeVector.x / parentSizeVector.y;
            var sizeVector = new Vector2();

            if (ResizeStrategy == ResizeTypeEnum.FitKeepProportions)
            {
                // The widget fills the parent on whichever axis binds first. For example, a
                // 200×100 target in a 300×300 parent has ratio 2 against 1, so it becomes 300×150.
                if (OriginalRatio >= 1)
                {
                    if (OriginalRatio <= parentRatio)
                    {
                        sizeVector.y = parentSizeVector.y;
                        sizeVector.x = parentSizeVector.y*OriginalRatio;
                    }
                    else
                    {
                        sizeVector.x = parentSizeVector.x;
                        sizeVector.y = parentSizeVector.x/OriginalRatio;
                    }
                }
                else
                {
                    if (OriginalRatio >= parentRatio)
                    {
                        sizeVector.x = parentSizeVector.x;
                        sizeVector.y = parentSizeVector.x/OriginalRatio;
                    }
                    else
                    {
                        sizeVector.y = parentSizeVector.y;
                        sizeVector.x = parentSizeVector.y*OriginalRatio;
                    }
                }
            }
            else
            {
                sizeVector = parentSizeVector;
            }

            // Truncating to int can make the size a pixel short of the exact ratio.
            Target.SetDimensions((int)sizeVector.x, (int)sizeVector.y);
        }
    }
}
