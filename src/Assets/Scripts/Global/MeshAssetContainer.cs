/*
 * Declares an empty ScriptableObject asset type with no fields or methods of its own.
 */
using UnityEngine;

public class MeshAssetContainer : ScriptableObject
{
}
