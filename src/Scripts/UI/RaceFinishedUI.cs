/*
 * Runs the end-of-race screen. Show fills in the time, either the finishing place or the
 * time-trial medal, the standings and the world rank, and caches the event, position and medal.
 * ANIM_StartSequence then runs the reward chain from that cached state, so Show must come first.
 * The chain shows the currency prize and flies doobers to the profile after 1 s. Adding the
 * currency starts a countdown that calls PrizeAwarded, which does the same for race points. The
 * chain ends in RacePointsAwarded, which shows the standings for races or the buttons for time
 * trials.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

/*
* This is the UI shown when the race has just finished
*/
class RaceFinishedUI : SingletonBehaviour<RaceFinishedUI>
{
    [SerializeField] private Animator _animator;
    [SerializeField] private Image _backgroundImage;
    [SerializeField] private RaceResultsUI _raceResultsUI;
    [SerializeField] private WorldRankUI _worldRankUI;
    [SerializeField] private GameObject _restartRaceButton;

    [Header("Time")]
    [SerializeField] private TextMeshProUGUI _timeText;

    [Header("Prize")]
    [SerializeField] private PrizeAreaUI _prizeArea;

    [Header("Position")]
    [SerializeField] private TextMeshProUGUI _positionText;
    [SerializeField] private GameObject _positionArea;

    [Header("Time Trial")]
    [SerializeField] private TextMeshProUGUI _timeTrialGoalAchievedTime;
    [SerializeField] private GameObject _timeTrialGoalAchievedArea;
    [SerializeField] private Image _timeTrialGoalAchievedImage;
    [SerializeField] private TextMeshProUGUI _timeTrialGoalAchievedName;

	[Header("Localization Strings")]
    [SerializeField] private LocalizedString _prizeString;

	[Header("Audio")]
	[SerializeField] private AudioSource _audioSource;

	private RaceEventConfig _currentEventConfig;
    private int _position;
    private TimeTrialGoal _timeTrialGoalAchieved;


    protected override void Awake()
    {
        base.Awake();
        gameObject.SetActive(false);
    }

    public void Show(RaceEventConfig currentEventConfig, int position, float time, Leaderboard.RankAndTimePromise rankAndTimePromise)
    {
        // No restart is offered during the intro tutorial.
        _restartRaceButton.gameObject.SetActive(!SingletonBehaviour<RaceController>.Instance.InIntroTutorial);

        _currentEventConfig = currentEventConfig;
        _position = position;

        gameObject.SetActive(true);

        _backgroundImage.sprite = currentEventConfig.Track.LoadTrackImage();

        switch (_currentEventConfig.EventType)
        {
            case EventType.Race:
                // The localisation key is built from the place, so position 2 looks up "Position
                // 2".
                _positionText.text = ScriptLocalization.Get("Position " + position);
                _positionArea.SetActive(true);
                _timeTrialGoalAchievedArea.SetActive(false);
                break;
            case EventType.TimeTrial:
                _positionArea.SetActive(false);

                // The medal is only set for time trials, and later steps read it only in their
                // time-trial branches.
                _timeTrialGoalAchieved = currentEventConfig.GetGoalAchieved(time);
                AnalyticsSystem.SendEvent(
                    "event_finished_medal",
                    new[]
                    {
                        new KeyValuePair<string, object>("event_name", currentEventConfig.InternalName),
                        new KeyValuePair<string, object>("medal", _timeTrialGoalAchieved.ToString())
                    },
                    time);

                if (_timeTrialGoalAchieved == TimeTrialGoal.None)
                {
                    _timeTrialGoalAchievedArea.gameObject.SetActive(false);
                }
                else
                {
                    _timeTrialGoalAchievedImage.sprite = _timeTrialGoalAchieved.LoadSprite();
                    _timeTrialGoalAchievedName.text = _timeTrialGoalAchieved.GetLocalisedName();
                    // Goal values are one above their index in TimeTrialGoalTimes, so goal value 1
                    // reads element 0. The None branch above keeps this lookup from running when
                    // there is no medal.
                    _timeTrialGoalAchievedTime.text =
                        TimeUtils.SecondsToMinutesSecondsMillisecondsString(
                            currentEventConfig.TimeTrialGoalTimes[(int)_timeTrialGoalAchieved - 1]);
                    _timeTrialGoalAchievedArea.SetActive(true);
                }
                break;
            default:
                // Any other event type throws, here and in every later switch over it.
                throw new ArgumentOutOfRangeException();
        }

        _timeText.text = TimeUtils.SecondsToMinutesSecondsMillisecondsString(time);
        _raceResultsUI.Setup();
        _worldRankUI.Setup(rankAndTimePromise);
        _audioSource.Play();
    }

