/*
 * Exposes an inspector-assigned GameObject array through a read-only property.
 */
using UnityEngine;

public class CellsSet : MonoBehaviour {
    [SerializeField] private GameObject[] items;

    public GameObject[] Items {
        get {
            return items;
        }
    }
}
