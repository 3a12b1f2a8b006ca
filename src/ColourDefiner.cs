/*
 * Serializable entry pairing a name and ColourEnum value with a Color.
 */
using System; using System.Collections.Generic; using UnityEngine;

[Serializable]
public class ColourDefiner
{
    public string ValueName;
    public ColourEnum colourName;
	public Color colour;
}
