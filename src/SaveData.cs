/*
 * Keeps the game's persistent state in one serializable SaveInstance and exposes it through the
 * static SaveData facade. The static constructor runs Load, which decrypts and deserializes the
 * file or falls back to a fresh default instance, and then snapshots the chapter flags into
 * clearedChapters. Every setter and unlock method changes the shared instance and raises isDirty
 * only when a stored value actually changes. Save writes the instance back only while isDirty is
 * set, so callers can call it freely. Getters for decks and onmyo slots hand out clones, so
 * callers cannot change stored data without going through a setter.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JALDADOR;

/// <summary>
/// Player identity; two PlayerData values are equal when their guid strings match, whatever their
/// names are.
/// </summary>
[System.Serializable]
public sealed class PlayerData : System.IEquatable<PlayerData> {
#region Constant Variable
    public const int PlayerNameLength = 11;
#endregion
#region Serializable Variable
    public string guid;
    public string name;
#endregion
#region Constructor
    public PlayerData() {
        // The "N" format gives 32 hex digits with no hyphens, and a new one is made for every
        // fresh player.
        guid = System.Guid.NewGuid().ToString("N");
        name = "";
    }

    public PlayerData(string guid, string name) {
        this.guid = guid;
        // Names longer than PlayerNameLength are cut, so a 15-character name keeps only its first
        // 11 characters.
        this.name = name.Length > PlayerNameLength ? name.Substring(0, PlayerNameLength) : name;
    }
#endregion
#region Public Property
    /// <summary>
    /// Appends a fixed suffix to the stored name; SaveData.teamName may append a further marker.
    /// </summary>
    public string teamName { get { return name + "軍"; } }
#endregion
#region Public Methods
    /// <summary>
    /// Compares by guid only, which keeps it consistent with GetHashCode so PlayerData works as a
    /// dictionary key.
    /// </summary>
    public bool Equals(PlayerData other) {
        if (object.ReferenceEquals(other, null)) return false;
        if (object.ReferenceEquals(other, this)) return true;
        return guid == other.guid;
    }

    public override bool Equals(object obj) {
        if (object.ReferenceEquals(obj, null)) return false;
        if (object.ReferenceEquals(obj, this)) return true;
        var other = obj as PlayerData;
        if (other == null) return false;
        return guid == other.guid;
    }

    public override int GetHashCode() {
        return guid.GetHashCode();
    }
#endregion
}

/// <summary>
/// A party of exactly six CharID slots plus a name; empty slots hold default CharID values rather
/// than null.
/// </summary>
[System.Serializable]
public sealed class DeckData {
#region Constant Variable
    public const int DeckNameLength = 10;
    public const int TotalCostLimit = 120;
#endregion
#region Serializable Variable
    public string name;
    public CharID[] member;
#endregion
#region Constructor
    public DeckData() {
        name = "";
        member = new CharID[] {
            new CharID(), new CharID(), new CharID(),
            new CharID(), new CharID(), new CharID()
        };
    }

    /// <summary>
    /// BinaryFormatter does not run constructors, so this refills name and the six slots before the
    /// stream's values overwrite them, and fields missing from the stream keep these defaults.
    /// </summary>
    [OnDeserializing()]
    void OnDeserializing(StreamingContext context) {
        name = "";
        member = new CharID[] {
            new CharID(), new CharID(), new CharID(),
            new CharID(), new CharID(), new CharID()
        };
    }
#endregion
#region Public Methods
    public DeckData Clone() { return new DeckData().Apply(this); }

    /// <summary>
    /// Copies into the existing CharID objects in place instead of sharing src's objects, so this
    /// deck's members array stays its own; src must have at least as many members as this deck.
    /// </summary>
    public DeckData Apply(DeckData src) {
        name = src.name;
        for(int i = 0; i < member.Length; i++)
            member[i].Apply(src.member[i]);
        return this;
    }

    /// <summary>
    /// Despite its name this is an equality test, not an ordering: it returns true only when the
    /// names and all six slots match.
    /// </summary>
    public bool CompareTo(DeckData other) {
        if(name != other.name) return false;
        for(int i = 0; i < member.Length; i++) {
            if(member[i] != other.member[i]) return false;
        }
        return true;
    }

    /// <summary>
    /// A slot whose status lookup returns null makes the deck NotEnough at once; otherwise the
    /// costs are summed.
    /// </summary>
    public DeckError Validate(CharDB charDB) {
        int cost = 0;
        foreach(CharStatus status in member.Select(id => charDB.GetCharStatus(id))) {
            if(status == null)
                return DeckError.NotEnough;
            cost += status.cost;
        }
        // The limit is inclusive: a total of exactly 120 is NoError, while 121 gives CostOver.
        return cost > TotalCostLimit ? DeckError.CostOver : DeckError.NoError;
    }
#endregion
}

/// <summary>
/// The serialized save record; SaveData owns the only live instance and Save writes it through
/// BinaryFormatter.
/// </summary>
[System.Serializable]
sealed class SaveInstance {
#region Constant Variable
    /// <summary>
    /// Number of bits in each of the two onmyo part sets; part indexes must be below it.
    /// </summary>
    const int MaxOnmyoPartsCount = 32;
#endregion
#region Serializable Variable
    public string savedVersion;
    public PlayerData player;
    public float masterVolume;
    public float volumeBGM;
    public float volumeSE;
    public bool autoBirdview;
    public bool alwaysShowMiniMap;
    public bool autoPauseBackground;
    public bool noCameraZoom;
    public int listenPort;
    public string lastUsedIP;
    public string natFacilitatorIP;
    public string masterServerIP;
    public DeckData lastSelectedParty;
    public List<DeckData> savedParty;
    /// <summary>
    /// Index into onmyoDama of the selected slot, or -1 when none is selected.
    /// </summary>
    public int lastSelectedOnmyoSlot;
    public OnmyoDama[] onmyoDama;
    public int selectableStage;
    public List<CharID> charList;
    public BitArray hasOnmyoPartsYIN;
    public BitArray hasOnmyoPartsYAN;
    /// <summary>
    /// Flags addressed as [key, bit]; for chapters the key is the zero-based scenario and the bit
    /// is the zero-based chapter.
    /// </summary>
    public DictionaryBit32<short> chapterFlags;
    public DictionaryBit32<short> triggerFlags;
#endregion
#region Constructor
    /// <summary>
    /// Only a brand-new save gets the two starter characters and the first chapter; deserialization
    /// skips this constructor and runs Initialize alone.
    /// </summary>
    public SaveInstance() {
        Initialize();
        charList.Add(new CharID(CharType.Reimu, 0));
        charList.Add(new CharID(CharType.Marisa, 0));
        lastSelectedParty.member[2].type = CharType.Reimu;
        lastSelectedParty.member[3].type = CharType.Marisa;
        // Scenario 1, chapter 1 in zero-based form, so a new player can start the first event.
        chapterFlags[0, 0] = true;
    }
#endregion
#region Public Methods
    /// <summary>
    /// Packs one-based ids into one key, for example scenario 2 and chapter 3 give (1 * 100) + 2 =
    /// 102; chapter ids up to 100 stay unique per scenario.
    /// </summary>
    public static short CalcTriggerKey(int scenarioID, int chapterID) {
        return (short)((scenarioID - 1) * 100 + (chapterID - 1));
    }
#endregion
#region Private Methods
    /// <summary>
    /// Sets every field to its default, so it serves both new saves and deserialization, where
    /// stream values then replace these.
    /// </summary>
    void Initialize() {
        savedVersion = "5.0.0";
        player = new PlayerData();
        masterVolume = 1.0f;
        volumeBGM = 0.4f;
        volumeSE = 0.5f;
        autoBirdview = false;
        alwaysShowMiniMap = false;
        listenPort = 10800;
        lastUsedIP = "";
        natFacilitatorIP = "203.0.113.10:" + 25264;
        masterServerIP = "203.0.113.10:" + 25263;
        lastSelectedParty = new DeckData();
        savedParty = new List<DeckData>();
        lastSelectedOnmyoSlot = -1;
        // All ten slots start as null, meaning empty.
        onmyoDama = new OnmyoDama[SaveData.OnmyoDamaCount];
        selectableStage = 1;
        charList = new List<CharID>();
        hasOnmyoPartsYIN = new BitArray(MaxOnmyoPartsCount);
        hasOnmyoPartsYAN = new BitArray(MaxOnmyoPartsCount);
        chapterFlags = new DictionaryBit32<short>();
        triggerFlags = new DictionaryBit32<short>();
    }

    /// <summary>
    /// Runs before the formatter fills fields, so collections exist and fields absent from older
    /// data keep their defaults.
    /// </summary>
    [OnDeserializing()]
    void OnDeserializing(StreamingContext context) {
        Initialize();
    }

    [OnDeserialized()]
    void OnDeserialized(StreamingContext context) {
    }
#endregion
}

/// <summary>
/// Static access point for the single save instance; any first use triggers the static constructor
/// and so a Load.
/// </summary>
public static class SaveData {
#region Constant Variable
    public const int OnmyoDamaCount = 10;
    const string FileName = "gstsav.dat";
    /// <summary>
    /// The key and IV are the ASCII bytes of these constants, so each must stay exactly eight ASCII
    /// characters, the DES key and block size.
    /// </summary>
    const string KeyCode64 = "SAVE_KEY";
    const string IVCode64 = "SAVE_IV_";
#endregion
#region Static Variable
    /// <summary>
    /// A stage's position in this list is its bit in selectableStage, so reordering or inserting
    /// entries changes which saved stages are unlocked.
    /// </summary>
    public static readonly string[] BattleSceneNameList = new string[] {
        "Hakurei", "FoggyLake", "Koumakan", "Koumakan Hall",
        "Alice House", "Hakugyoku Stair", "Hakugyoku Ro",
        "Sunflower", "Bamboo", "Eientei", "Moon", "MountainFall",
        "Moriya", "Uchouten", "Subterrane", "Old Urban",
        "Chireiden Hall", "Myourenji", "MyourenjiNight", 
        "Seirensen"

    };
    /// <summary>
    /// Chapter flags as they were at load time; they live only in memory and are never written by
    /// Save.
    /// </summary>
    static DictionaryBit32<short> clearedChapters;
    #endregion
    #region Static Properties
    /// <summary>
    /// Builds the path under the user's Documents folder with forward slashes, inside a UTG
    /// subfolder.
    /// </summary>
    public static string filePath {
        get {
            string myDocuments = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            return myDocuments.Replace(@"\", "/") + "/UTG/" + FileName;
        }
    }

    /// <summary>
    /// Set by any change to saved state and cleared only by Load and a successful Save.
    /// </summary>
    public static bool isDirty { get; private set; }
    #endregion
    #region Static Variable
    public static bool isOverrided;
    static SaveInstance instance;
    #endregion
    #region Constructor
    /// <summary>
    /// Besides loading, it sets the target frame rate as a side effect of the first access to
    /// SaveData.
    /// </summary>
    static SaveData() {
        UnityEngine.Application.targetFrameRate = 60;
        Load();
        // Copies the freshly loaded flags so that WasChapterUnlocked still answers from the
        // start-of-session state after later unlocks.
        clearedChapters = new DictionaryBit32<short>();
        clearedChapters.Apply(instance.chapterFlags);
    }
    #endregion
    #region Static Methods
    /// <summary>
    /// Returns true only when an existing file was decrypted and deserialized into a non-beta save;
    /// every other path installs a fresh instance, marks it dirty and returns false.
    /// </summary>
    public static bool Load() {
        isDirty = false;
        string filePath = SaveData.filePath;
        string directory = Path.GetDirectoryName(filePath);
        bool hasFolder = Directory.Exists(directory);
        if(!hasFolder) {
            Directory.CreateDirectory(directory);
        }
        // With no file, the new default instance is marked dirty so the next Save creates the
        // file.
        if(!File.Exists(filePath)) {
            Utils.Log("No SaveData exists.");
            instance = new SaveInstance();
            isDirty = true;
            // The override attempt runs only when the folder already existed before this call, not
            // when it was just created.
            if(hasFolder) {
                isOverrided = SaveFile.OverrideIfExists(instance);
            }
            return false;
        }
        // Only serialization and cryptographic failures are caught and replaced with a fresh
        // instance; other IO exceptions propagate to the caller.
        try {
            using(var fileStream = File.Open(filePath, FileMode.Open)) {
                var desCryptoService = new DESCryptoServiceProvider();
                using(var desCryptoStream = new CryptoStream(fileStream, desCryptoService.CreateDecryptor(Encoding.ASCII.GetBytes(KeyCode64), Encoding.ASCII.GetBytes(IVCode64)), CryptoStreamMode.Read))
                {
                    var formatter = new BinaryFormatter();
                    // The binder limits which types the stream can map to during deserialization.
                    formatter.Binder = new SaveDataBinder();
                    instance = formatter.Deserialize(desCryptoStream) as SaveInstance;
                }
            }
        }
        catch(System.Exception e) when (e is SerializationException || e is CryptographicException) {
            Debug.LogError("SaveData is broken.");
            instance = new SaveInstance();
            isDirty = true;
            return false;
        }
        // A save whose stored version is a beta one is discarded and replaced in the same way as a
        // missing file.
        if(Version.IsBeta(instance.savedVersion)) {
            Debug.LogError("SaveData is broken.");
            instance = new SaveInstance();
            isDirty = true;
            if(hasFolder) {
                isOverrided = SaveFile.OverrideIfExists(instance);
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Does nothing unless something changed since the last Load or Save.
    /// </summary>
    public static void Save() {
        if(!isDirty) return;
        string filePath = SaveData.filePath;
        string directory = Path.GetDirectoryName(filePath);
        if(!Directory.Exists(directory)) {
            Directory.CreateDirectory(directory);
        }
        // FileMode.Create truncates any existing file, and the crypto stream is disposed first so
        // its final block is flushed before the file closes.
        using(var fileStream = new FileStream(filePath, FileMode.Create)) {
            var desCryptoService = new DESCryptoServiceProvider();
            using(var cryptoStream = new CryptoStream(fileStream, desCryptoService.CreateEncryptor(Encoding.ASCII.GetBytes(KeyCode64), Encoding.ASCII.GetBytes(IVCode64)), CryptoStreamMode.Write))
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(cryptoStream, instance);
            }
        }
        isDirty = false;
    }

    /// <summary>
    /// Resets progress only: stage unlocks, the last party, onmyo slots and parts, characters and
    /// chapter and trigger flags; player, options, network settings and saved parties stay as they
    /// are.
    /// </summary>
    public static void Reset() {
        isDirty = true;
        instance.selectableStage = 1;
        // Clears the existing CharID objects in place, keeping the six-slot array intact.
        foreach(CharID id in instance.lastSelectedParty.member) {
            id.type = CharType.None;
            id.rank = 0;
        }
        instance.lastSelectedParty.member[2].type = CharType.Reimu;
        instance.lastSelectedParty.member[3].type = CharType.Marisa;
        instance.lastSelectedOnmyoSlot = -1;
        instance.onmyoDama = new OnmyoDama[OnmyoDamaCount];
        instance.hasOnmyoPartsYIN.SetAll(false);
        instance.hasOnmyoPartsYAN.SetAll(false);
        instance.charList.Clear();
        instance.charList.Add(new CharID(CharType.Reimu, 0));
        instance.charList.Add(new CharID(CharType.Marisa, 0));
        instance.chapterFlags.Clear();
        instance.chapterFlags[0, 0] = true;     //first event unlocked
        instance.triggerFlags.Clear();
    }

    /// <summary>
    /// Grants all progress; either database may be null, and its part is then skipped.
    /// </summary>
    public static void Unlock(CharDB charDB, EventDB eventDB) {
        isDirty = true;
        // -1 sets all 32 bits, so every index in BattleSceneNameList tests as selectable.
        instance.selectableStage = -1;
        instance.lastSelectedOnmyoSlot = 0;
        // Fills only the first six slots, and only where empty, so existing onmyo dama survive.
        for(int i = 0; i < 6; i++) {
            if(instance.onmyoDama[i] == null) instance.onmyoDama[i] = new OnmyoDama(i, i);
        }
        instance.hasOnmyoPartsYIN.SetAll(true);
        instance.hasOnmyoPartsYAN.SetAll(true);
        if(charDB != null) {
            // Adds only ids not already in the list, so calling Unlock twice makes no duplicates.
            instance.charList.AddRange(charDB.allPlayableChar.Select(s => s.charID).Where(id => !instance.charList.Contains(id)));
        }
        if(eventDB != null) {
            for(int i = 0; i < eventDB.db.Length; i++) {
                var chList = eventDB.db[i].chapters;
                for(int j = 0; j < chList.Length; j++) {
                    instance.chapterFlags[(short)i, j] = true;
                    // Loops are zero-based but CalcTriggerKey and GetAchivementCount take
                    // one-based ids, hence i + 1 and j + 1.
                    foreach(int k in Enumerable.Range(0, eventDB.GetAchivementCount(i + 1, j + 1))) {
                        instance.triggerFlags[SaveInstance.CalcTriggerKey(i + 1, j + 1), k] = true;
                    }
                }
            }
        }
    }
    #endregion
    #region Player Properties
    public static string playerGUID { get { return instance.player.guid; } }

    /// <summary>
    /// A name is valid when it is non-empty and not made only of ASCII or ideographic spaces.
    /// </summary>
    public static bool ValidatePlayerName(string text) {
        if(string.IsNullOrEmpty(text)) return false;
        // The count reaches the length only when every character is a space, for example two
        // spaces give 2 >= 2 and are rejected.
        if(text.Count(c => c == ' ' || c == '\u3000') >= text.Length) return false;
        return true;
    }

    public static string playerName {
        get { return instance.player.name; }
        set {
            // Invalid names are ignored silently, leaving the old name and the dirty flag
            // unchanged.
            if(!ValidatePlayerName(value)) return;
            if(value.Length > PlayerData.PlayerNameLength) value = value.Substring(0, PlayerData.PlayerNameLength);
            if(instance.player.name != value) {
                instance.player.name = value;
                isDirty = true;
            }
        }
    }

    /// <summary>
    /// Demo builds append "*" to the player's team name.
    /// </summary>
    public static string teamName { get { return instance.player.teamName + (Version.isDemo ? "*" : ""); } }
    #endregion
    #region Options Properties
    /// <summary>
    /// This and the following option and network properties share one pattern: the dirty flag is
    /// raised only when the new value differs.
    /// </summary>
    public static float masterVolume {
        get { return instance.masterVolume; }
        set {
            if(instance.masterVolume != value) {
                instance.masterVolume = value;
                isDirty = true;
            }
        }
    }

    public static float volumeBGM {
        get { return instance.volumeBGM; }
        set {
            if(instance.volumeBGM != value) {
                instance.volumeBGM = value;
                isDirty = true;
            }
        }
    }

    public static float volumeSE {
        get { return instance.volumeSE; }
        set {
            if(instance.volumeSE != value) {
                instance.volumeSE = value;
                isDirty = true;
            }
        }
    }

    public static bool autoBirdview {
        get { return instance.autoBirdview; }
        set {
            if(instance.autoBirdview != value) {
                instance.autoBirdview = value;
                isDirty = true;
            }
        }
    }

    public static bool alwaysShowMiniMap {
        get { return instance.alwaysShowMiniMap; }
        set {
            if(instance.alwaysShowMiniMap != value) {
                instance.alwaysShowMiniMap = value;
                isDirty = true;
            }
        }
    }

    public static bool autoPauseBackground {
        get { return instance.autoPauseBackground; }
        set {
            if(instance.autoPauseBackground != value) {
                instance.autoPauseBackground = value;
                isDirty = true;
            }
        }
    }

    public static bool noCameraZoom {
        get { return instance.noCameraZoom; }
        set {
            if(instance.noCameraZoom != value) {
                instance.noCameraZoom = value;
                isDirty = true;
            }
        }
    }
    #endregion
    #region Network Properties
    public static int listenPort {
        get { return instance.listenPort; }
        set {
            if(instance.listenPort != value) {
                instance.listenPort = value;
                isDirty = true;
            }
        }
    }

    public static string lastUsedIP {
        get { return instance.lastUsedIP; }
        set {
            if(instance.lastUsedIP != value) {
                // The comparison uses the raw value, so setting null while "" is stored still
                // counts as a change and marks dirty.
                instance.lastUsedIP = value == null ? "" : value;
                isDirty = true;
            }
        }
    }

    public static string natFacilitatorIP {
        get { return instance.natFacilitatorIP; }
        set {
            if(instance.natFacilitatorIP != value) {
                // Null or empty restores the same default endpoint that Initialize uses.
                instance.natFacilitatorIP = string.IsNullOrEmpty(value) ? ("203.0.113.10:" + 25264) : value;
                isDirty = true;
            }
        }
    }

    public static string masterServerIP {
        get { return instance.masterServerIP; }
        set {
            if(instance.masterServerIP != value) {
                instance.masterServerIP = string.IsNullOrEmpty(value) ? ("203.0.113.10:" + 25263) : value;
                isDirty = true;
            }
        }
    }
    #endregion
#region Last Selected Party Properties
    /// <summary>
    /// The getter returns a clone so callers cannot edit the stored deck; the setter copies into it
    /// only when CompareTo finds a difference.
    /// </summary>
    public static DeckData lastSelectedParty {
        get { return instance.lastSelectedParty.Clone(); }
        set {
            if(!instance.lastSelectedParty.CompareTo(value)) {
                instance.lastSelectedParty.Apply(value);
                isDirty = true;
            }
        }
    }
#endregion
#region Saved Party Methods, Paroperties
    public static int savedPartyCount { get { return instance.savedParty.Count; } }

    public static DeckData GetSavedParty(int index) {
        return instance.savedParty[index].Clone();
    }

    /// <summary>
    /// Matches on the six members only, ignoring deck names, and returns the stored entry itself,
    /// not a clone.
    /// </summary>
    public static DeckData FindSavedParty(DeckData data) {
        return data == null ? null :
            instance.savedParty.Find(saved => {
                for(int i = 0; i < saved.member.Length; i++) {
                    if(!saved.member[i].Equals(data.member[i])) return false;
                }
                return true;
            });
    }

    /// <summary>
    /// Removes the first saved deck with the same members; a null or unknown deck changes nothing.
    /// </summary>
    public static void DeleteSavedParty(DeckData data) {
        if(data == null) return;
        var entity = FindSavedParty(data);
        if(entity == null) return;
        instance.savedParty.Remove(entity);
        isDirty = true;
    }

    /// <summary>
    /// Overwrites the deck at index in place; index must already exist in savedParty.
    /// </summary>
    public static void SaveParty(int index, DeckData data) {
        if(data == null) return;
        instance.savedParty[index].Apply(data);
        isDirty = true;
    }

    /// <summary>
    /// Stores a clone so later edits to data do not reach the saved list.
    /// </summary>
    public static void SaveParty(DeckData data) {
        if(data == null) return;
        instance.savedParty.Add(data.Clone());
        isDirty = true;
    }
#endregion

#region Last Seleced Onmyo Methods, Properties
    /// <summary>
    /// Returns the lowest empty slot, or -1 when all ten are filled.
    /// </summary>
    public static int SearchEmptyOnmyoSlot() {
        for(int i = 0; i < OnmyoDamaCount; i++) {
            if(instance.onmyoDama[i] == null) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Finds the next occupied slot after the selected one, excluding the selected slot itself, or
    /// -1 if none.
    /// </summary>
    public static int SearchAvairableOnmyoSlot() {
        var slot = instance.lastSelectedOnmyoSlot;
        for(int i = 1; i < OnmyoDamaCount; i++) {
            // Wraps around the slots, so with slot 8 selected the order checked is 9, 0, 1 and so
            // on up to 7.
            var tslot = (slot + i) % OnmyoDamaCount;
            if(instance.onmyoDama[tslot] != null) {
                return tslot;
            }
        }
        return -1;
    }

    public static int lastSelectedOnmyoSlot {
        get { return instance.lastSelectedOnmyoSlot; }
        set {
            // Only an in-range slot that holds an onmyo dama can be selected; anything else is
            // logged and ignored.
            if(value < 0 || OnmyoDamaCount <= value || instance.onmyoDama[value] == null) {
                Debug.LogError("Invalid OnmyoDama index.(" + value + ")");
                return;
            }
            if(instance.lastSelectedOnmyoSlot != value) {
                instance.lastSelectedOnmyoSlot = value;
                isDirty = true;
            }
        }
    }
#endregion
#region Onmyo Dama Methods
    /// <summary>
    /// Returns null for an out-of-range or empty slot, otherwise a clone that is detached from the
    /// save.
    /// </summary>
    public static OnmyoDama GetOnmyoDama(int slotIndex) {
        if(slotIndex < 0 || OnmyoDamaCount <= slotIndex) {
            Debug.LogError("Invalid OnmyoDama index.(" + slotIndex + ")");
            return null;
        }
        if(instance.onmyoDama[slotIndex] == null) return null;
        return instance.onmyoDama[slotIndex].Clone();
    }

    /// <summary>
    /// Passing null empties the slot; passing data fills or updates it by copying yin and yan,
    /// never by keeping the caller's object.
    /// </summary>
    public static void SetOnmyoDama(int slotIndex, OnmyoDama data) {
        if(slotIndex < 0 || OnmyoDamaCount <= slotIndex) {
            Debug.LogError("Invalid OnmyoDama index.(" + slotIndex + ")");
            return;
        }
        var onmyoDama = instance.onmyoDama[slotIndex];
        if(data == null) {
            if(onmyoDama != null) isDirty = true;
            instance.onmyoDama[slotIndex] = null;
            // Emptying the selected slot moves the selection to the next occupied slot, or to -1
            // if none remains.
            if(onmyoDama != null && instance.lastSelectedOnmyoSlot == slotIndex) {
                instance.lastSelectedOnmyoSlot = SearchAvairableOnmyoSlot();
                isDirty = true;
            }
        } else {
            // A non-null call always marks dirty, even when the slot already holds the same yin
            // and yan.
            isDirty = true;
            if(onmyoDama == null) {
                instance.onmyoDama[slotIndex] = new OnmyoDama(data.yin, data.yan);
            } else if(onmyoDama.yin != data.yin || onmyoDama.yan != data.yan) {
                onmyoDama.Apply(data);
            }
            // The first slot filled while nothing is selected becomes the selection.
            if(instance.lastSelectedOnmyoSlot < 0) {
                instance.lastSelectedOnmyoSlot = slotIndex;
            }
        }
    }
#endregion
#region PartySelectMenu Methods
    /// <summary>
    /// Each menu feature opens once a fixed one-based scenario and chapter is unlocked; onmyo and
    /// challenge features stay closed in demo builds.
    /// </summary>
    public static bool IsPartyBuildUnlocked() { return IsChapterUnlocked(1, 4); }
    public static bool IsOnmyoBuildUnlocked() { return !Version.isDemo && IsChapterUnlocked(4, 2); }
    public static bool IsChallengeModeUnlocked() { return !Version.isDemo && IsChapterUnlocked(6, 5); }

    /// <summary>
    /// The random stage is always allowed; any other name must be in BattleSceneNameList with its
    /// bit set.
    /// </summary>
    public static bool IsStageSelectable(string sceneName) {
        if(sceneName == StageData.Random.sceneName) return true;
        var index = System.Array.IndexOf(BattleSceneNameList, sceneName);
        // Demo builds allow only the first four stages, indexes 0 to 3.
        if(Version.isDemo && index > 3) return false;
        if(index < 0) return false;
        // Bit index maps to stage, so with the default value 1 only the first stage in the list is
        // selectable.
        return (instance.selectableStage & (1 << index)) != 0;
    }

    /// <summary>
    /// Unknown scene names are ignored; the flag is set or cleared only if its state differs, so
    /// dirty reflects a real change.
    /// </summary>
    public static void UnlockStage(string sceneName, bool unlock = true) {
        var index = System.Array.IndexOf(BattleSceneNameList, sceneName);
        if(index < 0) return;
        var flag = 1 << index;
        if(unlock) {
            if((instance.selectableStage & flag) == 0) {
                instance.selectableStage |= 1 << index;
                isDirty = true;
            }
        } else {
            if((instance.selectableStage & flag) != 0) {
                // XOR clears the bit here, because the check above ensures it is currently set.
                instance.selectableStage ^= 1 << index;
                isDirty = true;
            }
        }
    }

    public static bool IsCharUnlocked(CharID id) {
        // Demo builds treat character types above 11 as locked whatever the save holds.
        if(Version.isDemo && (int)id.type > 11) return false;
        if(!id.isPlayable) return false;
        return instance.charList.Contains(id);
    }

    /// <summary>
    /// Non-playable ids are ignored; adding and removing go through IsCharUnlocked so the list
    /// changes only when the state differs.
    /// </summary>
    public static void UnlockChar(CharID id, bool unlock = true) {
        if(!id.isPlayable) return;
        if(unlock) {
            if(!IsCharUnlocked(id)) {
                instance.charList.Add(id);
                isDirty = true;
            }
        } else {
            if(IsCharUnlocked(id)) {
                instance.charList.Remove(id);
                isDirty = true;
            }
        }
    }

    /// <summary>
    /// yinYan 0 selects the YIN part set and any other value selects YAN; index must be below 32,
    /// and demo builds report every part as locked.
    /// </summary>
    public static bool IsOnmyoDamaUnlocked(int yinYan, int index) {
        if(Version.isDemo) return false;
        if(yinYan == 0) return instance.hasOnmyoPartsYIN[index];
        else return instance.hasOnmyoPartsYAN[index];
    }

    public static void UnlockOnmyoDama(int yinYan, int index, bool unlock = true) {
        // Returns early when the part is already in the requested state, so dirty is raised only
        // on a real change.
        if(IsOnmyoDamaUnlocked(yinYan, index) == unlock) return;
        if(yinYan == 0) {
            instance.hasOnmyoPartsYIN[index] = unlock;
        } else {
            instance.hasOnmyoPartsYAN[index] = unlock;
        }
        // When part 0 changes while no slot is selected and slot 0 is empty, a default onmyo dama
        // is placed in slot 0 and selected.
        if(index == 0 && instance.lastSelectedOnmyoSlot < 0 && instance.onmyoDama[0] == null) {
            instance.lastSelectedOnmyoSlot = 0;
            instance.onmyoDama[0] = new OnmyoDama(0, 0);
        }
        isDirty = true;
    }
#endregion

#region ChapterList Methods

    /// <summary>
    /// A scenario counts as unlocked when its first chapter is; ids are one-based and become
    /// zero-based keys.
    /// </summary>
    public static bool IsScenarioUnlocked(int scenarioID) {
        if(Version.isDemo && scenarioID > 1) return false;
        short index = (short)(scenarioID - 1);
        return instance.chapterFlags[index, 0];
    }

    public static bool IsChapterUnlocked(int scenarioID, int chapterID) {
        if(Version.isDemo && scenarioID > 1) return false;
        short index = (short)(scenarioID - 1);
        return instance.chapterFlags[index, chapterID - 1];
    }

    /// <summary>
    /// Writes the flag even in demo builds, where IsChapterUnlocked still reports false for
    /// scenarios above 1.
    /// </summary>
    public static void UnlockChapter(int scenarioID, int chapterID, bool unlock = true) {
        short index = (short)(scenarioID - 1);
        instance.chapterFlags[index, chapterID - 1] = unlock;
        // Dirtiness is taken from the flag set's own isDirty and ORed in, so this line never
        // clears SaveData's flag.
        isDirty |= instance.chapterFlags.isDirty;
    }

    /// <summary>
    /// Answers from the load-time snapshot, so a chapter unlocked during this session reads false
    /// here until ObsoleteChapter marks it.
    /// </summary>
    public static bool WasChapterUnlocked(int scenarioID, int chapterID) {
        if(Version.isDemo && scenarioID > 1) return false;
        short index = (short)(scenarioID - 1);
        return clearedChapters[index, chapterID - 1];
    }

    /// <summary>
    /// Marks the chapter in the in-memory snapshot only; nothing here is saved or marks dirty.
    /// </summary>
    public static void ObsoleteChapter(int scenarioID, int chapterID) {
        short index = (short)(scenarioID - 1);
        clearedChapters[index, chapterID - 1] = true;
    }

    /// <summary>
    /// Looks up a one-based trigger under the key from CalcTriggerKey; for example scenario 1,
    /// chapter 2, trigger 3 reads key 1, bit 2.
    /// </summary>
    public static bool IsAchivementOpen(int scenarioID, int chapterID, int triggerID) {
        short key = SaveInstance.CalcTriggerKey(scenarioID, chapterID);
        return instance.triggerFlags[key, triggerID - 1];
    }

    public static void OpenAchivement(int scenarioID, int chapterID, int triggerID, bool open) {
        short key = SaveInstance.CalcTriggerKey(scenarioID, chapterID);
        instance.triggerFlags[key, triggerID - 1] = open;
        // As with chapters, dirtiness is ORed in from the trigger flag set's own isDirty.
        isDirty |= instance.triggerFlags.isDirty;
    }
#endregion
}
