/*
 * Language picker panel, hidden on Awake. Show animates it in either from settings, with a
 * back-button entry, or as a first run that logs an analytics event. Picking a language or
 * pressing back calls Hide, which runs the completion callback.
 */
using System;
using UnityEngine;

class LanguageSelectorUI : MonoBehaviour
{
	[SerializeField]
	private Animator _animator;
	[SerializeField]
	private LanguageListUI _languageList;

	private bool _hasBack;
	private Action _onComplete;

	private void Awake()
	{
		gameObject.SetActive(false);
	}

	public void Show(bool withBack, Action onComplete)
	{
		if (!withBack)
		{
			AnalyticsSystem.SendEvent("first_run", null);
		}

		_onComplete = onComplete;
		_hasBack = withBack;
		_languageList.Setup(LanguageSelected);
		gameObject.SetActive(true);
		_animator.SetBool("Visible", true);
		_animator.SetBool("From Settings", withBack);

		if (withBack)
		{
			BackButtonUI.Instance.PushBackButtonAction("LanguageSelectorUI Hide", Hide, BackButtonUI.SpriteType.Back, true);
		}
	}

	private void LanguageSelected()
	{
		if (_hasBack)
		{
			// Removes the back action that Show pushed, which exists only when opened from
			// settings.
			BackButtonUI.Instance.PopBackButtonAction(Hide);
		}

		Hide();
	}

	public void Hide()
	{
		// Invokes the callback stored by Show, so Hide must not run before Show.
		_onComplete();
		_animator.SetBool("Visible", false);
	}
}
