/*
 * Shows the target object while the pointer is over this one and hides it when the pointer leaves;
 * a null target is ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HoverSprite : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private GameObject target;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (target != null)
        {
            target.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (target != null)
        {
            target.SetActive(false);
        }
    }

}
