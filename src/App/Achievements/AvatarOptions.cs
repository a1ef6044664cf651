using AmbientAudio;
using App.Controls;
using App.Flow;
using App.Globals;
using App.Registration;
using App.Requests;
using AssetStreaming;
using Client.Network;
using Configuration;
using Geometry;
using Json;
using LightmapTransfer;
using ProfileManager = App.Flow.ProfileManager;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Button = Magic.Gui.Unity.Controls.Button;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using Image = Magic.Gui.Unity.Controls.Image;
using Slider = Magic.Gui.Unity.Controls.Slider;

namespace App.Achievements
{
    /// <summary>
    /// The options avatar state.
    /// </summary>
    public class AvatarOptions : ServiceLocator
    {
        /// <summary>
        /// The alpha value of controls that are active.
        /// </summary>
        protected const float OpaqueAlpha = 1f;

        /// <summary>
        /// The alpha value of controls that are not active.
        /// </summary>
        protected const float DimmedAlpha = 0.3f;

        /// <summary>
        /// Name of profile startup setting that contains the chosen dress color blend texture.
        /// </summary>
        public const string DressSettingKey = "Dress";

        /// <summary>
        /// Name of profile startup setting that contains the chosen dress color of the first dress part.
        /// </summary>
        public const string DressColor1Key = "DressColor1";

        /// <summary>
        /// Name of profile startup setting that contains the chosen dress color of the second dress part.
        /// </summary>
        public const string DressColor2Key = "DressColor2";

        /// <summary>
        /// The cancel button control.
        /// </summary>
        public Button ButtonCancel;

        /// <summary>
        /// The button 1 control.
        /// </summary>
        public Button ButtonColor1;

        /// <summary>
        /// The button 2 control.
        /// </summary>
        public Button ButtonColor2;

        /// <summary>
        /// The dress selection button control.
        /// </summary>
        public Button ButtonDress;

        /// <summary>
        /// The flag selection button control.
        /// </summary>
        public Button ButtonFlag;

        /// <summary>
        /// The okay button control.
        /// </summary>
        public Button ButtonOkay;

        /// <summary>
        /// The color chooser control.
        /// </summary>
        public Canvas CanvasColorChooser;

        /// <summary>
        /// The color input control.
        /// </summary>
        public Canvas CanvasColorInput;

        /// <summary>
        /// The dress chooser control.
        /// </summary>
        public Canvas CanvasDressChooser;

        /// <summary>
        /// The flag selection parent container canvas.
        /// </summary>
        public Canvas CanvasFlag;

        /// <summary>
        /// The flag chooser control.
        /// </summary>
        public Canvas CanvasFlagChooser;

        /// <summary>
        /// The main menu controls canvas.
        /// </summary>
        public Canvas CanvasMain;

        /// <summary>
        /// The menu bar control.
        /// </summary>
        public Canvas CanvasMenuBar;

        /// <summary>
        /// The first color image control.
        /// </summary>
        public Image ImageColor1;

        /// <summary>
        /// The second color image control.
        /// </summary>
        public Image ImageColor2;

        /// <summary>
        /// The color picker image control.
        /// </summary>
        public Image ImageColorPicker;

        /// <summary>
        /// The color wheel image control.
        /// </summary>
        public Image ImageColorWheel;

        /// <summary>
        /// The dress image control.
        /// </summary>
        public Image ImageDress;

        /// <summary>
        /// The flag image control.
        /// </summary>
        public Image ImageFlag;

        /// <summary>
        /// The skier character that is placed on the center of the avatar options scene.
        /// </summary>
        public GameObject SkierModel;

        /// <summary>
        /// The color brightness slider control.
        /// </summary>
        public Slider SliderBrightness;

        /// <summary>
        /// The texture path resolver.
        /// </summary>
        private TextureReplacements pathResolver;

        /// <summary>
        /// The main avatar camera.
        /// </summary>
        private Camera avatarCamera;

        /// <summary>
        /// The manager of the color picker.
        /// </summary>
        private ColorWheel colorWheel;

        /// <summary>
        /// The color which the user has selected in the color chooser.
        /// </summary>
        private Color chosenColor;

        /// <summary>
        /// The currently active color chooser control.
        /// </summary>
        private Canvas activeChooser;

        /// <summary>
        /// The name of the profile startup setting that the currently active color chooser control is associated with.
        /// </summary>
        private string activeColorSetting;

