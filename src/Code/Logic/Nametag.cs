/*
 * Shows the child TextMeshPro label only while the race is in WaitingToStart or Racing, and hides
 * it in every other state.
 */
using TMPro;
using UnityEngine;

class Nametag : MonoBehaviour
{
	private RaceController _raceController;
	private TextMeshPro _text;

	public void Update()
	{
		// Both references are looked up on the first Update and kept after that.
		if (_raceController == null)
		{
			_raceController = SingletonBehaviour<RaceController>.Instance;
		}
		if (_text == null)
		{
			_text = GetComponentInChildren<TextMeshPro>();
		}

		if (_raceController.State == RaceController.RaceState.WaitingToStart ||
			_raceController.State == RaceController.RaceState.Racing)
		{
			_text.enabled = true;
		}
		else
		{
			_text.enabled = false;
		}
	}
}
