// The game's two scenes, built from its real classes as the Unity scene files set them up: the
// objects, the values set in the inspector and the wiring of buttons, toggles and fields.
// Scene 0 is the main menu, scene 1 the gameplay.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the menu and gameplay scenes in code. Register hands each builder to Engine under its
/// scene index, and Engine runs that builder when the scene loads. Awake and OnEnable are held back
/// until the builder returns, so every field and listener is wired before any component wakes, in
/// whatever order the builder sets them. Small helpers create named objects and controls, each
/// control with a label child. Set writes fields by name through reflection. The static mixer, SFX
/// group and click clip are shared by both scenes, and objects placed under the inactive Prefabs
/// root serve as templates that never wake by themselves.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Public and static, so GameSettings in the menu and IngameAudioController in gameplay write
    /// to this one mixer instance for the life of the program, and a value set on one screen is
    /// read back on the other.
    /// </summary>
    public static readonly AudioMixer Mixer = new AudioMixer { name = "MainMixer" };
    private static readonly AudioMixerGroup SfxGroup = new AudioMixerGroup { name = "SFX", audioMixer = Mixer };
    /// <summary>
    /// One click clip of 4410 mono samples at 44100 Hz, which is 0.1 s. Effects puts this single
    /// array into every SfxManager sound field of both scenes.
    /// </summary>
    private static readonly AudioClip[] Effect = { AudioClip.Create("click", 4410, 1, 44100, false) };

    public static void Register()
    {
        // Registering an index again replaces its builder, because Engine keeps the builders in a
        // dictionary keyed by index.
        Engine.RegisterScene(0, BuildMenu);
        Engine.RegisterScene(1, BuildGameplay);
    }

    /// <summary>The built-in levels: one card each, with easy, normal and hard level data.</summary>
    private static ScoreByDifficulty[][] BuiltInLevels() => new[]
    {
        new[]
        {
            Level("day1", Difficulty.easy, "День 1", "day1.wav", 60, 9, "да#да"),
            Level("day1", Difficulty.normal, "День 1", "day1.wav", 90, 10, "кот, дом."),
            Level("day1", Difficulty.hard, "День 1", "day1.wav", 120, 10, "мама мыла раму", autoKeys: 2),
        },
        new[]
        {
            Level("day2", Difficulty.easy, "День 2", "day2.wav", 60, 7, "сон"),
            Level("day2", Difficulty.normal, "День 2", "day2.wav", 80, 9, "сон#сон"),
            Level("day2", Difficulty.hard, "День 2", "day2.wav", 100, 10, "тихо, тихо!"),
        },
    };

    /// <summary>
    /// Builds one difficulty's data for a card. levelName joins the id and the enum name, so
    /// ("day1", Difficulty.hard) gives "day1_hard", while levelNameRU is the same card title for
    /// all three difficulties. firstDelay is 2 for every level. Only day2 gets start and end
    /// dialogue, and day1 leaves those fields unset.
    /// </summary>
    private static ScoreByDifficulty Level(string id, Difficulty difficulty, string nameRU, string song, int bpm, float time, string sequence, int autoKeys = 0)
    {
        var level = new LevelData
        {
            levelName = id + "_" + difficulty, levelNameRU = nameRU, audioFileName = song, bpm = bpm, firstDelay = 2f,
            time = time, levelSequence = sequence, autoKeys = autoKeys,
        };
        if (id == "day2")
        {
            level.startDialogue = new[] { "Новый день, новая смена.", "Печатай буквы, когда они долетят до центра." };
            level.endDialogue = new[] { "Смена окончена. До завтра!" };
        }
        return new ScoreByDifficulty { LevelData = level, difficulty = difficulty };
    }

    /// <summary>
    /// Built when scene 0 loads. The three screens start inactive, and each tab toggle calls
    /// MainMenu.OnMainToggleValueChanged with its screen's index in the screens array, so the order
    /// of that array is the tab order.
    /// </summary>
    private static void BuildMenu()
    {
        Add<AppStateMachine>(Obj("AppStateMachine"));
        var audio = Obj("Audio");
        var music = Add<AudioSource>(audio);
        var sfx = Add<SfxManager>(audio);
        Effects(sfx);
        Set(sfx, "menuMusicSource", music);
        // 44100 × 180 samples at 44100 Hz in two channels gives 180 s of stereo, created as a
        // streamed clip.
        Set(sfx, "menuThemes", new[] { AudioClip.Create("Тема меню", 44100 * 180, 2, 44100, true) });
        Add<SaveManager>(Obj("SaveManager"));
        // Inactive, so templates placed under it never get Awake or OnEnable. Engine.Clone copies
        // each template's own active flag, so a copy parented under an active object comes alive.
        var prefabs = Obj("Prefabs", active: false);

        var root = Obj("Menu");
        var menu = Add<MainMenu>(root);
        Text("Title", root, "Ритм печати. Выберите раздел: Levels, UserLevels, Settings");
        var screens = new[] { Obj("LevelsScreen", root, false), Obj("UserLevelsScreen", root, false), Obj("SettingsScreen", root, false) };
        menu.MainScreens = screens;
        var tabs = Add<ToggleGroup>(Obj("Tabs", root));
        string[] tabNames = { "Levels", "UserLevels", "Settings" }, tabLabels = { "Уровни", "Свои уровни", "Настройки" };
        for (int i = 0; i < screens.Length; i++)
        {
            // A copy for each pass of the loop. Without it, the lambda would capture the single
            // loop variable, which is 3 once the loop ends, so every tab would pass 3 instead of
            // 0, 1 or 2.
            int index = i;
            Add<PaperAnimation>(screens[i]);
            var tab = Toggle(tabNames[i], tabs.gameObject, tabs, _ => menu.OnMainToggleValueChanged(index), tabLabels[i]);
            tab.onValueChanged.AddListener(menu.PlayPaperSoundIfToggleOn);
            if (i == 0) menu.firstToggle = tab;
        }
        Button("Exit", root, menu.ExitButton, "Выход");

        // Built-in levels: a card per level, chosen by toggles or next/previous.
        var levelTabs = Add<ToggleGroup>(Obj("LevelTabs", screens[0]));
        // Each entry holds one card's three difficulties. The card and its toggle share index i,
        // so LevelScreenObjects[i] and LevelScreenToggles[i] always belong to the same level.
        var levels = BuiltInLevels();
        menu.LevelScreenObjects = new GameObject[levels.Length];
        menu.LevelScreenToggles = new Toggle[levels.Length];
        for (int i = 0; i < levels.Length; i++)
        {
            int index = i;
            menu.LevelScreenObjects[i] = Card("Card" + (i + 1), screens[0], levels[i]);
            // The tab label is the easy entry's levelNameRU; Level gives all three difficulties of
            // a card the same title.
            menu.LevelScreenToggles[i] = Toggle("Level" + (i + 1), levelTabs.gameObject, levelTabs, _ => menu.OnLevelToggleValueChanged(index), levels[i][0].LevelData.levelNameRU);
            menu.LevelScreenToggles[i].onValueChanged.AddListener(menu.PlayKeySoundIfToggleOn);
        }
        Button("Next", screens[0], menu.NextLevelScreen, "Следующий");
        Button("Previous", screens[0], menu.PreviousLevelScreen, "Предыдущий");

        // User levels: the screen's own first page (index 0) holds the Create button.
        var users = Add<UserLevelGenerator>(screens[1]);
        // The create page and its tab start both user-level lists at index 0, and that tab passes
        // 0 to OnUserLevelToggleValueChanged.
        var firstPage = Obj("CreatePage", screens[1]);
        Button("Create", firstPage, users.OpenCreationWindow, "Создать уровень");
        users.tg = Add<ToggleGroup>(Obj("UserTabs", screens[1]));
        // The cast throws unless the transform is a RectTransform. Engine.CloneTree makes the same
        // cast for every object it copies.
        users.ToggleParent = (RectTransform)users.tg.transform;
        menu.userLevelScreenObjects = new List<GameObject> { firstPage };
        menu.userLevelScreenToggles = new List<Toggle> { Toggle("CreatePageTab", users.tg.gameObject, users.tg, _ => menu.OnUserLevelToggleValueChanged(0), "Новый уровень") };
        users.levelPanelParent = (RectTransform)Obj("UserLevels", screens[1]).transform;
        Button("UserNext", screens[1], menu.NextUserLevelScreen, "Следующий");
        Button("UserPrevious", screens[1], menu.PreviousUserLevelScreen, "Предыдущий");
        var form = users.CreateNewLevelWindow = Obj("CreateWindow", screens[1], false);
        // All four form fields share this listener, so every edit to any of them runs
        // CheckIfCanCreate.
        UnityAction<string> check = _ => users.CheckIfCanCreate();
        // Field returns the text component, not the input field. These members therefore receive
        // what TMP_InputField writes there, which is the typed value followed by a zero-width
        // space.
        users.levelNameInput = Field("LevelNameField", form, check);
        users.BPMInput = Field("BpmField", form, check);
        users.LengthInput = Field("LengthField", form, check);
        users.LevelSequenceInput = Field("SequenceField", form, check);
        var importer = Add<AudioFileImporter>(form);
        importer.userLevelGenerator = users;
        var song = Button("Song", form, importer.OpenFileBrowser, "Выбрать аудиофайл");
        // GetChild(0) is the label that Button added as the button's only child. The importer and
        // the generator share that one text component.
        importer.buttonTMP = users.SongNameInput = song.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        users.ConfirmCreateButton = Button("Confirm", form, users.OnCreateLevel, "Создать");
        // Confirm starts non-interactable, so the form cannot be submitted until it is switched
        // on.
        users.ConfirmCreateButton.interactable = false;
        // The custom card, built under the inactive Prefabs root, is the template for user level
        // panels. It is active itself, so its copies come alive once they are parented under an
        // active object.
        users.LevelPanelPrefab = Card("UserLevelPanel", prefabs, null);
        // The toggle template carries both a Toggle and a UserLevelToggle on one object.
        users.TogglePrefab = Obj("UserLevelToggle", prefabs);
        Add<Toggle>(users.TogglePrefab);
        Add<UserLevelToggle>(users.TogglePrefab);

        // Settings: GameSettings sits on the menu so that saved settings apply at start.
        var settings = Add<GameSettings>(root);
        // GameSettings' mixer and controls are written through Set by field name. Each control is
        // built inline and wired to the matching GameSettings setter.
        Set(settings, "audioMixer", Mixer);
        Set(settings, "resolutionDropdown", Dropdown("Resolution", screens[2], settings.SetResolution));
        Set(settings, "fpsDropdown", Dropdown("FrameLimit", screens[2], settings.SetFpsLimit));
        // With no group, the fullscreen toggle switches on and off on its own, and no other toggle
        // turns it off.
        Set(settings, "fullscreenToggle", Toggle("Fullscreen", screens[2], null, settings.SetFullscreen, "Полный экран"));
        Set(settings, "musicSlider", Slider("MusicVolume", screens[2], settings.SetMusicVolume));
        Set(settings, "sfxSlider", Slider("EffectsVolume", screens[2], settings.SetSFXVolume));
    }

    /// <summary>A level card; with no level data it is the custom card that user levels are made from.</summary>
    private static GameObject Card(string name, GameObject parent, ScoreByDifficulty[] scores)
    {
        // Active only when scores is null. Built-in cards start hidden, while the custom card is a
        // template whose copies must come alive.
        var card = Obj(name, parent, scores == null);
        var generator = Add<LevelGenerator>(card);
        generator.levelNameTMP = Text("LevelName", card);
        generator.levelStatsTMP = Text("LevelStats", card);
        generator.levelScoreTMP = Text("LevelScore", card);
        var group = Add<ToggleGroup>(card);
        // The custom card gets a single difficulty toggle labelled as normal, with no listener,
        // plus a Delete button, and it is marked custom.
        if (scores == null)
        {
            generator.custom = true;
            generator.DifficultyToggles = new[] { Toggle("UserDifficulty", card, group, null, "Обычная") };
            Button("PlayUser", card, generator.StartLevelFromData, "Играть");
            Button("Delete", card, generator.OnDeleteLevel, "Удалить");
            return card;
        }
        // The card expects at least three entries in easy, normal, hard order. Fewer entries throw
        // IndexOutOfRangeException at the deconstruction that follows.
        generator.levelName = scores[0].LevelData.levelNameRU;
        (generator.easyScore, generator.normalScore, generator.hardScore) = (scores[0], scores[1], scores[2]);
        string[] names = { "Easy", "Normal", "Hard" }, labels = { "Лёгкая", "Обычная", "Тяжёлая" };
        // ToArray runs the lazy Select once, so each of the three toggles is made exactly once. i
        // is the lambda's own index parameter, so each toggle keeps its difficulty index without a
        // copy.
        generator.DifficultyToggles = names.Select((n, i) => Toggle(n, card, group, _ => generator.OnDifficultyToggleValueChanged(i), labels[i])).ToArray();
        Button("Play", card, generator.StartLevelFromData, "Играть");
        return card;
    }

    /// <summary>
    /// Built when scene 1 loads. Game holds the managers side by side on one object, HUD holds the
    /// texts and panels, and Prefabs holds the templates handed to the spawner and UIManager.
    /// </summary>
    private static void BuildGameplay()
    {
        var camera = Obj("Main Camera");
        Add<Camera>(camera);
        Add<FastCameraShake>(camera);
        // The gameplay SfxManager gets only the effect fields. menuMusicSource and menuThemes are
        // left unset here.
        Effects(Add<SfxManager>(Obj("Audio")));
        Add<SaveManager>(Obj("SaveManager"));
        var prefabs = Obj("Prefabs", active: false);
        var hud = Obj("HUD");

        var game = Obj("Game");
        var manager = Add<GameManager>(game);
        Add<InputManager>(game);
        var ui = Add<UIManager>(game);
        var spawner = Add<EnemySpawnManager>(game);
        Add<HitRater>(game);
        manager.audioSource = Add<AudioSource>(game);

        // Notes fly from eight spawners on a circle to the centre.
        spawner.Spawners = Enumerable.Range(0, 8).Select(i => Obj("Spawner" + i, game).transform).ToArray();
        // The spawners sit on a circle of radius 5 at 45° steps. i = 0 gives (5, 0, 0), i = 1
        // about (3.54, 3.54, 0) and i = 2 (0, 5, 0), up to float rounding.
        for (int i = 0; i < 8; i++)
            spawner.Spawners[i].localPosition = new Vector3(5f * (float)System.Math.Cos(i * System.Math.PI / 4), 5f * (float)System.Math.Sin(i * System.Math.PI / 4), 0);
        var note = Obj("Note", prefabs);
        // The letter is a TextMeshPro on a child object rather than the TextMeshProUGUI used by
        // the HUD texts.
        Add<KeyEnemy>(note).textMesh = Add<TextMeshPro>(Obj("Letter", note));
        Add<Pulse>(note).DoPulseOnBeat = true;
        spawner.EnemyPrefab = note;

        ui.ScoreTMP = Text("Score", hud);
        ui.ComboTMP = Text("Combo", hud);
        ui.AccuracyTMP = Text("Accuracy", hud);
        ui.RatingTMP = Text("Rating", hud);
        ui.MultTMP = Text("Multiplier", hud);
        ui.InputTMP = Text("Typed", hud);
        ui.TimeTMP = Text("Time", hud);

        // The pause and end panels start inactive, and their buttons call UIManager methods
        // directly.
        var pause = ui.pauseObject = Obj("PausePanel", hud, false);
        Text("PauseTitle", pause, "Пауза: Resume, Restart, PauseExit");
        Button("Resume", pause, ui.UnpauseGame, "Продолжить");
        Button("Restart", pause, ui.Restart, "Заново");
        Button("PauseExit", pause, ui.Exit, "В меню");
        var volume = Add<IngameAudioController>(pause);
        Set(volume, "audioMixer", Mixer);
        Set(volume, "musicSlider", Slider("IngameMusicVolume", pause, volume.SetMusicVolume));
        Set(volume, "sfxSlider", Slider("IngameEffectsVolume", pause, volume.SetSFXVolume));

        var end = ui.endLevelObject = Obj("EndPanel", hud, false);
        // Eleven typewriters, Result0 to Result10, are index-aligned with the eleven EndStrings,
        // so the two lists must stay the same length.
        ui.endLevelTextTWs = Enumerable.Range(0, 11).Select(i => Add<SimpleTypewriter>(Text("Result" + i, end).gameObject)).ToArray();
        ui.EndStrings = new[] { "Результаты", "", "", "Счёт", "", "Точность", "", "", "Оценка", "", "Смена окончена" };
        var transcript = Add<TextMeshProUGUI>(Obj("Transcript", end));
        // The transcript text, its ScrollRect and the ScrollToBottom sit on one object.
        // ScrollToBottom's two fields are set by name.
        ui.finalInputs = Add<ScrollToBottom>(transcript.gameObject);
        Set(ui.finalInputs, "textComponent", transcript);
        Set(ui.finalInputs, "scrollRect", Add<ScrollRect>(transcript.gameObject));
        ui.finalExitButton = Button("FinishExit", end, ui.Exit, "В меню");
        ui.finalExitButton.interactable = false;

        ui.PopupParent = Obj("Popups", hud).transform;
        // The popup templates sit under the inactive Prefabs root. PopupParent is a separate,
        // active HUD child.
        ui.PopupPerfect = Popup("Perfect", prefabs, "Идеально!");
        ui.PopupGood = Popup("Good", prefabs, "Хорошо");
        ui.PopupBad = Popup("Bad", prefabs, "Плохо");
        ui.PopupMiss = Popup("Miss", prefabs, "Мимо");
        ui.PopupWrong = Popup("Wrong", prefabs, "Не та клавиша");

        ui.DialogueObject = Obj("Dialogue", hud, false);
        ui.dialogueTW = Add<SimpleTypewriter>(Text("DialogueText", ui.DialogueObject).gameObject);

        // The character: each clip has a "Speed_" float so that one loop lasts one beat.
        var man = Obj("Man");
        // Clip lengths in seconds: Idle 2, Vibing 1, Perfect and Bad 0.5.
        var clips = new[] { ("Idle", 2f), ("Vibing", 1f), ("Perfect", 0.5f), ("Bad", 0.5f) }.Select(c => new AnimationClip { name = c.Item1, length = c.Item2 }).ToArray();
        var animator = Add<Animator>(man);
        animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = clips };
        // One float parameter per clip, named "Speed_" plus the clip name; for example, the Vibing
        // clip gives "Speed_Vibing".
        animator.parameters = clips.Select(c => new AnimatorControllerParameter { name = "Speed_" + c.name }).ToArray();
        Add<ManAnimController>(man);

        foreach (var key in new[] { KeyCode.Space, KeyCode.F, KeyCode.J, KeyCode.LeftShift })
        {
            // Each key object is named from the enum, such as KeySpace or KeyLeftShift. Its Image
            // sits on the same object as the VirtualKey.
            var virtualKey = Add<VirtualKey>(Obj("Key" + key, hud));
            Add<Image>(virtualKey.gameObject);
            (virtualKey.targetKey, virtualKey.normalSprite, virtualKey.pressedSprite) = (key, new Sprite { name = "up" }, new Sprite { name = "down" });
        }
        // A separate beat marker on the HUD, pulsing on the beat like the note template.
        Add<Pulse>(Obj("Beat", hud)).DoPulseOnBeat = true;
    }

    private static void Effects(SfxManager sfx)
    {
        // Both scenes point SfxManager's mixer group and all seven sound fields at the same static
        // group and the same one-clip array, so every sound list holds the single click clip.
        Set(sfx, "sfxGroup", SfxGroup);
        foreach (var field in new[] { "buttonClickSounds", "paperRustleSounds", "textDialogueSounds", "bellSounds", "hitSounds", "wrongKeySounds", "missSounds" })
            Set(sfx, field, Effect);
    }

    private static GameObject Popup(string name, GameObject parent, string text)
    {
        // A popup is a text object whose text is its message. Both of its curves are new and
        // empty.
        var popup = Text(name, parent, text).gameObject;
        var effect = Add<PopUpEffect>(popup);
        (effect.scaleCurve, effect.alphaCurve) = (new AnimationCurve(), new AnimationCurve());
        return popup;
    }

    private static GameObject Obj(string name, GameObject parent = null, bool active = true)
    {
        var obj = new GameObject(name);
        // A null parent makes parent?.transform null, so the object becomes a root. Engine
        // destroys roots like this one when it loads another scene.
        obj.transform.SetParent(parent?.transform);
        obj.SetActive(active);
        return obj;
    }

    private static T Add<T>(GameObject obj) where T : Component => obj.AddComponent<T>();

    private static TextMeshProUGUI Text(string name, GameObject parent, string text = "")
    {
        var tmp = Add<TextMeshProUGUI>(Obj(name, parent));
        // An empty text prints nothing on the console. Any other text is printed when the object
        // comes alive.
        tmp.text = text;
        return tmp;
    }

    /// <summary>A control has a label child of the same name, so the console shows what to click.</summary>
    private static Button Button(string name, GameObject parent, UnityAction onClick, string label)
    {
        var button = Add<Button>(Obj(name, parent));
        button.onClick.AddListener(onClick);
        Text(name, button.gameObject, label);
        return button;
    }

    private static Toggle Toggle(string name, GameObject parent, ToggleGroup group, UnityAction<bool> onChange, string label)
    {
        var toggle = Add<Toggle>(Obj(name, parent));
        toggle.group = group;
        // A null onChange leaves the toggle with no listener. The custom card's difficulty toggle
        // passes null.
        if (onChange != null) toggle.onValueChanged.AddListener(onChange);
        Text(name, toggle.gameObject, label);
        return toggle;
    }

    private static TextMeshProUGUI Field(string name, GameObject parent, UnityAction<string> onEdit)
    {
        var field = Add<TMP_InputField>(Obj(name, parent));
        // The text component is a child object with the same name as the field.
        field.textComponent = Text(name, field.gameObject);
        field.onValueChanged.AddListener(onEdit);
        return (TextMeshProUGUI)field.textComponent;
    }

    private static TMP_Dropdown Dropdown(string name, GameObject parent, UnityAction<int> onChange)
    {
        var dropdown = Add<TMP_Dropdown>(Obj(name, parent));
        dropdown.onValueChanged.AddListener(onChange);
        return dropdown;
    }

    private static Slider Slider(string name, GameObject parent, UnityAction<float> onChange)
    {
        var slider = Add<Slider>(Obj(name, parent));
        slider.onValueChanged.AddListener(onChange);
        return slider;
    }

    private static void Set(object target, string field, object value)
    {
        // GetField returns null for a misspelt name, and also for a private field declared on a
        // base class; SetValue then throws NullReferenceException. A value whose type does not fit
        // the field throws ArgumentException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
