using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// The scenes and prefabs that the Unity editor would hold, made in code with the children, tags,
/// names and serialized fields that the scripts look up. Clips and art are blank placeholders.
/// </summary>
public static class Scenes
{
    /// <summary>The name of the level scene, which its button in the level menu loads.</summary>
    public static string Level = "Tutorial";

    static readonly (string clip, EAudioChannel channel, EAudioCategory category)[] Clips =
    {
        ("Intruder", EAudioChannel.Music, EAudioCategory.Music),
        ("clockwise", EAudioChannel.Music, EAudioCategory.Music),
        ("Startup_sound", EAudioChannel.Menu, EAudioCategory.SFX),
        ("navigate_sound", EAudioChannel.Menu, EAudioCategory.SFX),
        ("clic_menu_sound", EAudioChannel.Menu, EAudioCategory.SFX),
        ("go_back_sound", EAudioChannel.Menu, EAudioCategory.SFX),
        ("pause_sound", EAudioChannel.Menu, EAudioCategory.SFX),
        ("Quit_sound", EAudioChannel.Menu, EAudioCategory.SFX),
        ("death_sound", EAudioChannel.Game, EAudioCategory.SFX),
        ("collectibles", EAudioChannel.Game, EAudioCategory.SFX),
        ("door", EAudioChannel.Game, EAudioCategory.SFX),
        ("door_without_files", EAudioChannel.Game, EAudioCategory.SFX),
        ("plaque_de_pression", EAudioChannel.Decor, EAudioCategory.SFX),
        ("laser_sound", EAudioChannel.Decor, EAudioCategory.SFX),
        ("signature_activation", EAudioChannel.Player, EAudioCategory.SFX),
        ("absorb", EAudioChannel.Player, EAudioCategory.SFX),
        ("charging_sound", EAudioChannel.Ability, EAudioCategory.SFX),
        ("shot", EAudioChannel.Ability, EAudioCategory.SFX),
        ("zone_de_vie", EAudioChannel.Enemy, EAudioCategory.SFX),
        ("tp_stuxnet", EAudioChannel.Enemy, EAudioCategory.SFX),
    };

    /// <summary>Registers the scenes in build order; levelPieces adds a test's own objects to the level.</summary>
    public static void Register(Action levelPieces = null, string levelName = "Tutorial")
    {
        Level = levelName;
        Engine.AddShader("Particles/Additive");
        GameObject camera = CameraPrefab();
        GameObject player = PlayerPrefab();
        GameObject cursor = CursorPrefab();
        GameObject hud = HudPrefab();
        Engine.RegisterScenes(
            ("Boot", () => Boot(camera, player, cursor, hud)),
            ("Splash", Splash),
            ("Menus", MainMenu),
            (Level, () => LevelScene(levelPieces)));
    }

    static Menu NewMenu(EMenuType type, EMenuInitializeScene scene, GameObject prefab)
    {
        return new Menu { MenuType = type, InitializeScene = scene, MenuPrefab = prefab };
    }

