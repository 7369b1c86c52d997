/*
 * Sets this object's Renderer sorting order to the serialized m_layer once, at Start.
 */
using UnityEngine;

public class LayerOrderSetter : MonoBehaviour
{
    [SerializeField]
    private int m_layer;

    //-------------------------------------------------------
    private void Start()
    {
        this.GetComponent<Renderer>().sortingOrder = m_layer;
    }
}
