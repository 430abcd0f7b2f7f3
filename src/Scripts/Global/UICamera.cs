/*
 * A singleton that exposes the Camera component on its own object, cached in Awake.
 */
using UnityEngine;

class UICamera : SingletonBehaviour<UICamera>
{
    public Camera Camera { get; private set; }
    
    protected override void Awake()
    {
        base.Awake();
        Camera = GetComponent<Camera>();
    }
}