    static void Boot(GameObject camera, GameObject player, GameObject cursor, GameObject hud)
    {
        GameObject manager = new GameObject("GameManager");
        Host.Set(manager.AddComponent<GameManager>(), "cameraPrefab", camera);
        Host.Set(manager.GetComponent<GameManager>(), "playerPrefab", player);
        Host.Set(manager.AddComponent<Timer>(), "startTime", 300f);

        AudioService audio = new GameObject("AudioService").AddComponent<AudioService>();
        Host.Set(audio, "soundMixer", new AudioMixer());
        Host.Set(audio, "audioDatas", Array.ConvertAll(Clips, c => new AudioData
        {
            Clip = AudioClip.Create(c.clip, 0, 1, 44100, false), Channel = c.channel, Category = c.category
        }));
        Host.Set(audio, "audioVolumes", new[]
        {
            new AudioVolume { Category = EAudioCategory.SFX, Volume = 0.05f },
            new AudioVolume { Category = EAudioCategory.Music, Volume = 0.05f },
        });

        GameObject gui = new GameObject("GUI");
        gui.AddComponent<Canvas>();
        GUIMgr mgr = gui.AddComponent<GUIMgr>();
        Host.Set(mgr, "HUD", hud);
        Host.Set(mgr, "cursorCanvasPrefab", cursor);
        // The menus' buttons call the GUI manager, so their prefabs are made once it exists.
        Host.Set(mgr, "menus", new[]
        {
            NewMenu(EMenuType.Options, EMenuInitializeScene.AllScene, OptionsPrefab()),
            NewMenu(EMenuType.Level, EMenuInitializeScene.MainMenu, LevelMenuPrefab()),
            NewMenu(EMenuType.Quit, EMenuInitializeScene.MainMenu, QuitPrefab()),
            NewMenu(EMenuType.Pause, EMenuInitializeScene.InGame, PausePrefab(mgr)),
            NewMenu(EMenuType.Win, EMenuInitializeScene.InGame, WinPrefab(mgr)),
            NewMenu(EMenuType.Death, EMenuInitializeScene.InGame, DeathPrefab(mgr)),
        });
        Child(gui, "EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
    }

    /// <summary>The splash's animation: it reaches the state "Done" after its length, 3 s.</summary>
    public class SplashAnimation : MonoBehaviour
    {
        float elapsed;

        void Update()
        {
            if ((elapsed += Time.deltaTime) >= 3f) GetComponent<Animator>().Play("Done");
        }
    }

    static void Splash()
    {
        GameObject splash = new GameObject("Splash");
        splash.AddComponent<Animator>();
        splash.AddComponent<SplashAnimation>();
        splash.AddComponent<EndSplashScreen>();
        splash.AddComponent<SkipSplashScreen>();
    }

    static void MainMenu()
    {
        GameObject menu = new GameObject("MainMenu", typeof(RectTransform)) { tag = "MainMenu" };
        menu.AddComponent<Canvas>();
        MainMenuUI ui = menu.AddComponent<MainMenuUI>();
        string[] fields = { "levelsBtnGO", "optionsBtnGO", "creditsBtnGO", "confirmQuitBtnGO" };
        string[] names = { "LevelsBtn", "OptionsBtn", "CreditsBtn", "QuitBtn" };
        for (int i = 0; i < names.Length; i++)
        {
            GameObject button = Button(menu, names[i], new Vector3(0, 0.1f * i, 1));
            button.tag = "MainMenuBtn";
            button.AddComponent<MoveCursorOnHighlight>();
            Host.Set(ui, fields[i], button);
        }
        GameObject credits = Child(menu, "Credits");
        credits.AddComponent<CreditsUI>();
        credits.SetActive(false);
        Host.Set(ui, "credits", credits);
        GameObject fade = Child(menu, "FadeOut");
        fade.AddComponent<Image>().color = new Color(0, 0, 0, 0);
        fade.SetActive(false);
    }

    static void LevelScene(Action levelPieces)
    {
        GameObject floor = new GameObject("Floor");
        floor.transform.position = new Vector3(0, -0.5f, 0);
        floor.AddComponent<BoxCollider>().size = new Vector3(60, 1, 60);

        GameObject collectible = new GameObject("Collectible") { tag = "Collectible" };
        collectible.transform.position = new Vector3(0, 1, 5);
        collectible.AddComponent<SphereCollider>().isTrigger = true;
        collectible.AddComponent<Collectible>();

        GameObject exit = new GameObject("Exit") { tag = "Exit" };
        exit.transform.position = new Vector3(0, 1, 10);
        exit.AddComponent<BoxCollider>().isTrigger = true;

        if (levelPieces != null) levelPieces();
    }

    // ---- prefabs ----

    static GameObject CameraPrefab()
    {
        return Engine.Prefab("Camera", root =>
        {
            root.tag = "MainCamera";
            root.transform.position = new Vector3(0, 10, -8);
            root.AddComponent<Camera>();
            CameraBehaviour behaviour = root.AddComponent<CameraBehaviour>();
            Host.Set(behaviour, "offset", new Vector3(0, 10, -8));
            Host.Set(behaviour, "rotation", new Vector3(50, 0, 0));
            Host.Set(behaviour, "slerpSpeed", 0.1f);
            Host.Set(behaviour, "shakingStrength", 0.5f);
            root.AddComponent<Animator>();
            root.AddComponent<PostProcessingBehaviour>().profile = new PostProcessingProfile();
            root.AddComponent<CRTImageEffect>();
            root.AddComponent<TargetTextureScale>();
            GameObject onTop = Child(root, "PlayerOnTop");
            onTop.AddComponent<Camera>();
            Child(Child(onTop, "Screen"), "Display").AddComponent<RawImage>();
            GameObject ui = Child(root, "UIDisplayCamera");
            ui.tag = "UIDisplayCamera";
            ui.AddComponent<Camera>();
        });
    }

    static GameObject CursorPrefab()
    {
        return Engine.Prefab("CursorCanvas", root =>
        {
            root.AddComponent<Canvas>();
            Child(root, "Cursor").AddComponent<global::Cursor>();
        });
    }

    static GameObject HudPrefab()
    {
        return Engine.Prefab("HUD", root =>
        {
            root.AddComponent<Canvas>();
            root.AddComponent<HUD>();
            GameObject energy = Child(root, "EnergyBar");
            energy.AddComponent<Image>();
            energy.AddComponent<EnergyBar>();
            Text(root, "Collectibles", "X 0").gameObject.AddComponent<CollectibleText>();
            Text(root, "Signatures", "Signatures Left:").gameObject.AddComponent<SignatureText>();
            Text(root, "Timer", "").gameObject.AddComponent<TimerText>();
            GameObject bars = Child(root, "SignatureBars");
            bars.tag = "SignatureBars";
            for (int i = 0; i < 2; i++) Child(Child(bars, "Bar" + i), "Fill").AddComponent<Image>();
        });
    }

    static GameObject OptionsPrefab()
    {
        return Engine.Prefab("Options", root =>
        {
            root.AddComponent<Canvas>();
            OptionsUI ui = root.AddComponent<OptionsUI>();
            Child(root, "background");
            GameObject music = Child(root, "Music");
            music.AddComponent<Slider>();
            Host.Set(music.AddComponent<AudioVolumeSlider>(), "category", EAudioCategory.Music);
            Host.Set(ui, "musicGO", music);
        });
    }

    static GameObject LevelMenuPrefab()
    {
        return Engine.Prefab("LevelMenu", root =>
        {
            root.AddComponent<Canvas>();
            GameObject tuto = Button(root, "TutoBtn", new Vector3(0.3f, 0, 1));
            Host.Set(tuto.AddComponent<LoadLvlBtn>(), "sceneToLoad", Level);
            Host.Set(root.AddComponent<LevelMenuUI>(), "tutoBtnGO", tuto);
        });
    }

    static GameObject QuitPrefab()
    {
        return Engine.Prefab("Quit", root =>
        {
            root.AddComponent<Canvas>();
            QuitUI ui = root.AddComponent<QuitUI>();
            GameObject resume = Button(root, "ContinueBtn", new Vector3(0.2f, 0, 1));
            GameObject quit = Button(root, "QuitGameBtn", new Vector3(0.2f, 0.1f, 1));
            resume.GetComponent<Button>().onClick.AddPersistentListener(ui, "Continue");
            quit.GetComponent<Button>().onClick.AddPersistentListener(ui, "QuitGame");
            Host.Set(ui, "continueBtnGO", resume);
            Host.Set(ui, "quitBtnGO", quit);
        });
    }

    static GameObject PausePrefab(GUIMgr mgr)
    {
        return Engine.Prefab("Pause", root =>
        {
            root.AddComponent<Canvas>();
            PauseUI ui = root.AddComponent<PauseUI>();
            Host.Set(ui, "resumeBtnGO", Button(root, "ResumeBtn", new Vector3(0, 0, 1)));
            Host.Set(ui, "optionsBtnGO", Button(root, "PauseOptionsBtn", new Vector3(0, 0.1f, 1)));
            BackToMainMenuButton(root, mgr);
        });
    }

    static GameObject WinPrefab(GUIMgr mgr)
    {
        return Engine.Prefab("Win", root =>
        {
            root.AddComponent<Canvas>();
            WinUI ui = root.AddComponent<WinUI>();
            GameObject restart = Button(root, "WinRestartBtn", new Vector3(0, 0, 1));
            restart.GetComponent<Button>().onClick.AddPersistentListener(ui, "RestartLevel");
            Host.Set(ui, "restartBtnGO", restart);
            Host.Set(ui, "titleGO", Text(root, "WinTitle", "").gameObject);
            Host.Set(ui, "TimeGO", Text(root, "WinTime", "").gameObject);
            Host.Set(ui, "DateGO", Text(root, "WinDate", "").gameObject);
            BackToMainMenuButton(root, mgr);
        });
    }

    static GameObject DeathPrefab(GUIMgr mgr)
    {
        return Engine.Prefab("Death", root =>
        {
            root.AddComponent<Canvas>();
            DeathUI ui = root.AddComponent<DeathUI>();
            GameObject restart = Button(root, "RestartBtn", new Vector3(0, 0, 1));
            restart.GetComponent<Button>().onClick.AddPersistentListener(ui, "RestartLevel");
            Host.Set(ui, "restartBtnGO", restart);
            Host.Set(ui, "kindGO", Text(root, "DeathKind", "").gameObject);
            Host.Set(ui, "titleGO", Text(root, "DeathTitle", "").gameObject);
            BackToMainMenuButton(root, mgr);
        });
    }

    static void BackToMainMenuButton(GameObject menu, GUIMgr mgr)
    {
        Button(menu, "BackToMenuBtn", new Vector3(0, -0.1f, 1)).GetComponent<Button>().onClick
            .AddPersistentListener(mgr, "BackToMainMenu");
    }

    static GameObject PlayerPrefab()
    {
        GameObject ability = Engine.Prefab("Ability", root =>
        {
            Ability a = root.AddComponent<Ability>();
            a.absorb = new AbsorbParameters { reductionSpeed = 40, attractPower = 1, attractRadius = 5, absorbRadius = 1 };
            Host.SetStruct(a, "sonar", ("dosageSpeed", 1f), ("costMultiplier", 10f), ("cost", 1f), ("speedDecreaseStrength", 2f), ("cooldown", 1f));
            ParticleSystem system = root.AddComponent<ParticleSystem>();
            system.emission.SetBursts(new[] { new ParticleSystem.Burst { minCount = 30, maxCount = 30 } });
            Remains remains = root.AddComponent<Remains>();
            Host.Set(remains, "computeShader", new ComputeShader());
            Host.Set(remains, "material", new Material(Shader.Find("Particles/Additive")));
            Host.Set(remains, "maxParticles", 1000);
            GameObject dosage = Child(root, "Dosage");
            dosage.AddComponent<DosageSonar>();
            Host.Set(dosage.AddComponent<DrawSonar>(), "viewRadius", 2f);
            dosage.GetComponent<DrawSonar>().meshResolution = 1;
            dosage.AddComponent<MeshFilter>();
            dosage.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Particles/Additive"));
        });
        return Engine.Prefab("Player", root =>
        {
            root.tag = "Player";
            root.layer = LayerMask.NameToLayer("Player");
            root.transform.position = new Vector3(0, 1, 0);
            Player player = root.AddComponent<Player>();
            Host.SetStruct(player, "characteristics", ("maxEnergy", 100), ("walkSpeed", 4f), ("runSpeed", 8f), ("absorbAmount", 1f));
            Host.Set(player, "abilityPrefab", ability);
            root.AddComponent<Animator>();
            GameObject idle = Child(Child(root, "Body"), "Idle");
            idle.AddComponent<ParticleSystem>().playOnAwake = true;
            Material tint = new Material(Shader.Find("Particles/Additive"));
            tint.SetColor("_TintColor", Color.white);
            idle.AddComponent<MeshRenderer>().material = tint;
            GameObject trail = Child(root, "Signature");
            Signature signature = trail.AddComponent<Signature>();
            Host.Set(signature, "duration", 3f);
            Host.Set(signature, "usesPerLevel", 2);
            Host.Set(signature, "walkingThickness", 0.3f);
            Host.Set(signature, "runningThickness", 0.6f);
            trail.AddComponent<ParticleSystem>();
        });
    }

    // ---- helpers ----

    public static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    static GameObject Button(GameObject parent, string name, Vector3 position)
    {
        GameObject button = Child(parent, name);
        button.transform.localPosition = position;
        button.AddComponent<Button>();
        return button;
    }

    static Text Text(GameObject parent, string name, string text)
    {
        Text t = Child(parent, name).AddComponent<Text>();
        t.text = text;
        return t;
    }
}