        /// <summary>
        /// The dress customizer.
        /// </summary>
        private DressCustomizer[] dressCustomizers;

        /// <summary>
        /// The current dress color blend texture.
        /// </summary>
        private int dressIndex;

        /// <summary>
        /// The first dress part color.
        /// </summary>
        private Color dressColor1;

        /// <summary>
        /// The second dress part color.
        /// </summary>
        private Color dressColor2;

        /// <summary>
        /// The list of flag options.
        /// </summary>
        private List<FlagEntry> flags;

        /// <summary>
        /// Whether the skier has been prepared for rendering.
        /// </summary>
        private bool skierPrepared;

        /// <summary>
        /// The backup of the current dress color blend texture.
        /// </summary>
        private int savedDressIndex;

        /// <summary>
        /// The backup of the color being edited.
        /// </summary>
        private Color savedColor;

        /// <summary>
        /// The last selected flag.
        /// </summary>
        private int savedLocation;

        /// <summary>
        /// The profile manager.
        /// </summary>
        protected ProfileManager ProfileService;

        /// <summary>
        /// The skier avatar options scene root.
        /// </summary>
        private GameObject sceneRoot;

        /// <summary>
        /// Whether this state has been successfully built.
        /// </summary>
        private bool isBuilt;

        /// <summary>
        /// The default dress color blend texture.
        /// </summary>
        private int defaultDressId = -1;

        /// <summary>
        /// The number of dress color blend textures.
        /// </summary>
        private int dressCount = 1;

        /// <summary>
        /// The list of cameras that were shut off before this state was activated.
        /// </summary>
        private List<Camera> hiddenCameras = new List<Camera>();

        /// <summary>
        /// The initial enabled state of the hidden cameras.
        /// </summary>
        private List<bool> hiddenCameraStates = new List<bool>();

        /// <summary>
        /// The list of lights that were shut off before this state was activated.
        /// </summary>
        private List<Light> hiddenLights = new List<Light>();

        /// <summary>
        /// The initial enabled state of the hidden lights.
        /// </summary>
        private List<bool> hiddenLightStates = new List<bool>();

        /// <summary>
        /// The random generator for initial colors and dresses.
        /// </summary>
        private System.Random random = new System.Random();

        /// <summary>
        /// Prepares the skier for rendering in the avatar scene.
        /// </summary>
        public override void LateUpdate()
        {
            base.LateUpdate();
            if (isBuilt && skierPrepared == false)
            {
                SetLayerRecursive(SkierModel, sceneRoot.layer);
                LevelOfDetail component = sceneRoot.GetComponentInChildren<LevelOfDetail>();
                component.enabled = false;
                if (component.LodRoot.Count >= 1)
                {
                    for (int i = 0; i < component.LodRoot.Count; i++)
                    {
                        List<Renderer> list = component.LodRoot[i].GetComponentsInChildren<Renderer>().ToList<Renderer>();
                        foreach (Renderer renderer in list)
                        {
                            renderer.enabled = (i == 0);
                        }
                    }
                }

                GhostAlphaBlender componentInChildren = sceneRoot.GetComponentInChildren<GhostAlphaBlender>();
                if (componentInChildren != null)
                {
                    componentInChildren.enabled = false;
                }

                FeatureMapModulator componentInChildren2 = sceneRoot.GetComponentInChildren<FeatureMapModulator>();
                if (componentInChildren2 != null)
                {
                    componentInChildren2.enabled = false;
                }

                skierPrepared = true;
            }
        }

        /// <summary>
        /// Called when the state is left. Allows the state to save values.
        /// </summary>
        public override void OnExit()
        {
            Magic.Game.Common.Profile.XmlProfile profile = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
            SaveColor(DressColor1Key, dressColor1);
            SaveColor(DressColor2Key, dressColor2);
            string value;
            if (!profile.Settings.TryGetValue(DressSettingKey, out value) || value != dressIndex.ToString())
            {
                profile.Settings[DressSettingKey] = dressIndex.ToString();
                profile.Settings.OnlineSaved = (OptionalValue<bool>)false;
            }

            ServiceLocator.Get<ProfileManager>().Save();
            if (avatarCamera != null)
            {
                avatarCamera.enabled = false;
            }

            for (int i = 0; i < hiddenCameras.Count; i++)
            {
                if (hiddenCameras[i] != null)
                {
                    hiddenCameras[i].enabled = hiddenCameraStates[i];
                }
            }

            hiddenCameras.Clear();
            hiddenCameraStates.Clear();
            for (int i = 0; i < hiddenLights.Count; i++)
            {
                if (hiddenLights[i] != null)
                {
                    hiddenLights[i].enabled = hiddenLightStates[i];
                }
            }

            hiddenLights.Clear();
            hiddenLightStates.Clear();
            if (sceneRoot == null)
            {
                sceneRoot = GameObject.Find("OptionsAvatar");
            }

            if (sceneRoot != null)
            {
                UnityEngine.Object.Destroy(sceneRoot);
                sceneRoot = null;
            }

            avatarCamera = null;
            isBuilt = false;
            skierPrepared = false;
            AssetStreaming.AssetBundleManager.ReleaseOwnerAssets(this);
            base.OnExit();
        }

