/*
 * Holds a serialized set of localized message box definitions, each found by name through a lookup
 * dictionary built when the asset is enabled. Title and body text can be formatted with arguments.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class MessageBoxConfigs : Utils.ScriptableObjectSingleton<MessageBoxConfigs>
{
    [Serializable]
    public class MessageBoxConfig
    {
        [SerializeField]
        string _name;
        public string Name => _name;

        [SerializeField]
        I2.Loc.LocalizedString _title;
        public string TitleText => _title.ToString();

        [SerializeField]
        I2.Loc.LocalizedString _body;
        /// <summary>
        /// The arguments are passed to the localized string for formatting.
        /// </summary>
        public string GetBodyText(params object[] args) => _body.ToString(args);

        [SerializeField]
        I2.Loc.LocalizedString _primaryButton;
        public string PrimaryButtonText => _primaryButton.ToString();

        [SerializeField]
        I2.Loc.LocalizedString _secondaryButton;
        public string SecondaryButtonText => _secondaryButton.ToString();

        [SerializeField]
        bool _hasSecondaryButton;
        public bool HasSecondaryButton => _hasSecondaryButton;

        public string GetTitleText(params object[] args) => _title.ToString(args);
    }

    [SerializeField]
    MessageBoxConfig[] _messageBoxes = null;

    Dictionary<string, MessageBoxConfig> _messageBoxLookup = new Dictionary<string, MessageBoxConfig>();

    void OnEnable()
    {
        foreach (var config in _messageBoxes)
        {
            // Assignment rather than Add means a duplicate name keeps the later entry instead of
            // throwing.
            _messageBoxLookup[config.Name] = config;
        }
    }

    public MessageBoxConfig GetConfig(string name)
    {
        // The indexer throws KeyNotFoundException for an unknown name, unlike
        // RaceEventConfigs.GetConfig, which returns null.
        return _messageBoxLookup[name];
    }
}
