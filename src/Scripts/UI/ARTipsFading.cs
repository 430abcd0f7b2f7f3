using UnityEngine;

class ARTipsFading : MonoBehaviour
{
    // One tip per ARManager.ScanningState, in the order of the enum.
    [SerializeField] private CanvasGroup[] _tips;
    [SerializeField] private float _fadeSpeed = 4f;

    public void _moveTips(int state)
    {
        for (int i = 0; i < _tips.Length; i++)
        {
            CanvasGroup tip = _tips[i];
            tip.alpha = Mathf.MoveTowards(tip.alpha, i == state ? 1f : 0f, _fadeSpeed * Time.deltaTime);
            tip.gameObject.SetActive(tip.alpha > 0f);
        }
    }
}
