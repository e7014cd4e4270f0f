/*
 * Marks a collider the player can pick; a set Owner is picked instead.
 */
using UnityEngine;

public class InteractBox : MonoBehaviour {

	public DuplicateObj Owner;
}
