/*
 * Shows the Dot object while the pointer is over this object and hides it on exit. It also hides
 * Dot when this component is disabled, so the dot is not left showing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace DranoTia
{
    // Punkt anzeigen, solange der Zeiger darauf liegt.
    internal class PortalHoverDot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public GameObject Dot;

        public void OnPointerEnter(PointerEventData e)
        {
            if (Dot) Dot.SetActive(true);
        }

        public void OnPointerExit(PointerEventData e)
        {
            if (Dot) Dot.SetActive(false);
        }

        private void OnDisable()
        {
            if (Dot) Dot.SetActive(false);
        }
    }
}
