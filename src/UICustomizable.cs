/*
 * Holds a part name and a texture scale set in the inspector.
 */
using UnityEngine;

public class UICustomizable : MonoBehaviour {
    public string partName;
    public Vector2 texScale = Vector2.one;
}