        /// <summary>
        /// Called when the state is entered.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            ProfileService = ServiceLocator.Get<ProfileManager>();
            pathResolver = ServiceLocator.Get<TextureReplacements>();
            XmlGameEdition xmlGameEdition = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
            if (xmlGameEdition.DressConfiguration != null)
            {
                defaultDressId = xmlGameEdition.DressConfiguration.DefaultDressId;
                dressCount = xmlGameEdition.DressConfiguration.DressCount;
            }

            LoadScene("OptionsAvatar", true);
            GameObject gameObject = GameObject.Find("SkierScene");
            if (!gameObject)
            {
                LoadScene("Skier", true);
            }

            RunAfterLoading("InitScene", new PostLoadingAction(SpawnSkierAvatar));
        }

        /// <summary>
        /// Handles a state event and reloads the dress settings when the profile or its settings changed.
        /// </summary>
        /// <param name="o">The event object.</param>
        /// <param name="bLoadScreenRequested">If set to true, a load screen is requested.</param>
        public override void HandleEvent(object o, ref bool bLoadScreenRequested)
        {
            SettingsChanged settingsChanged = o as SettingsChanged;
            ProfileManager.ProfileChangedMessage profileChanged = o as ProfileManager.ProfileChangedMessage;
            if (profileChanged != null && !profileChanged.IsNewProfile)
            {
                ReloadSettings();
            }
            else if (settingsChanged != null && settingsChanged.ChangedProperty == Property.APPEARANCE)
            {
                ReloadSettings();
            }

            base.HandleEvent(o, ref bLoadScreenRequested);
        }

        /// <summary>
        /// Called when the state is completely enabled.
        /// Allow the state to register events.
        /// </summary>
        protected override void OnLateEnable()
        {
            base.OnLateEnable();
            GameObject sceneRootNode = GameObject.Find("SkierScene");
            UnityEngine.Object.DontDestroyOnLoad(sceneRootNode);
            SetScreenState(GuiReader.LoadGui(this, "StateGameAvatar", null));
            GetScreenState().LayoutChanged = ReleaseColorWheel;
            GetScreenState().InvokeLayout();
            colorWheel = new ColorWheel(ImageColorWheel, ImageColorPicker, SliderBrightness, CanvasColorInput);
            CanvasMain.isVisible = true;
            CanvasColorChooser.isVisible = false;
            CanvasFlagChooser.isVisible = false;
            CanvasDressChooser.isVisible = false;
            ButtonColor1.OnClick = ButtonColor2.OnClick = new Action<Button>(OnColorButtonClick);
            ButtonCancel.OnClick = ButtonOkay.OnClick = new Action<Button>(OnCloseButtonClick);
            ButtonDress.OnClick = new Action<Button>(OnDressButtonClick);
            ButtonFlag.OnClick = new Action<Button>(OnFlagButtonClick);
            BuildFlagList();
            ReloadSettings();
            ShowMenuBar(false);
        }

