/*
 * Exposes the quest list item's reward button widget, set in the inspector.
 */
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class QuestListItemControlsProvider : MonoBehaviour
    {
        public UIWidget RewardButton;
    }
}
