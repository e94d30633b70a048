using System.Collections.ObjectModel;
using System.Globalization;
using Assets.ViewModel.Base.Forms.Radar;
using Assets.Views.Base.Common.Bindings.Core;
using Assets.Views.NGUI.Controls.SideMissions;
using Assets.Views.NGUI.Extensions.Buttons;
using UnityEngine;

namespace Assets.Views.NGUI.Controls.Bindings
{
    public abstract class StoryMapItemDataContext : VariableDataContext
    {
        /// <summary>
        /// Номер бонуса в списке соответствующих бонусов
        /// </summary>
        public int ItemIndex;

        /// <summary>
        /// Номер мисси, отображаемый на бонусе
        /// </summary>
        public TextMesh[] TextMeshes;

        /// <summary>
        /// свайп
        /// </summary>
        public DragHandler Handler;

        protected StoryMapView View;

        #region Initialize
        /// <summary>
        /// Первоначальная обработка, поиск коллайдера и номера миссии, если компоненты еще не установлены
        /// </summary>
        public virtual void Reset()
        {
            // Fills in unset references from children; TextMeshes must not be null, because only
            // its length is checked.
            if (TextMeshes.Length == 0)
            {
                TextMeshes = GetComponentsInChildren<TextMesh>();
            }

            if (!Handler)
            {
                Handler = GetComponentInChildren<DragHandler>();
            }
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="storyMapView"></param>
        /// <param name="itemIndex"></param>
        public virtual void SetView(StoryMapView storyMapView, int? itemIndex)
        {
            View = storyMapView;

            // A null index marks an empty slot; the object stays hidden and no context is
            // attached.
            if (!itemIndex.HasValue)
            {
                // Если itemIndex == null, то это Empty элемент, скрываем GameObject целиком
                gameObject.SetActive(false);
                return;
            }

            ItemIndex = itemIndex.Value;

            OnEnable();

            if (TextMeshes.Length > 0)
            {
                foreach (var textMesh in TextMeshes)
                {
                    // Shows the index counting from one: index 0 is displayed as "1".
                    textMesh.text = (ItemIndex + 1).ToString(CultureInfo.InvariantCulture);
                }
            }

            SetContext();
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// SetContext is re-run when the view context is initialized, so items made before the data
        /// arrives fill in later. The item stays subscribed while it hides itself, so it can show
        /// again; the subscription is released in OnDisable or OnDestroy.
        /// </summary>
        public void OnEnable()
        {
            if (View == null || View.Context == null)
            {
                return;
            }

            View.Context.Initialized -= SetContext;
            View.Context.Initialized += SetContext;
        }

        private void OnDestroy()
        {
            if (View == null || View.Context == null)
            {
                return;
            }

            View.Context.Initialized -= SetContext;
        }

        protected void OnDisable()
        {
            if (View == null || View.Context == null || !gameObject.activeSelf)
            {
                return;
            }

            View.Context.Initialized -= SetContext;
        }
        #endregion

        /// <summary>
        /// Подставляет полученный контекст в дату контекст. Значение зависит от типа бонуса.
        /// </summary>
        protected void SetContext()
        {
            if (View == null || View.Context == null)
            {
                return;
            }

            var list = GetContext(View.Context);
            // Indexes past the end of the list hide the item, so a shorter list hides the extra
            // slots.
            if (ItemIndex >= list.Count || ItemIndex < 0)
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
                SetContext(list[ItemIndex]);
            }
        }

        /// <summary>
        /// Метод отличается на наследующих классах и указывает, какой список нужно взять
        /// </summary>
        /// <param name="parentContext">Контекст к которому мы привязываемся</param>
        /// <returns></returns>
        protected abstract ReadOnlyCollection<StoryMapItemContext> GetContext(StoryMapContext parentContext);
    }
}
