/*
 * Build creates every object in a fixed order and links them before any frame runs, so each field
 * a script reads is already set when the first Engine.Step calls the scripts' Start. MakeButton
 * records each button by its object's name in a private dictionary, which Click looks up later.
 * Tap drives the single tap area through two frames of input. The public fields and the scrollbar
 * and boost dictionaries let the start and the tests reach the objects they read or set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's scene, built in code as the engine would load it: every object that a script needs,
/// with the fields that its code reads set, blank placeholder art, and the buttons wired as the
/// scene wires them. The start and the tests build it the same way.
/// </summary>
public class GameScene
{
	/// <summary>
	/// The six boosts that each get a shop entry and a HUD entry, in this order; BoostType.NONE is
	/// not among them.
	/// </summary>
	private static readonly BoostType[] BoostTypes =
	{
		BoostType.BOOST10, BoostType.BOOST20, BoostType.BOOST50,
		BoostType.FRICTION050, BoostType.FRICTION025, BoostType.FRICTION000,
	};

	public GameManager gameManager;
	public UIManager ui;
	public PurchaseManager purchaseManager;
	public GameObject spinner;
	public Animator screens;
	public Animator adBanner;
	public AudioSource music;
	private Button tapArea;
	/// <summary>
	/// Filled only by MakeButton and keyed by the button object's name; a later button with the
	/// same name replaces the earlier entry.
	/// </summary>
	private readonly Dictionary<string, Button> buttons = new Dictionary<string, Button>();
	/// <summary>
	/// Keyed by the bar names used in Build; the start's set command finds bars here.
	/// </summary>
	public readonly Dictionary<string, Scrollbar> scrollbars = new Dictionary<string, Scrollbar>();
	public readonly Dictionary<BoostType, UIBoost> shopBoosts = new Dictionary<BoostType, UIBoost>();
	public readonly Dictionary<BoostType, UIBoost> hudBoosts = new Dictionary<BoostType, UIBoost>();

	public static GameScene Build()
	{
		GameScene scene = new GameScene();
		scene.gameManager = new GameObject("GameManager").AddComponent<GameManager>();

		GameObject uiObject = new GameObject("UI");
		UIManager ui = scene.ui = uiObject.AddComponent<UIManager>();
		// Every clip made by Clip below is silent; its length only fixes the sample count.
		uiObject.AddComponent<AudioSource>().clip = Clip("Spin", 1f);
		Transform canvas = uiObject.transform;
		ui.swipeTextPanel = Make("SwipeText", canvas);
		ui.swipeTextPanel.AddComponent<Animator>();
		ui.currentTargetText = MakeText("Target", canvas);
		// Passing true also gives the text's object an Animator; the plain texts get none.
		ui.levelText = MakeText("Level", canvas, true);
		ui.multiplierText = MakeText("Boost", canvas, true);
		ui.spinsText = MakeText("Spins", canvas);
		ui.rpmText = MakeText("RPM", canvas, true);
		ui.levelProgress = Make("LevelProgress", canvas).AddComponent<Slider>();
		ui.bottomPanel = Make("BottomPanel", canvas);
		ui.reflection = Make("Reflection", canvas).AddComponent<ReflectionProbe>();
		ui.levelUpClip = Clip("LevelUp", 1f);
		ui.lockedMaterialClip = Clip("Locked", 0.5f);

		ui.unlockedPanel = Make("Unlocked", canvas);
		ui.unlockedPanel.AddComponent<Animator>();
		Make("Texture", ui.unlockedPanel.transform).AddComponent<Image>();
		MakeText("Text", ui.unlockedPanel.transform);
		ui.dialogPanel = Make("Dialog", canvas);
		ui.dialogPanel.AddComponent<Animator>();
		ui.dialogTitle = MakeText("DialogTitle", ui.dialogPanel.transform);
		ui.dialogText = MakeText("DialogText", ui.dialogPanel.transform);

		foreach (string bar in new[] { "Metallic", "Smoothness", "Red", "Green", "Blue" })
		{
			Scrollbar scrollbar = Make(bar, canvas).AddComponent<Scrollbar>();
			// The new value is dropped; all five bars call the same handler with no argument.
			scrollbar.onValueChanged.AddListener(value => ui.OnValueChanged());
			scene.scrollbars[bar] = scrollbar;
		}
		// The UI fields hold the same Scrollbar objects as the dictionary, so a value set through
		// scene.scrollbars is the one the UI reads.
		ui.metallicBar = scene.scrollbars["Metallic"];
		ui.smoothnessBar = scene.scrollbars["Smoothness"];
		ui.redBar = scene.scrollbars["Red"];
		ui.greenBar = scene.scrollbars["Green"];
		ui.blueBar = scene.scrollbars["Blue"];

		ui.customizeTexPanel = Make("Materials", canvas);
		Transform materials = ui.customizeTexPanel.transform;
		// A level of 0 makes the button unlocked at once (see MakeMaterialButton); Gold and Neon
		// stay locked until levels 2 and 3 and carry the text for their unlock.
		scene.MakeMaterialButton(materials, "Steel", MakeMaterial("Steel", new Color(0.6f, 0.6f, 0.65f), 0.5f, 0.6f), 0f, null);
		// Carbon's button gets no material object, only a resource name, so its material is
		// registered first; Resources.Load finds it only under this same name.
		Resources.Register("Carbon", MakeMaterial("Carbon", new Color(0.1f, 0.1f, 0.1f), 0.3f, 0.8f));
		scene.MakeMaterialButton(materials, "Carbon", null, 0f, null).materialResourceName = "Carbon";
		scene.MakeMaterialButton(materials, "Gold", MakeMaterial("Gold", new Color(1f, 0.8f, 0.2f), 0.9f, 0.7f), 2f, "G O L D  S P I N N E R");
		scene.MakeMaterialButton(materials, "Neon", MakeMaterial("Neon", new Color(0.2f, 1f, 0.6f), 0.2f, 0.9f), 3f, "N E O N  S P I N N E R");

		scene.purchaseManager = new GameObject("PurchaseManager").AddComponent<PurchaseManager>();

		scene.spinner = new GameObject("Spinner");
		scene.spinner.AddComponent<Momentum>();
		Material plastic = MakeMaterial("Plastic", new Color(0.2f, 0.4f, 0.9f), 0.1f, 0.5f);
		// The spinner in the scene also serves as the UI's spinner prefab.
		ui.spinnerPrefab = scene.spinner;
		// Only these three parts get UICustomizable; the Bearing below has the same material but
		// none. All four parts share the one plastic Material object.
		ui.targets = new[]
		{
			MakePart("Body", scene.spinner.transform, Vector3.zero, new Vector3(3f, 0.3f, 3f), plastic).AddComponent<UICustomizable>(),
			MakePart("Cap", scene.spinner.transform, new Vector3(0f, 0.25f, 0f), new Vector3(0.8f, 0.2f, 0.8f), plastic).AddComponent<UICustomizable>(),
			MakePart("Weights", scene.spinner.transform, new Vector3(1.2f, 0f, 0f), new Vector3(0.6f, 0.3f, 0.6f), plastic).AddComponent<UICustomizable>(),
		};
		ui.targets[0].partName = "B O D Y";
		ui.targets[1].partName = "C A P";
		ui.targets[2].partName = "W E I G H T S";
		// Only the weights get a texture scale of 2 by 1; the other targets keep their default.
		ui.targets[2].texScale = new Vector2(2f, 1f);
		MakePart("Bearing", scene.spinner.transform, new Vector3(0f, -0.25f, 0f), new Vector3(0.5f, 0.2f, 0.5f), plastic);

		GameObject bombObject = Make("Bomb", scene.spinner.transform);
		Bomb bomb = bombObject.AddComponent<Bomb>();
		bomb.power = 1000f;
		bomb.bombSoundClip = Clip("Explosion", 1.5f);
		GameObject explosion = Make("Explosion", bombObject.transform);
		explosion.AddComponent<ParticleSystem>();
		// The explosion starts inactive under the bomb, so its particle system does nothing until
		// the object is activated.
		explosion.SetActive(false);
		bomb.bombExplosions = new[] { new BombExplosion { explosion = explosion } };
		ui.bombPrefab = bombObject;

		GameObject adObject = new GameObject("AdAdapter");
		ui.adAdapter = adObject.AddComponent<AdAdapter>();
		// With its object inactive, the engine sends the adapter no Awake, Start or Update;
		// AdAdapter's methods are static and need no active object.
		adObject.SetActive(false);
		GameObject banner = new GameObject("AdBanner");
		banner.AddComponent<AdShowing>();
		// This Animator holds the AdShowing bool that Program's Print reads for the banner line.
		scene.adBanner = banner.AddComponent<Animator>();

		GameObject musicObject = new GameObject("Music");
		MusicPlayer musicPlayer = musicObject.AddComponent<MusicPlayer>();
		scene.music = musicObject.AddComponent<AudioSource>();
		// A 120-second clip that loops and starts at once, so the music line reads playing until
		// the source is paused.
		scene.music.clip = Clip("Music", 120f);
		scene.music.loop = true;
		scene.music.Play();

		scene.screens = new GameObject("Screens").AddComponent<Animator>();
		// The screens start in Main; the screen buttons below switch the state, and Print names
		// the current one.
		scene.screens.Play("Main");

		// The UI object comes first, then each shop boost object in the order of BoostTypes; the
		// purchase manager gets the finished list as an array after the loop.
		List<GameObject> listeners = new List<GameObject> { uiObject };
		Transform shop = new GameObject("Shop").transform;
		GameObject hud = Make("Boosts", canvas);
		hud.AddComponent<UIBoostsPanel>();
		foreach (BoostType type in BoostTypes)
		{
			// Names come from the enum value, as "BOOST10 Shop", and the buttons become
			// "BuyBOOST10" and "UseBOOST10".
			UIBoost shopBoost = scene.MakeBoost(type, Make(type + " Shop", shop));
			shopBoost.quantityText = MakeText(type + " Quantity", shopBoost.transform, true);
			Button buy = scene.MakeButton("Buy" + type, shopBoost.transform, () => shopBoost.OnBuy());
			shopBoost.buyText = MakeText(type + " Buy", buy.transform);
			shopBoost.useButton = scene.MakeButton("Use" + type, shopBoost.transform, () => shopBoost.OnUse()).gameObject;
			listeners.Add(shopBoost.gameObject);
			scene.shopBoosts[type] = shopBoost;
			// Each type also gets a HUD copy under the Boosts panel with its own Animator, but
			// with no quantity text and no buttons.
			UIBoost hudBoost = scene.MakeBoost(type, Make(type + " HUD", hud.transform));
			hudBoost.gameObject.AddComponent<Animator>();
			scene.hudBoosts[type] = hudBoost;
		}
		scene.purchaseManager.listeners = listeners.ToArray();

		// The count is read from TouchTracker when the button fires, so Tap sets the touches and
		// steps the frames before invoking it.
		scene.tapArea = scene.MakeButton("Tap", canvas, () => ui.OnTap(TouchTracker.GetTapCount()));
		scene.MakeButton("Play", canvas, () => ui.OnPlay());
		// These two tell the UI first, then move the screens Animator to the matching state.
		scene.MakeButton("Customize", canvas, () => { ui.OnCustomize(); scene.screens.Play("Customize"); });
		scene.MakeButton("Shop", canvas, () => { ui.OnShop(); scene.screens.Play("Shop"); });
		// Back buttons go under the canvas; MakeBackButton sends the screens back to Main after
		// the handler.
		scene.MakeBackButton("Done", "Customize", () => ui.OnDone());
		scene.MakeBackButton("ShopDone", "Shop", () => ui.OnShopDone());
		scene.MakeButton("Target", canvas, () => ui.OnSelectTarget());
		scene.MakeButton("UnlockDone", ui.unlockedPanel.transform, () => ui.OnUnlockDone());
		scene.MakeButton("Screenshot", canvas, () => ui.Screenshot());
		scene.MakeButton("Music", canvas, () => musicPlayer.Play());
		scene.MakeButton("Mute", canvas, () => musicPlayer.Pause());
		return scene;
	}

	/// <summary>
	/// One touch on the tap area: down one frame, up the next, then the tap area's call.
	/// </summary>
	public void Tap()
	{
		// Touches set here last only for the coming frame, because the engine clears input at the
		// end of every frame. Began is therefore seen in one frame's Updates and Ended in the
		// next, both at the same point.
		Input.SetTouch(TouchPhase.Began, new Vector2(160f, 240f));
		Engine.Step();
		Input.SetTouch(TouchPhase.Ended, new Vector2(160f, 240f));
		Engine.Step();
		// The click comes only after both frames have run.
		tapArea.onClick.Invoke();
	}

	/// <summary>
	/// Presses the named button, if it shows; false when it doesn't.
	/// </summary>
	public bool Click(string name)
	{
		Button button;
		// A name that was never registered and a button whose object or any parent is inactive
		// both give false, and nothing is invoked.
		if (!buttons.TryGetValue(name, out button) || !button.gameObject.activeInHierarchy)
		{
			return false;
		}
		button.onClick.Invoke();
		return true;
	}

	private UIMaterialButton MakeMaterialButton(Transform panel, string name, Material material, float unlockLevel, string description)
	{
		// Icon, lock icon and lock text are children of the material button. Its Button is a
		// further child with the same name, and that is what Click finds.
		UIMaterialButton umb = Make(name, panel).AddComponent<UIMaterialButton>();
		umb.texMaterial = material;
		umb.texIcon = Make(name + " Icon", umb.transform).AddComponent<Image>();
		umb.texIcon.sprite = new Sprite { name = name };
		umb.lockIcon = Make(name + " Lock", umb.transform).AddComponent<Image>();
		umb.lockText = MakeText(name + " LockText", umb.transform);
		// The level is printed as a float: 2f gives "L E V E L  2". Steel and Carbon still get "L
		// E V E L  0".
		umb.lockText.text = "L E V E L  " + unlockLevel;
		// Any level above 0 locks by level, with unlockParam holding that level. Exactly 0 means
		// no condition, and Unlock is called at once.
		umb.unlockCondition = unlockLevel > 0 ? UIMaterialUnlock.LEVEL : UIMaterialUnlock.NONE;
		umb.unlockParam = unlockLevel;
		umb.unlockDescription = description;
		if (unlockLevel == 0)
		{
			umb.Unlock();
		}
		MakeButton(name, umb.transform, () => ui.OnMaterialButton(umb));
		return umb;
	}

	private UIBoost MakeBoost(BoostType type, GameObject go)
	{
		UIBoost boost = go.AddComponent<UIBoost>();
		boost.boostType = type;
		// The countdown is named after its object, so the two copies differ: "BOOST10 Shop
		// Countdown" and "BOOST10 HUD Countdown".
		boost.countdownText = MakeText(go.name + " Countdown", go.transform);
		boost.boostSound = Clip("Boost", 1f);
		boost.buySound = Clip("Buy", 1f);
		// Besides the two clips, each boost object gets its own AudioSource.
		go.AddComponent<AudioSource>();
		return boost;
	}

	private void MakeBackButton(string name, string screen, System.Action onDone)
	{
		// The UI's done handler runs first; only then are the screens sent back to Main.
		Button button = MakeButton(name, ui.transform, () => { onDone(); screens.Play("Main"); });
		BackButton back = button.gameObject.AddComponent<BackButton>();
		// The BackButton is told the screen it belongs to and shares the one screens Animator.
		back.stateName = screen;
		back.controller = screens;
	}

	private Button MakeButton(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
	{
		Button button = Make(name, parent).AddComponent<Button>();
		button.onClick.AddListener(onClick);
		buttons[name] = button;
		return button;
	}

	private static GameObject MakePart(string name, Transform spinner, Vector3 position, Vector3 size, Material material)
	{
		GameObject part = Make(name, spinner);
		part.transform.localPosition = position;
		// One material per part; the collider takes the given size while the transform keeps its
		// scale.
		part.AddComponent<Renderer>().sharedMaterials = new[] { material };
		part.AddComponent<BoxCollider>().size = size;
		part.AddComponent<Disassemble>();
		part.AddComponent<PrepRigidbody>();
		return part;
	}

	private static GameObject Make(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		return go;
	}

	private static Text MakeText(string name, Transform parent, bool animated = false)
	{
		GameObject go = Make(name, parent);
		if (animated)
		{
			go.AddComponent<Animator>();
		}
		return go.AddComponent<Text>();
	}

	private static Material MakeMaterial(string name, Color color, float metallic, float glossiness)
	{
		// Every material gets a main texture scale of 0.5 by 4, then the Standard shader's
		// metallic and glossiness values.
		Material material = new Material(Shader.Find("Standard")) { name = name, color = color, mainTextureScale = new Vector2(0.5f, 4f) };
		material.SetFloat("_Metallic", metallic);
		material.SetFloat("_Glossiness", glossiness);
		return material;
	}

	private static AudioClip Clip(string name, float seconds)
	{
		// Mono at 44100 Hz, with seconds times 44100 samples cut to an int: 0.5 s gives 22050
		// samples and 1.5 s gives 66150.
		return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
	}
}
