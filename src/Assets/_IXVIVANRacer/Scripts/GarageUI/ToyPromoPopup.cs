/*
 * Popup that starts inactive, animates in on Show and reports how it was opened along with the
 * owned vehicle count. An automatic opening shows the close button. A manual opening registers
 * Hide with the back button instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class ToyPromoPopup : MonoBehaviour
{
	[SerializeField]
	private Animator _animator;
	[SerializeField]
	private Button _closeButton;

	private Action _onHide;

	private void Awake()
	{
		gameObject.SetActive(false);
	}

	public void Show(Action onHide, bool automaticallyShown)
	{
		_onHide = onHide;

		gameObject.SetActive(true);
		_animator.SetBool("Visible", true);

		if (!automaticallyShown)
		{
			BackButtonUI.Instance.PushBackButtonAction("ToyPromoPopup", Hide, BackButtonUI.SpriteType.Back, true);
		}

		_closeButton.gameObject.SetActive(automaticallyShown);

		AnalyticsSystem.SendEvent("toy_promo_popup_shown", new[] { new KeyValuePair<string, object>("mode", automaticallyShown ? "automatic" : "manual") }, SingletonBehaviour<VehicleManager>.Instance.OwnedVehicleList.Length);
	}

	public void Hide()
	{
		// Pops only when Hide is the top back action, so closing with the close button leaves
		// other actions in place.
		BackButtonUI.Instance.PopBackButtonOnlyIfCurrentAction(Hide);
		_onHide();
		_animator.SetBool("Visible", false);

		StartCoroutine(HideAfterDelay());
	}

	private IEnumerator HideAfterDelay() {
		yield return new WaitForSeconds(0.5f);
		gameObject.SetActive(false);
	}

	public void GoToWebsiteButton()
	{
		AnalyticsSystem.SendEvent("toy_promo_engaged_with", new KeyValuePair<string, object>[0], SingletonBehaviour<VehicleManager>.Instance.OwnedVehicleList.Length);

		StartCoroutine(OpenUrlAfterDelay());
	}

	/// <summary>
	/// Closes the same way as Hide, then waits the same half second before opening the territory's
	/// collect URL and deactivating.
	/// </summary>
	private IEnumerator OpenUrlAfterDelay()
	{
		BackButtonUI.Instance.PopBackButtonOnlyIfCurrentAction(Hide);
		_onHide();
		_animator.SetBool("Visible", false);

		yield return new WaitForSeconds(0.5f);
		Application.OpenURL(Utils.ScriptableObjectSingleton<TerritoryConfigs>.Instance.CurrentConfig.CollectURL);
		gameObject.SetActive(false);
	}
}
