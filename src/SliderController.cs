/*
 * Writes the configuration file when the pointer is released, not on every slider step.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SliderController : MonoBehaviour, IPointerUpHandler
{
    [SerializeField] private TexSim3DManager mainManager;

    public void OnPointerUp(PointerEventData eventData)
    {
        mainManager.Save(Common.EnumTypes.eSave.Config);        
    }
}
