/*
 * Each frame, moves this object to the sector camera while the audio state is Sector, or to the
 * map while it is Map. In Battle, or when that transform is missing, the object stays where it is.
 * Any value outside the three states throws.
 */
using Assets.Views.NGUI.Controls.MainScene;
using UnityEngine;

namespace Assets.Views.Base.Sound
{
    public class SoundCameraFollower : MonoBehaviour
    {
        private static Transform SectorTransform
        {
            get { return MainSceneView.Modules.Sector != null ? MainSceneView.Modules.Sector.DragCamera.Camera.transform : null; }
        }

        private static Transform MapTransform
        {
            get { return MainSceneView.Modules.Map == null ? null : MainSceneView.Modules.Map.transform; }
        }

        protected void Update()
        {
            Transform tr = null;
            switch (SoundMixerManager.SoundState)
            {
                case SoundMixerManager.AudioState.Sector:
                    tr = SectorTransform;
                    break;
                case SoundMixerManager.AudioState.Map:
                    tr = MapTransform;
                    break;
                case SoundMixerManager.AudioState.Battle:
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            if(tr)
            {
                transform.position = tr.position;
            }
        }
    }
}
