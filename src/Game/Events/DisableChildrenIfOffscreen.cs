/*
 * Each late update, keeps every child active only while this rect's min or max world corner lies
 * inside the container's world rect. Children are changed only when that result flips.
 */
using UnityEngine;

class DisableChildrenIfOffscreen : MonoBehaviour
{
    [SerializeField] RectTransform _container;
    bool _wasEnabled = true;

    void LateUpdate()
    {
        var rt = GetComponent<RectTransform>();
        var worldRect = RectTransformUtils.GetWorldRect(rt);
        var worldRectOfContainer = RectTransformUtils.GetWorldRect(_container);

        bool shouldBeEnabled = worldRectOfContainer.Contains(worldRect.min) || worldRectOfContainer.Contains(worldRect.max);
        if (_wasEnabled != shouldBeEnabled)
        {
            _wasEnabled = shouldBeEnabled;
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(shouldBeEnabled);
            }
        }
    }
}
