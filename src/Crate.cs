/*
 * Declares an empty networked behaviour with no fields or methods.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Crate : NetworkBehaviour {
}
