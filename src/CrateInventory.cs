/*
 * Declares an empty MonoBehaviour that holds no state and defines no callbacks.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI; 


public class CrateInventory : MonoBehaviour {
}
