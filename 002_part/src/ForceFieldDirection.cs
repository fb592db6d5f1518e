/*
 * Two directions whose underlying values are the signs -1 and +1.
 */
using UnityEngine;

public enum ForceFieldDirection {
	Attract = -1,
	Distract = 1
}
