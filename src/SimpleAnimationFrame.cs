/*
 * Asset holding one animation frame: a sprite and the world position to show it at.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewFrame",menuName = "SimpleAnimator/Frame")]
public class SimpleAnimationFrame:ScriptableObject
{
    public Sprite sprite;
    public Vector3 position;
}
