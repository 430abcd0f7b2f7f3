/*
 * Takes the first requested count of serialized names after Shuffle; asking for more returns all
 * of them.
 */
using System.Linq;
using UnityEngine;

class PlayerNameConfig : Utils.ScriptableObjectSingleton<PlayerNameConfig>
{
    [SerializeField]
    string[] _playerNames = null;

    public string[] GetRandomPlayerNames(int number)
    {
        return _playerNames.Shuffle().Take(number).ToArray();
    }
}
