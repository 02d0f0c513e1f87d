/*
 * Stores an integer index on a cell object.
 */
using UnityEngine;

public class GameUITableViewCell : MonoBehaviour {
	public int index;
}
