// Stand-in for Unity's uGUI types that the game names (UnityEngine.EventSystems.UIBehaviour and PointerEventData, UnityEngine.UI.Selectable and Scrollbar); Unity is not on these machines, and nothing is drawn.
namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components: the engine messages as overridable methods, empty here.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
    }

    /// <summary>A pointer (mouse or touch) event: where on the screen it happened, origin bottom left.</summary>
    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData() { }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    /// <summary>A UI control that a pointer can press.</summary>
    public class Selectable : UIBehaviour
    {
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    /// <summary>A scrollbar's handle position: value from 0 to 1, in numberOfSteps even steps when that is more than 1.</summary>
    public class Scrollbar : Selectable
    {
        [SerializeField] float valueField;
        [SerializeField] float sizeField = 0.2f;
        [SerializeField] int stepsField;

        public float value
        {
            get
            {
                if (stepsField <= 1) return valueField;
                return Mathf.Round(valueField * (stepsField - 1)) / (stepsField - 1);
            }
            set { valueField = Mathf.Clamp01(value); }
        }

        public float size { get { return sizeField; } set { sizeField = Mathf.Clamp01(value); } }

        public int numberOfSteps { get { return stepsField; } set { stepsField = value; } }
    }
}
