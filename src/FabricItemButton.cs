/*
 * Forwards a click to the FabricItem on its grandparent object.
 */
using UnityEngine;

public class FabricItemButton : MonoBehaviour
{
    public void OnClick()
    {
        GameObject g = transform.parent.parent.gameObject;
        g.GetComponent<FabricItem>().OnClick();
    }
}