        /// <summary>
        /// Called every frame.
        /// </summary>
        public override void OnUpdate()
        {
            if (GetScreenState() != null && skierPrepared)
            {
                if (CanvasColorChooser.isVisible)
                {
                    colorWheel.Update();
                    Color color = colorWheel.SelectedColor;
                    if (chosenColor != color)
                    {
                        chosenColor = color;
                        ApplyColor(activeColorSetting, chosenColor);
                    }
                }
                else if (CanvasFlagChooser.isVisible && Input.GetMouseButton(0))
                {
                    bool flag = false;
                    FlagEntry flagEntry = this.flags[0];
                    foreach (FlagEntry current in this.flags)
                    {
                        if (current.Location.Id == this.ProfileService.GetCurrentProfile().Player.Location)
                        {
                            flagEntry = current;
                        }

                        if (current.Image.ContainsPoint(Control.GetCursorPosition()))
                        {
                            flag = true;
                            current.SetSelected(true);
                            this.ProfileService.GetCurrentProfile().Player.Location = current.Location.Id;
                            this.ProfileService.GetCurrentProfile().Player.OnlineSaved = false;
                        }
                        else
                        {
                            current.SetSelected(false);
                        }
                    }

                    if (!flag)
                    {
                        flagEntry.Image.tintColor.a = ((flagEntry.Location.Id != ProfileService.GetCurrentProfile().Player.Location) ? 0.3f : 1f);
                    }
                }
                else if (CanvasDressChooser.isVisible && Input.GetMouseButton(0))
                {
                    bool flag = false;
                    for (int i = 0; i < this.dressCustomizers[0].ColorblendTextures.Count; i++)
                    {
                        Image controlById = CanvasDressChooser.GetControlById<Image>("ImageDress" + i);
                        if (controlById.ContainsPoint(Control.GetCursorPosition()))
                        {
                            flag = true;
                            dressIndex = i;
                            controlById.tintColor.a = 1f;
                            SetDress(dressIndex);
                        }
                        else
                        {
                            controlById.tintColor.a = 0.3f;
                        }
                    }

                    if (!flag)
                    {
                        Image controlById2 = CanvasDressChooser.GetControlById<Image>("ImageDress" + dressIndex);
                        controlById2.tintColor.a = 1f;
                    }
                }
            }

            base.OnUpdate();
        }

        /// <summary>
        /// Creates a new instance of the Flag class.
        /// </summary>
        /// <param name="index">The flag index.</param>
        /// <returns>The new instance of the Flag class.</returns>
        protected virtual FlagEntry CreateFlagEntry(int index)
        {
            return new FlagEntry();
        }

        /// <summary>
        /// Initializes the flag selection controls.
        /// </summary>
        protected virtual void BuildFlagList()
        {
            CanvasFlag.isVisible = ServiceLocator.Get<TrackCatalog>().Edition.Locations.Length > 0;
            if (CanvasFlag.isVisible)
            {
                foreach (Image current in this.CanvasFlagChooser.GetAllControlsByType<Image>())
                {
                    current.isVisible = false;
                }

                flags = new List<FlagEntry>();
                XmlAppLocation[] locations = ServiceLocator.Get<TrackCatalog>().Edition.Locations;
                for (int i = 0; i < locations.Length; i++)
                {
                    FlagEntry flagEntry = CreateFlagEntry(i);
                    flagEntry.Image = this.CanvasFlagChooser.GetControlById<Image>("ImageFlag" + i);
                    flagEntry.Location = locations[i];
                    if (flagEntry.Image != null)
                    {
                        flagEntry.Image.isVisible = true;
                        flagEntry.Image.SetTexture(AssetBundleManager.LoadTrackedAsset(this, "Gui/Textures/Flag" + locations[i].Flag + ".png") as Texture2D);
                    }

                    flags.Add(flagEntry);
                }
            }
        }

        /// <summary>
        /// Called when the skier is available.
        /// </summary>
        /// <returns>true, if it was successful; otherwise, false.</returns>
        protected bool SpawnSkierAvatar()
        {
            sceneRoot = GameObject.Find("OptionsAvatar");
            if (sceneRoot == null)
            {
                Global.LogErrorMessage("Root Scene Node not found.", null);
                return false;
            }

            sceneRoot.SetActive(true);
            Transform transform = sceneRoot.transform.Find("OptionsAvatarCamera");
            avatarCamera = transform.gameObject.GetComponent<Camera>();
            if (avatarCamera == null)
            {
                Global.LogErrorMessage("OptionsAvatarCamera not found.", null);
                return false;
            }

            UnityEngine.Object[] array = UnityEngine.Object.FindObjectsOfType(typeof(Camera));
            object[] array2 = array;
            for (int i = 0; i < array2.Length; i++)
            {
                object obj = array2[i];
                Camera camera = obj as Camera;
                if (camera != null)
                {
                    if (camera.gameObject.layer != avatarCamera.gameObject.layer)
                    {
                        hiddenCameras.Add(camera);
                        hiddenCameraStates.Add(camera.enabled);
                        camera.enabled = false;
                    }
                }
            }

            avatarCamera.enabled = true;
            UnityEngine.Object[] array3 = UnityEngine.Object.FindObjectsOfType(typeof(Light));
            object[] array4 = array3;
            for (int j = 0; j < array4.Length; j++)
            {
                object obj2 = array4[j];
                Light light = obj2 as Light;
                if (light != null)
                {
                    if (light.gameObject.layer != avatarCamera.gameObject.layer)
                    {
                        hiddenLights.Add(light);
                        hiddenLightStates.Add(light.enabled);
                        light.enabled = false;
                    }
                }
            }

            LoadSkier();
            dressCustomizers = sceneRoot.GetComponentsInChildren<DressCustomizer>();
            isBuilt = true;
            return true;
        }

