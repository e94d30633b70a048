/*
 * Unity component holding the start and get-reward button widgets as inspector-assignable fields.
 */
using UnityEngine;

namespace Assets.ViewModel.Base.Forms.Questinfo
{
    public class QuestWizardHelper : MonoBehaviour
    {
        public UIWidget StartButton;
        public UIWidget GetRewardButton;
    }
}
