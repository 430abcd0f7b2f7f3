/*
 * Keeps one SaveFile object as compact JSON in save.dat under Unity's persistent data path. Awake
 * builds writer and reader settings that share converters for Vector3 and Quaternion, then loads
 * the file. A missing file, one that cannot be parsed, or one with an older version is replaced by
 * a freshly initialised SaveFile. Save only sets a flag that Update turns into a write on the next
 * frame, while SaveNow writes at once; both go through SaveToString. DeleteSave blocks every later
 * write for the rest of the session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Opencoding.CommandHandlerSystem;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

/// <summary>
/// Root object serialised to JSON; each manager's state sits in its own field and is seeded from
/// that type's Default on a new save.
/// </summary>
[Serializable]
internal class SaveFile
{
    /// <summary>
    /// A loaded file whose _version is below this value is discarded and replaced by defaults, so
    /// raising it wipes every older save; equal or higher versions are kept.
    /// </summary>
    public const int _currentVersion = 5;
    public int _version;
    public VehicleManagerSaveData _vehicleManagerSaveData;
    public LocalNotificationManagerSaveData _localNotificationManagerSaveData;
    public MetadataManagerSaveData _metadataManagerSaveData;
    public CurrencyManagerSaveData _currencyManagerSaveData;
    public RaceResultsManagerSaveData _raceResultsManagerSaveData;
    public TutorialManagerSaveData _tutorialManagerSaveData;

    public void InitialiseNewSaveFile()
    {
        _version = _currentVersion;
        _vehicleManagerSaveData = VehicleManagerSaveData.Default;
        _localNotificationManagerSaveData = LocalNotificationManagerSaveData.Default;
        _metadataManagerSaveData = MetadataManagerSaveData.Default;
        _currencyManagerSaveData = CurrencyManagerSaveData.Default;
        _raceResultsManagerSaveData = RaceResultsManagerSaveData.Default;
        _tutorialManagerSaveData = TutorialManagerSaveData.Default;
    }
}

internal class SaveSystem : SingletonBehaviour<SaveSystem>
{
    /// <summary>
    /// Writes a Vector3 as an object with x, y and z members and reads it back from the same keys;
    /// a missing key makes the dictionary lookup throw, which Load catches.
    /// </summary>
    public class VectorConverter : JsonConverter
    {
        public override bool CanConvert(Type t) { return t == typeof(Vector3); }

        public override Dictionary<string, object> WriteJson(Type type, object value)
        {
            Vector3 vector = (Vector3)value;
            Dictionary<string, object> vectorData = new Dictionary<string, object>();
            vectorData.Add("x", vector.x);
            vectorData.Add("y", vector.y);
            vectorData.Add("z", vector.z);
            return vectorData;
        }

        public override object ReadJson(Type type, Dictionary<string, object> value)
        {
            Vector3 vector = new Vector3(CastFloat(value["x"]), CastFloat(value["y"]), CastFloat(value["z"]));
            return vector;
        }
    }
    
    public class QuaternionConverter : JsonConverter
    {
        public override bool CanConvert(Type t) { return t == typeof(Quaternion); }

        public override Dictionary<string, object> WriteJson(Type type, object value)
        {
            Quaternion quaternion = (Quaternion)value;
            Dictionary<string, object> vectorData = new Dictionary<string, object>();
            vectorData.Add("x", quaternion.x);
            vectorData.Add("y", quaternion.y);
            vectorData.Add("z", quaternion.z);
            vectorData.Add("w", quaternion.w);
            return vectorData;
        }

        public override object ReadJson(Type type, Dictionary<string, object> value)
        {
            // Reads the members in x, y, z, w order to match the Quaternion constructor and
            // WriteJson above.
            Quaternion quaternion = new Quaternion(CastFloat(value["x"]), CastFloat(value["y"]), CastFloat(value["z"]), CastFloat(value["w"]));
            return quaternion;
        }
    }

    /// <summary>
    /// Load leaves this non-null, so managers can read and fill it once Awake has finished.
    /// </summary>
    public SaveFile SaveFile { get; private set; }

    /// <summary>
    /// Set by Save and cleared by Update after writing, so any number of Save calls within one
    /// frame collapse into a single disk write.
    /// </summary>
    private bool _saveNextFrame;
    private const string SAVE_FILE_NAME = "save.dat";
    /// <summary>
    /// Once DeleteSave has run, SaveNow returns early so nothing recreates the file before the
    /// application quits.
    /// </summary>
    private bool _justDeletedSaved;
    private JsonWriterSettings _jsonWriterSettings;
    private JsonReaderSettings _jsonReaderSettings;

    private static string SaveFilePath { get { return Path.Combine(Application.persistentDataPath, SAVE_FILE_NAME); } }

    /// <summary>
    /// The serializer settings must exist before Load runs, because Load reads the file and
    /// CreateNewSaveFile writes it through them.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);

        CommandHandlers.RegisterCommandHandlers(this);

        _jsonWriterSettings = new JsonWriterSettings();
        _jsonWriterSettings.PrettyPrint = false;
        _jsonWriterSettings.AddTypeConverter(new VectorConverter());
        _jsonWriterSettings.AddTypeConverter(new QuaternionConverter());

        _jsonReaderSettings = new JsonReaderSettings();
        _jsonReaderSettings.AddTypeConverter(new VectorConverter());
        _jsonReaderSettings.AddTypeConverter(new QuaternionConverter());

        Load();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        CommandHandlers.UnregisterCommandHandlers(this);
    }

    private void Update()
    {
        if ( _saveNextFrame )
        {
            SaveNow();
            _saveNextFrame = false;
        }
    }

    private void Load()
    {
        string saveFilePath = SaveFilePath;
        if ( !File.Exists(saveFilePath) )
        {
            CreateNewSaveFile();
        }
        else
        {
            using ( FileStream fs = File.OpenRead(SaveFilePath) )
            {
                JsonReader reader = new JsonReader(fs, _jsonReaderSettings);
                try
                {
                    // Any parse or conversion error leaves SaveFile null, which the check below
                    // treats like a missing file.
                    SaveFile = (SaveFile)reader.Deserialize(typeof(SaveFile));
                }
                catch ( Exception )
                {
                    // An unreadable save file is replaced below, as an empty one is.
                }
            }
            // Example: a file saved with _version 4 is discarded when _currentVersion is 5 and
            // overwritten at once with defaults.
            if ( SaveFile == null || SaveFile._version < SaveFile._currentVersion )
            {
                Debug.LogWarning("Created new save file as the saved one is unreadable or its version has changed");
                CreateNewSaveFile();
            }
        }
    }

    /// <summary>
    /// Writes the defaults straight away, so the file exists on disk from the first launch onward.
    /// </summary>
    private void CreateNewSaveFile()
    {
        SaveFile = new SaveFile();
        SaveFile.InitialiseNewSaveFile();
        SaveNow();
    }

    /// <summary>
    /// Clears two PlayerPrefs keys, deletes save.dat and quits; the flag stops Update or other
    /// callers from rewriting the file during shutdown.
    /// </summary>
    [CommandHandler]
    public void DeleteSave()
    {
        PlayerPrefs.DeleteKey("IXVIVANRacer/LanguageOverride");
        PlayerPrefs.DeleteKey("IXVIVANRacer/BenchmarkResult");
        File.Delete(SaveFilePath);
        _justDeletedSaved = true;
        Application.Quit();
    }

    public void SaveNow()
    {
        if ( _justDeletedSaved )
        {
            return;
        }

        File.WriteAllText(SaveFilePath, SaveToString());
        // The confirmation is logged only when the save was triggered from a console command.
        if ( CommandHandlers.CurrentExecutingCommand != null )
        {
            Debug.Log("Saved!");
        }
    }

    /// <summary>
    /// Serialises the whole SaveFile without touching disk; SaveNow writes this string over the
    /// file.
    /// </summary>
    public string SaveToString()
    {
        StringWriter sw = new StringWriter();
        JsonWriter writer = new JsonWriter(sw, _jsonWriterSettings);
        writer.Write(SaveFile);
        sw.Close();
        return sw.ToString();
    }

    [CommandHandler]
    public void Save()
    {
        _saveNextFrame = true;
    }
}