        /// <summary>
        /// Recalculates the color wheel when the layout has changed.
        /// </summary>
        protected void ReleaseColorWheel()
        {
            if (colorWheel != null)
            {
                colorWheel.Recalculate();
            }
        }

        protected virtual void ShowCanvas(Canvas canvas, Button button)
        {
            CanvasMain.isVisible = false;
            canvas.isVisible = true;
            activeChooser = canvas;
            if (canvas != CanvasMain)
            {
                ShowMenuBar(true);
            }

            if (canvas == CanvasColorChooser)
            {
                activeColorSetting = ((button == ButtonColor1) ? DressColor1Key : DressColor2Key);
                Color color = LoadColor(activeColorSetting);
                savedColor = color;
                chosenColor = color;
                colorWheel.SelectedColor = color;
            }
            else if (canvas == CanvasFlagChooser)
            {
                Magic.Game.Common.Profile.XmlProfile xmlProfile = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
                savedLocation = xmlProfile.Player.Location;
                foreach (FlagEntry current in this.flags)
                {
                    if (current.Location.Id == xmlProfile.Player.Location)
                    {
                        current.SetSelected(true);
                    }
                    else
                    {
                        current.SetSelected(false);
                    }
                }
            }
            else if (canvas == CanvasDressChooser)
            {
                savedDressIndex = dressIndex;
                for (int i = 0; i < this.dressCustomizers[0].ColorblendTextures.Count; i++)
                {
                    Image controlById = CanvasDressChooser.GetControlById<Image>("ImageDress" + i);
                    controlById.tintColor.a = ((i == dressIndex) ? 1f : 0.3f);
                    string text = pathResolver.Resolve("Gui/Textures/Dress" + i + ".png");
                    controlById.SetTexture(AssetBundleManager.LoadTrackedAsset(this, text) as Texture2D);
                }
            }
        }