    /// <summary>
    /// In the tutorial no prize or points are given. The screen waits 2 s, shows the results, and
    /// brings up the buttons 0.5 s later, whatever the event type.
    /// </summary>
    private void ANIM_StartSequence()
    {
        if (SingletonBehaviour<RaceController>.Instance.InIntroTutorial)
        {
            Debug.Log("In Intro tutorial - not rewarding player");
            StartCoroutine(WaitThenShowRaceResults());
            return;
        }

        Debug.Log("Rewarding player");
        SingletonBehaviour<ProfileUI>.Instance.Show();
        
        // The prize comes from the finishing place for races and from the medal for time trials.
        int prize = 0;
        switch (_currentEventConfig.EventType)
        {
            case EventType.Race:
                prize = _currentEventConfig.GetCurrencyRewardForPlace(_position);
                break;
            case EventType.TimeTrial:
                prize = _currentEventConfig.GetCurrencyRewardForTimeTrialGoalAchieved(_timeTrialGoalAchieved);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        _prizeArea.Show(_prizeString.ToString(), "Currency", prize);

        StartCoroutine(AwardPrizeAfterDelay(prize));
    }

    private IEnumerator AwardPrizeAfterDelay(int prize)
    {
        yield return new WaitForSeconds(1f);

        // Doobers fly from the prize value's world position to the currency element. When they
        // land, the callback adds the currency and starts the countdown that leads to
        // PrizeAwarded.
        SingletonBehaviour<ProfileUI>.Instance.CurrencyUIElement.ShowDoobers(
            _prizeArea.ValueTextWorldPosition,
            () =>
            {
                _prizeArea.StartCountdown(PrizeAwarded);
                SingletonBehaviour<CurrencyManager>.Instance.AddCurrency(prize);
            });
    }

    private void PrizeAwarded()
    {
        int numberOfRacePoints;
        switch (_currentEventConfig.EventType)
        {
            case EventType.Race:
                numberOfRacePoints = SingletonBehaviour<RaceResultsManager>.Instance.GetNumberOfPointsForPosition(_currentEventConfig, _position);
                break;
            case EventType.TimeTrial:
                numberOfRacePoints = SingletonBehaviour<RaceResultsManager>.Instance.GetNumberOfPointsForTimeTrialGoalAchieved(_currentEventConfig, _timeTrialGoalAchieved);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        int pointsAlreadyAwarded = SingletonBehaviour<RaceResultsManager>.Instance.GetPoints(_currentEventConfig);
        // Only points above those already stored for this event count as new. If 10 are earned and
        // 6 are stored, 4 are new; if 5 are earned and 6 are stored, the result is -1 and nothing
        // new is earned.
        int pointsToAward = numberOfRacePoints - pointsAlreadyAwarded;

        // With nothing new, the points display is skipped and the chain jumps straight to its
        // final step.
        if (pointsToAward <= 0)
        {
            Debug.Log("Not awarding " + numberOfRacePoints + " race points as already awarded " + pointsAlreadyAwarded);
            RacePointsAwarded();
            return;
        }

        _prizeArea.Show(_prizeString.ToString(), "RacePoints", numberOfRacePoints);

        StartCoroutine(AwardRacePointsAfterDelay(numberOfRacePoints));
    }

    private IEnumerator AwardRacePointsAfterDelay(int numberOfRacePoints)
    {
        yield return new WaitForSeconds(1f);

        // This mirrors the currency step but targets the race-points element, and its countdown
        // ends in RacePointsAwarded.
        SingletonBehaviour<ProfileUI>.Instance.RacePointsUIElement.ShowDoobers(
            _prizeArea.ValueTextWorldPosition,
            () =>
            {
                _prizeArea.StartCountdown(RacePointsAwarded);
                SingletonBehaviour<RaceResultsManager>.Instance.AwardPoints(_currentEventConfig, numberOfRacePoints);
            });
    }

    /// <summary>
    /// Races show the standings first, while time trials have no standings step and go straight to
    /// the buttons.
    /// </summary>
    private void RacePointsAwarded()
    {
        switch (_currentEventConfig.EventType)
        {
            case EventType.Race:
                StartCoroutine(WaitThenShowRaceResults());
                break;
            case EventType.TimeTrial:
                ShowButtons();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void ShowButtons()
    {
        _animator.SetBool("ShowButtons", true);
    }

    /// <summary>
    /// The ShowRaceResults trigger fires 2 s after the call, and the buttons follow 0.5 s later,
    /// 2.5 s in all.
    /// </summary>
    private IEnumerator WaitThenShowRaceResults()
    {
        yield return new WaitForSeconds(2f);
        _animator.SetTrigger("ShowRaceResults");

		yield return new WaitForSeconds(0.5f);
        ShowButtons();
    }

    /// <summary>
    /// The profile and this screen are hidden before the restart. The analytics event reads the
    /// config from RaceController rather than the one cached by Show.
    /// </summary>
    public void RestartRaceButton()
    {
        SingletonBehaviour<ProfileUI>.Instance.Hide();

        gameObject.SetActive(false);
        AnalyticsSystem.SendEvent(
            "event_restart",
            new[]
            {
                new KeyValuePair<string, object>("event_name", SingletonBehaviour<RaceController>.Instance.CurrentEventConfig.InternalName),
                new KeyValuePair<string, object>("location", "race_finished_screen")
            });

        SingletonBehaviour<RaceController>.Instance.RestartRace();
    }

    /// <summary>
    /// The cached config of the event just finished is passed back.
    /// </summary>
    public void QuitButton()
    {
        SingletonBehaviour<GameController>.Instance.ReturnToGarage(_currentEventConfig);
    }
}
