/*
 * Exposes one inspector-assigned widget field, RewardButton, and has no behaviour.
 */
using UnityEngine;

namespace Assets.Views.NGUI.Controls
{
    public class QuestListItemControlsProvider : MonoBehaviour 
    {
        public UIWidget RewardButton;

    }
}
