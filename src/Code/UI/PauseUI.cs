/*
 * Drives the pause overlay. Show stores a close callback, animates in, registers a back-button
 * action and copies the audio settings into the toggles. The back button animates the overlay out,
 * runs the callback and deactivates the object after a delay. Exit and restart set the time scale
 * back to 1 and end temporary muting, then send an analytics event and hand control to the game or
 * race controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Opencoding.CommandHandlerSystem;
using UnityEngine;
using UnityEngine.UI;

public class PauseUI : SingletonBehaviour<PauseUI>
{
	[SerializeField] private Animator _animator;
	[SerializeField] private GameObject _returnToGarageButton;
	[SerializeField] private Toggle _musicToggle;
	[SerializeField] private Toggle _soundEffectsToggle;

	private Action _onClosed;
	private float _countdownSeconds;
	private bool _isCountingDown;

	protected override void Awake()
	{
		base.Awake();

		gameObject.SetActive(false);
	}

	public void Show(Action onClosed)
	{
		_onClosed = onClosed;

		gameObject.SetActive(true);
		_animator.SetBool("Visible", true);
		BackButtonUI.Instance.PushBackButtonAction("PauseUI", BackButton, BackButtonUI.SpriteType.Back, true);

		if (SingletonBehaviour<RaceController>.Instance.InIntroTutorial)
		{
			_returnToGarageButton.SetActive(false);
		}

		_musicToggle.isOn = SingletonBehaviour<AudioManager>.Instance.MusicEnabled;
		_soundEffectsToggle.isOn = SingletonBehaviour<AudioManager>.Instance.SoundEffectsEnabled;
	}

	private void BackButton()
	{
		_animator.SetBool("Visible", false);
		// Relies on Show having set _onClosed first.
		_onClosed();
		StartCoroutine(HideAfterDelay());
	}

	private IEnumerator HideAfterDelay()
	{
		// The object stays active for 0.5 seconds so the Visible=false animation can play before
		// it is deactivated.
		yield return new WaitForSeconds(0.5f);
		gameObject.SetActive(false);
	}

	public void ExitToGarage()
	{
		AnalyticsSystem.SendEvent("event_quit",
			new[]
			{
				new KeyValuePair<string, object>("event_name",
					SingletonBehaviour<RaceController>.Instance.CurrentEventConfig.InternalName)
			},
			SingletonBehaviour<RaceController>.Instance.TimeOfRaceStart);
		// Time scale and temporary mute are reset before leaving, so the garage does not inherit
		// them.
		Time.timeScale = 1.0f;
		SingletonBehaviour<AudioManager>.Instance.MuteTemporarily(false);
		SingletonBehaviour<GameController>.Instance.ReturnToGarage(SingletonBehaviour<RaceController>.Instance.CurrentEventConfig);
	}

	public void RestartRace()
	{
		gameObject.SetActive(false);
		Time.timeScale = 1.0f;
		SingletonBehaviour<AudioManager>.Instance.MuteTemporarily(false);
		// Restart bypasses BackButton, so the close animation and callback do not run, and the
		// back-button entry is removed here instead.
		BackButtonUI.Instance.PopBackButtonAction(BackButton);
		AnalyticsSystem.SendEvent("event_restart",
			new[]
			{
				new KeyValuePair<string, object>("event_name",
					SingletonBehaviour<RaceController>.Instance.CurrentEventConfig.InternalName),
				new KeyValuePair<string, object>("location", "pause_screen")
			});

		SingletonBehaviour<RaceController>.Instance.RestartRace();
	}

	public void MusicToggled(bool enabled)
	{
		SingletonBehaviour<AudioManager>.Instance.MusicEnabled = enabled;
	}

	public void SoundEffectsToggled(bool enabled)
	{
		SingletonBehaviour<AudioManager>.Instance.SoundEffectsEnabled = enabled;
	}
}
