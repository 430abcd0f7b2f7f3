/*
 * Fills the rank and player-id labels once a leaderboard rank promise has a result, then sets the
 * optional animator's Visible flag. Setup only registers the handler, so the labels stay unchanged
 * until then.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

class WorldRankUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _rankText;
    [SerializeField]
    private TextMeshProUGUI _playerIdText;
    [SerializeField]
    private Animator _animator;


    [SerializeField, Header("Localisation Strings")]
    private LocalizedString _playerIdString;

    //----------------------------------------------------------------

    public void Setup(Leaderboard.RankAndTimePromise rankAndTimePromise)
    {
        rankAndTimePromise.WhenHasResult(OnRankAndTimeRecieved);
    }

    private void OnRankAndTimeRecieved(Leaderboard.RankAndTimePromise promise)
    {
        _rankText.text = promise.Rank.ToString();
        // The id shown comes from the static Leaderboard.PlayFabId, not from the promise.
        _playerIdText.text = _playerIdString.ToString(Leaderboard.PlayFabId);
        if (_animator != null)
        {
            _animator.SetBool("Visible", true);
        }
    }

}
