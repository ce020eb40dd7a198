/*
 * Lists a none option plus three boost and three friction variants.
 */
using UnityEngine;

public enum BoostType
{
	NONE,
	BOOST10,
	BOOST20,
	BOOST50,
	FRICTION050,
	FRICTION025,
	FRICTION000
}
