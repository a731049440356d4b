/*
 * A serializable name and float value pair that can be edited in the Unity inspector.
 */
using UnityEngine;

[System.Serializable]
public class CustomVariables {
	public string name;
	public float value;
}
