/*
 * A component that only holds an item's sprite.
 */
using UnityEngine;

public class Item : MonoBehaviour {

	public Sprite itemSprite;
}