        /// <summary>
        /// Sets a dress color.
        /// </summary>
        /// <param name="type">The type, which can either be color 1 or color 2.</param>
        /// <param name="color">The new color.</param>
        public void ApplyColor(string type, Color color)
        {
            if (dressCustomizers != null)
            {
                SaveColor(type, color);
                DressCustomizer[] customizers = dressCustomizers;
                for (int i = 0; i < customizers.Length; i++)
                {
                    DressCustomizer dressCustomizer = customizers[i];
                    if (type.Equals(DressColor1Key))
                    {
                        dressCustomizer.Color0 = color;
                        dressColor1 = color;
                    }
                    else
                    {
                        dressCustomizer.Color1 = color;
                        dressColor2 = color;
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the dress settings from the profile and applies them.
        /// </summary>
        public void ReloadSettings()
        {
            dressColor1 = LoadColor(DressColor1Key);
            dressColor2 = LoadColor(DressColor2Key);
            dressIndex = LoadDressIndex(DressSettingKey);
            if (dressCustomizers != null)
            {
                DressCustomizer[] customizers = dressCustomizers;
                for (int i = 0; i < customizers.Length; i++)
                {
                    DressCustomizer dressCustomizer = customizers[i];
                    dressCustomizer.Color0 = dressColor1;
                    dressCustomizer.Color1 = dressColor2;
                    dressCustomizer.ColorblendTexture = dressIndex;
                }
            }

            ShowSelection();
        }

        private void CloseChooser(bool cancel)
        {
            if (activeChooser == CanvasMain)
            {
                return;
            }

            if (cancel)
            {
                if (activeChooser == CanvasColorChooser)
                {
                    ApplyColor(activeColorSetting, savedColor);
                }
                else if (activeChooser == CanvasFlagChooser)
                {
                    Magic.Game.Common.Profile.XmlProfile xmlProfile = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
                    xmlProfile.Player.Location = savedLocation;
                }
                else if (activeChooser == CanvasDressChooser)
                {
                    SetDress(savedDressIndex);
                }
            }

            activeChooser.isVisible = false;
            CanvasMain.isVisible = true;
            ShowMenuBar(false);
            ShowSelection();
        }

        /// <summary>
        /// Loads the skier.
        /// </summary>
        private void LoadSkier()
        {
            string text = "SkierModel";
            string text2 = "OptionsAvatarSkier";
            GameObject gameObject = GameObject.Find(text);
            if (gameObject == null)
            {
                Global.LogErrorMessage("Could not find skier model", null);
                return;
            }

            SkierModel = (UnityEngine.Object.Instantiate(gameObject) as GameObject);
            if (SkierModel == null)
            {
                Global.LogErrorMessage("Could not instantiate skier '" + text + "'", null);
                return;
            }

            Transform transform = sceneRoot.transform.Find("SkierPosition");
            if (transform == null)
            {
                Global.LogErrorMessage("SkierPositions not found", null);
                return;
            }

            GameObject gameObject2 = transform.gameObject;
            SkierModel.name = text2 + "Model";
            SkierModel.transform.parent = gameObject2.transform;
            SkierModel.transform.localPosition = Vector3.zero;
            SkierModel.transform.localRotation = Quaternion.identity;
            if (SkierModel != null)
            {
                Animation[] componentsInChildren = SkierModel.GetComponentsInChildren<Animation>();
                Animation animation = componentsInChildren.Where(anim => anim.gameObject.name == "Skier").FirstOrDefault();
                if (animation != null)
                {
                    animation.animation["finish_win"].enabled = true;
                    animation.animation["finish_win"].weight = 1f;
                    animation.Play("finish_win");
                }
            }

            MaterialSwitcher[] componentsInChildren2 = SkierModel.GetComponentsInChildren<MaterialSwitcher>();
            if (componentsInChildren2 != null)
            {
                MaterialSwitcher[] array = componentsInChildren2;
                for (int i = 0; i < array.Length; i++)
                {
                    MaterialSwitcher materialSwitcher = array[i];
                    XmlGameEdition xmlGameEdition = (XmlGameEdition)ServiceLocator.Get<TrackCatalog>().Edition;
                    if (xmlGameEdition.DressCustomization && materialSwitcher.Materials.Length > 3)
                    {
                        materialSwitcher.SetMaterial(MaterialSwitcher.EMaterial.CUSTOMIZER, true);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a color from the profile XML.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>The color.</returns>
        private Color LoadColor(string id)
        {
            XmlDictionary<string> settings = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Settings;
            Color white = Color.white;
            string str2;
            if (settings.TryGetValue(id, out str2))
            {
                try
                {
                    white = Magic.Game.Common.Profile.XmlProfile.ColorFromString(str2);
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }
            else
            {
                float num = (float)this.random.NextDouble();
                float num2 = (float)this.random.NextDouble();
                HsvColor hsvColor = new HsvColor(num, num2, 1f);
                white = hsvColor.A();
            }

            return white;
        }

        /// <summary>
        /// Gets the used dress color blend texture.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>The index.</returns>
        private int LoadDressIndex(string id)
        {
            XmlDictionary<string> settings = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Settings;
            int num = 0;
            string s;
            if (settings.TryGetValue(id, out s))
            {
                try
                {
                    num = int.Parse(s);
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }
            else if (defaultDressId >= 0)
            {
                num = defaultDressId;
            }
            else
            {
                num = (int)Mathf.Round((float)this.random.NextDouble() * (float)(dressCount - 1));
            }

            return num;
        }

        private void SetLayerRecursive(GameObject target, int layer)
        {
            target.layer = layer;
            for (int i = 0; i < target.transform.childCount; i++)
            {
                SetLayerRecursive(target.transform.GetChild(i).gameObject, layer);
            }
        }

        private void ShowMenuBar(bool visible = true)
        {
            CanvasMenuBar.isVisible = visible;
            MainMenuScreen mainMenu = ServiceLocator.Get<MainMenuScreen>();
            RaceStartMenuState raceStart = ServiceLocator.Get<RaceStartMenuState>();
            TrackSelectionMenu trackSelection = ServiceLocator.Get<TrackSelectionMenu>();
            if (mainMenu.IsActive())
            {
                mainMenu.CanvasMenuBar.isVisible = !visible;
            }
            else if (trackSelection.IsActive())
            {
                trackSelection.CanvasMenuBar.isVisible = !visible;
            }
            else if (raceStart.IsActive())
            {
                raceStart.CanvasMenuBar.isVisible = !visible;
            }
        }

        /// <summary>
        /// Sets the dress color blend texture.
        /// </summary>
        /// <param name="index">The index.</param>
        private void SetDress(int index)
        {
            if (dressCustomizers != null)
            {
                dressIndex = index;
                SaveIndex(DressSettingKey, index);
                DressCustomizer[] customizers = dressCustomizers;
                for (int i = 0; i < customizers.Length; i++)
                {
                    DressCustomizer dressCustomizer = customizers[i];
                    dressCustomizer.ColorblendTexture = index;
                }
            }

            ShowSelection();
        }

        /// <summary>
        /// Shows the color of the dress and dress blend texture.
        /// </summary>
        private void ShowSelection()
        {
            if (CanvasMain.isVisible)
            {
                ImageColor1.tintColor = dressColor1;
                ImageColor2.tintColor = dressColor2;
                string path = pathResolver.Resolve("Gui/Textures/Dress" + dressIndex + ".png");
                ImageDress.SetTexture(AssetBundleManager.LoadTrackedAsset(this, path) as Texture2D);
                if (CanvasFlag.isVisible)
                {
                    XmlAppEdition xmlEdition = ServiceLocator.Get<TrackCatalog>().Edition;
                    int location = ServiceLocator.Get<ProfileManager>().GetCurrentProfile().Player.Location;
                    string text;
                    if (xmlEdition.Locations.Length > 0)
                    {
                        text = xmlEdition.GetLocationFlag(location);
                    }
                    else
                    {
                        text = xmlEdition.Flag;
                    }

                    string path2 = "Gui/Textures/Flag" + ((text.Length <= 0) ? "INT" : text) + ".png";
                    ImageFlag.SetTexture(AssetBundleManager.LoadTrackedAsset(this, path2) as Texture2D);
                }
            }
        }

        /// <summary>
        /// Saves a color to the profile XML.
        /// </summary>
        /// <param name="id">The setting id.</param>
        /// <param name="color">The color.</param>
        private void SaveColor(string id, Color color)
        {
            Magic.Game.Common.Profile.XmlProfile xmlProfile = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
            string text;
            string text2 = Magic.Game.Common.Profile.XmlProfile.ColorToString(color);
            if (!xmlProfile.Settings.TryGetValue(id, out text) || !text.Equals(text2))
            {
                xmlProfile.Settings[id] = text2;
                xmlProfile.Settings.OnlineSaved = (OptionalValue<bool>)false;
            }
        }

        /// <summary>
        /// Saves the used dress color blend texture to the profile XML.
        /// </summary>
        /// <param name="id">The setting id.</param>
        /// <param name="index">The index.</param>
        private void SaveIndex(string id, int index)
        {
            Magic.Game.Common.Profile.XmlProfile xmlProfile = ServiceLocator.Get<ProfileManager>().GetCurrentProfile();
            string text;
            if (!xmlProfile.Settings.TryGetValue(id, out text) || !text.Equals(index.ToString()))
            {
                xmlProfile.Settings[id] = index.ToString();
                xmlProfile.Settings.OnlineSaved = (OptionalValue<bool>)false;
            }
        }

        private void OnColorButtonClick(Button button)
        {
            ShowCanvas(CanvasColorChooser, button);
        }

        private void OnCloseButtonClick(Button button)
        {
            CloseChooser(button == ButtonCancel);
        }

        private void OnDressButtonClick(Button button)
        {
            ShowCanvas(CanvasDressChooser, button);
        }

        private void OnFlagButtonClick(Button button)
        {
            ShowCanvas(CanvasFlagChooser, button);
        }

        /// <summary>
        /// Flag structure.
        /// </summary>
        protected class FlagEntry
        {
            public Image Image;

            public XmlAppLocation Location;

            /// <summary>
            /// Updates the selection state.
            /// </summary>
            /// <param name="selected">if set to <c>true</c> the flag has been selected by the user; otherwise it is not selected and shown in background.</param>
            public virtual void SetSelected(bool selected = true)
            {
                Image.tintColor.a = ((!selected) ? DimmedAlpha : 1f);
            }
        }
    }
}
