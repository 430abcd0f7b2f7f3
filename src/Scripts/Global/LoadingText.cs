/*
 * Animates a localised loading label by cycling zero to three dots after it, one step per second,
 * and restarts the cycle on each enable.
 */
using System.Collections;
using I2.Loc;
using UnityEngine;
using TMPro;

class LoadingText : MonoBehaviour
{
	[SerializeField]
	private LocalizedString _loadingString;
	    
    private TextMeshProUGUI _textField;

    private void Awake()
    {
        _textField = GetComponent<TextMeshProUGUI>();
    }

    private void OnEnable()
    {
        StartCoroutine(UpdateText());
    }

    private IEnumerator UpdateText()
    {
        for (int i = 0; ; i++)
        {
            // i runs 0, 1, 2, 3 and drops back to 0 on reaching 4, so at most three dots show. Any
            // periods in the localised text are stripped before the dots are added.
            bool reset = i > 3;
            if (reset)
            {
                i = 0;
            }

            _textField.text = _loadingString.ToString().Replace(".", string.Empty) + new string('.', i);
            yield return new WaitForSeconds(1.0f);
        }
    }
}
