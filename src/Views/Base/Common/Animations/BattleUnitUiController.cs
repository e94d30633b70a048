/*
 * Shows a troop stack's numbers above a battle unit: a current/total count, the losses, a progress
 * bar coloured for own or enemy side, and mutant and red markers. SetStaticParams configures the
 * unit once, SetParams runs on every count change, and ShowLoses reveals the losses object
 * afterwards.
 */
using Assets.Dependencies.Logging;
using Assets.Plugins.Loggers;
using Assets.ViewModel.Base.Common.Misc;
using Assets.Views.Base.Common.UI;
using UnityEngine;
using System.Reflection;

namespace Assets.Views.Base.Common.Animations
{
    public class BattleUnitUiController : MonoBehaviour
    {
        public TextMeshMultiText Count;
        public TextMeshMultiText Loses;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public NativeSpriteProgressBar ProgressBar;
        public SpriteRenderer UnknowCountForeground;
        public SpriteRenderer MutantIcon;
        public SpriteRenderer RedIcon;
        public GameObject LosesGameObject;
        public Color OurColor;
        public Color EnemyColor;

        private long _loses;

        public void SetStaticParams(bool isMutant, bool isRed, bool isEnemy)
        {
            if (MutantIcon)
            {
                MutantIcon.gameObject.SetActive(isMutant);
            }
            else
            {
                Log.Error("MutantIcon is null");
            }
            if (RedIcon)
            {
                RedIcon.gameObject.SetActive(isRed);
            }
            else
            {
                Log.Error("RedIcon is null");
            }
            // isEnemy selects EnemyColor for the bar foreground; otherwise OurColor is used.
            ProgressBar.Foreground.color = isEnemy
                                               ? EnemyColor
                                               : OurColor;
        }

        public void SetParams(long current, long init)
        {
            // Losses are derived from the two counts: init 1000 and current 750 give 250.
            _loses = init - current;

            // An init of zero or less means the total is unknown. The unknown overlay is shown,
            // the text reads ??/??, and the bar keeps its previous value, which also avoids
            // dividing by zero.
            bool hasInitValue = init > 0;
            if (UnknowCountForeground)
            {
                UnknowCountForeground.gameObject.SetActive(!hasInitValue);
            }
            if (Count)
            {
                Count.SetText(hasInitValue
                                ? string.Format("{0}/{1}", FormatHelper.FormatNumber(current, 1000), FormatHelper.FormatNumber(init, 1000))
                                : "??/??");
            }
            if (Loses)
            {
                Loses.SetText(FormatHelper.FormatNumber(_loses, 1000));
            }
            if (ProgressBar && hasInitValue)
            {
                // For example, 750 out of 1000 sets the progress to 0.75.
                ProgressBar.SetProgress(current / (float)init);
            }
        }

        public void ShowLoses()
        {
            // The losses object is only switched on here, never off, and only when something was
            // lost.
            if (_loses > 0)
            {
                LosesGameObject.SetActive(true);
            }
        }
    }
}
