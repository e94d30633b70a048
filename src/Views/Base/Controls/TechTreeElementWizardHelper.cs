/*
 * Marks one tech tree element for the wizard when the scientific or buy-drawing wizard step is
 * active. After one frame it reads the element's row and column from WizardManager, finds the row
 * child by name and the element by child order, and adds a WizardActiveElement to it. It then
 * waits until the form controller stops animating before filling in the widget and step. Disabling
 * destroys the added component.
 */
using System.Collections;
using System.Globalization;
using Assets.Views.Base.Controls.Wizard;
using WizardManager = Assets.ViewModel.Base.Controls.Wizard.WizardManager;
using WizardStep = Assets.ViewModel.Base.Controls.Wizard.WizardStep;
using Assets.ViewModel.Base.Controls.Wizard;
using UnityEngine;

namespace Assets.Views.Base.Controls
{
    public class TechTreeElementWizardHelper : MonoBehaviour
    {
        private WizardActiveElement _itemWizardActiveElement;

        protected void OnEnable()
        {
            StartCoroutine(ProcessWizardPointer());
        }

        protected void OnDisable()
        {
            if (_itemWizardActiveElement != null)
            {
                Destroy(_itemWizardActiveElement);
            }
        }

        IEnumerator ProcessWizardPointer()
        {
            yield return null;

            if (!WizardManager.Wizards.ScientificActive && !WizardManager.Wizards.BuyDrawingActive)
            {
                yield break;
            }

            // Positions from WizardManager count from 1, so 0 or less means no element is chosen.
            // Example: row 3, column 2 finds the child named "2" and its child at index 1.
            var yIndex = WizardManager.GetTechElementPositionY() - 1;

            if (yIndex < 0)
            {
                yield break;
            }

            var rowElement = transform.FindChild(yIndex.ToString(CultureInfo.InvariantCulture));

            if (rowElement == null)
            {
                yield break;
            }

            var xIndex = WizardManager.GetTechElementPositionX() - 1;

            if (xIndex < 0)
            {
                yield break;
            }

            var targetElement = rowElement.transform.GetChild(xIndex);
            
            if (targetElement == null)
            {
                yield break;
            }

            _itemWizardActiveElement = targetElement.gameObject.AddComponent<WizardActiveElement>();

            if (_itemWizardActiveElement == null)
            {
                yield break;
            }

            // The widget and step are assigned only after form animations finish.
            while (Assets.ViewModel.Base.AppViewModel.Forms.Controller.Animating.Value)
            {
                yield return null;
            }

            _itemWizardActiveElement.Widget = targetElement.GetComponent<UIWidget>();
            _itemWizardActiveElement.Step = WizardStep.TechTree;
            _itemWizardActiveElement.SetWizardPopupState();
        }
    }
}
