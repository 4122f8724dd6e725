/*
 * Builds a map scene in code. Build creates one object per manager and a single canvas, then every
 * panel of the game on that canvas, and hands each component its references by field name through
 * Set. The panel builders must run in Build's order, because later ones look up what earlier ones
 * made. Gauges fetches the card controller from CardTable. Menu's Tooltips fills the static
 * _tooltips array that CardTable started and finds the Parties and YearBox objects. DeathMenu
 * reuses Menu's labels, and Tutorial finds the map button and the world's states by name inside
 * the panel BuildWorld returns.
 */
using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.SceneKit;

namespace Example
{
    /// <summary>A map scene as Unity would deserialize it: every manager, the card table, the menu and a small world map.</summary>
    public static class MapScene
    {
        /// <summary>
        /// Number of menu labels Menu makes. FrameRatePanel takes label 12 as its style and
        /// DeathMenu moves labels 20 to 23, so the count must stay above 23.
        /// </summary>
        public const int MenuLabels = 24;

        /// <summary>
        /// Managers come first so the panel builders can hand them references; Canvas gives the one
        /// root RectTransform every panel hangs from.
        /// </summary>
        public static void Build()
        {
            new GameObject("GameManager").AddComponent<GameManager>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            new GameObject("PuzzleOutlineManager").AddComponent<PuzzleOutlineManager>();
            EventHandler events = new GameObject("EventHandler").AddComponent<EventHandler>();
            AssetBundleManager bundles = new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
            CardManager cards = new GameObject("CardManager").AddComponent<CardManager>();
            UIManager ui = new GameObject("UIManager").AddComponent<UIManager>();
            MenuManager menu = new GameObject("MenuManager").AddComponent<MenuManager>();
            WarsManager wars = new GameObject("WarsManager").AddComponent<WarsManager>();
            new GameObject("MapEventsHandler").AddComponent<MapEventsHandler>();
            TutorialManager tutorial = new GameObject("TutorialManager").AddComponent<TutorialManager>();
            WeatherManager weather = new GameObject("WeatherManager").AddComponent<WeatherManager>();
            AudioManager audio = new GameObject("AudioManager").AddComponent<AudioManager>();
            DeathMenuController death = new GameObject("DeathMenuController").AddComponent<DeathMenuController>();
            Jousting jousting = new GameObject("Jousting").AddComponent<Jousting>();
            BlackjackManager blackjack = new GameObject("BlackjackManager").AddComponent<BlackjackManager>();

            RectTransform canvas = Canvas("Canvas");
            Set(ui, "_canvas", canvas.GetComponent<Canvas>());

            // BuildWorld runs before the other panels, so the map panel is the canvas's first
            // child and UGUI draws every later panel over it.
            Transform world = BuildWorld(canvas, wars, tutorial, death, cards);
            CardTable(canvas, cards, events, ui, tutorial);
            Gauges(canvas, cards, jousting);
            Menu(canvas, ui, menu, bundles, audio, wars);
            LanguagePanel(canvas, bundles);
            Minigames(canvas, ui, jousting, blackjack);
            DeathMenu(canvas, death, menu);
            Tutorial(canvas, tutorial, world);
            Weather(canvas, weather);
            RegionBuilder();

            // These bundle and audio settings go in last; none of the panel builders read them.
            Set(bundles, "_bundleCount", 2);
            Set(bundles, "_loadingScreen", Ui("LoadingScreen", canvas, 0, 0, 1920, 1080, false));
            Set(audio, "_musicSource", new GameObject("Music").AddComponent<AudioSource>());
            Set(audio, "_sfxSource", new GameObject("SFX").AddComponent<AudioSource>());
            Set(audio, "_weatherSource", new GameObject("WeatherSound").AddComponent<AudioSource>());
            Set(audio, "_musicTracks", Clips("Music", 3));
            Set(audio, "_sfxTracks", Clips("SFX", 2));
            Set(audio, "_winterMusic", Clips("WinterMusic", 2));
            Set(audio, "_audioMixer", new AudioMixer { name = "Mixer" });
        }

        /// <summary>
        /// Names are numbered from 0: Clips("Music", 3) gives Music0, Music1 and Music2.
        /// </summary>
        private static AudioClip[] Clips(string name, int count) => Enumerable.Range(0, count).Select(i => new AudioClip { name = name + i }).ToArray();

        /// <summary>
        /// Lays count images in a line from (x, y) in steps of (dx, dy); the InventorySlot call
        /// with x -300 and dx 200 puts four slots at -300, -100, 100 and 300.
        /// </summary>
        private static Image[] Images(string name, Transform parent, int count, float x, float y, float dx, float dy, float w = 80, float h = 80) =>
            Enumerable.Range(0, count).Select(i => Img(name + i, parent, x + dx * i, y + dy * i, w, h)).ToArray();

        /// <summary>
        /// Stacks count texts of 400 by 40 from y in steps of dy; the menu's 24 labels from 460 in
        /// steps of -38 end at -414.
        /// </summary>
        private static RTLTextMeshPro[] Texts(string name, Transform parent, int count, float x, float y, float dy) =>
            Enumerable.Range(0, count).Select(i => Text(name + i, parent, x, y + dy * i, 400, 40)).ToArray();

        /// <summary>
        /// Builds the swiping card with its answers and party circles, plus the footer, the year
        /// box and the first tooltip targets, then wires them into CardController, CardManager and
        /// UIManager.
        /// </summary>
        private static void CardTable(RectTransform canvas, CardManager cards, EventHandler events, UIManager ui, TutorialManager tutorial)
        {
            GameObject area = Fill("CardArea", canvas);
            // The card area carries its own Canvas, which CardManager receives as _cardCanvas.
            Canvas cardCanvas = area.AddComponent<Canvas>();
            Image background = Img("Background", area.transform, 0, 0, 1920, 1080);
            background.raycastTarget = false;
            // The five deck cards sit at y -20 and the back card at -10. The live card, made after
            // them as a later sibling, draws on top of both.
            List<RectTransform> deck = Enumerable.Range(0, 5).Select(i => (RectTransform)Img("DeckCard" + i, area.transform, 0, -20, 600, 800, false).transform).ToList();
            GameObject backCard = Img("BackCard", area.transform, 0, -10, 600, 800).gameObject;

            Image card = Img("Card", area.transform, 0, 0, 600, 800);
            Animator cardAnimator = Anim(card.gameObject);
            // The question box sits 520 above the card's centre; its narrow child is the
            // minimum-width rectangle handed to TextMeshProSizeController.
            RectTransform questionBox = (RectTransform)Ui("QuestionBox", card.transform, 0, 520, 1200, 240).transform;
            RTLTextMeshPro question = Text("Question", questionBox, 0, 0, 1000, 200);
            question.gameObject.AddComponent<LayoutElement>();
            TextMeshProSizeController size = question.gameObject.AddComponent<TextMeshProSizeController>();
            Set(size, "_minWidthObRectTransform", (RectTransform)Ui("QuestionMinWidth", questionBox, 0, 0, 500, 10).transform);
            RTLTextMeshPro characterName = Text("CharacterName", card.transform, 0, -360, 500, 50);
            RTLTextMeshPro backText = Text("BackText", card.transform, 0, 0, 500, 600, "", false);
            RTLTextMeshPro rightAnswer = Text("RightAnswer", card.transform, 150, 300, 280, 120);
            RTLTextMeshPro leftAnswer = Text("LeftAnswer", card.transform, -150, 300, 280, 120);
            Image hourglass = Img("Hourglass", card.transform, 250, 350, 60, 60);
            Transform[] accessories = { Img("Accessory0", card.transform, -330, 0, 120, 600, false).transform, Img("Accessory1", card.transform, 330, 0, 120, 600, false).transform };

            GameObject rightCircles = Ui("RightCircles", area.transform, 0, 470, 1000, 60);
            GameObject leftCircles = Ui("LeftCircles", area.transform, 0, 470, 1000, 60);
            GameObject[] circles = new GameObject[16];
            // Circles 0 to 7 go under RightCircles and 8 to 15 under LeftCircles. Within each
            // group of eight, x is -300 + 200*(i%4), and the first four are 20 pixels wide, the
            // next four 40. So i = 5 is a right circle at x -100, 40 wide, and i = 12 a left
            // circle at x -300, 20 wide.
            for (int i = 0; i < 16; i++) circles[i] = Img("PartyCircle" + i, (i < 8 ? rightCircles : leftCircles).transform, -300 + 200 * (i % 4), 0, i % 8 < 4 ? 20 : 40, i % 8 < 4 ? 20 : 40).gameObject;
            // Twelve numbers follow the same x rule, 30 above the circles: the first eight on the
            // right, the last four on the left.
            List<RTLTextMeshPro> partyNumbers = Enumerable.Range(0, 12).Select(i => Text("PartyNum" + i, (i < 8 ? rightCircles : leftCircles).transform, -300 + 200 * (i % 4), 30, 60, 30, "", false)).ToList();

            CardController controller = card.gameObject.AddComponent<CardController>();
            // Disabled right after it is added, so its Update and similar per-frame methods do not
            // run until something enables it.
            controller.enabled = false;
            Set(controller, "_rightAnswerText", rightAnswer);
            Set(controller, "_leftAnswerText", leftAnswer);
            Set(controller, "_rightPartiesCircleAnimator", Anim(rightCircles));
            Set(controller, "_leftPartiesCircleAnimator", Anim(leftCircles));
            Set(controller, "_backText", backText);
            Set(controller, "_answerAnimator", Anim(Ui("Answers", card.transform, 0, 300, 600, 120)));
            // Each clip is named after its field without the underscores, e.g. _leftSFX gives
            // leftSFX.
            foreach (string field in new[] { "_leftSFX", "_rightSFX", "_enterMapSFX", "_enterCardSFX" }) Set(controller, field, new AudioClip { name = field.Trim('_') });
            // Trigger, confirm and cancel buttons sit on the main canvas, not on the card: left
            // ones at x -620, right ones at 620.
            Set(controller, "_leftTriggerButton", Btn("LeftTrigger", canvas, -620, -300, 120, 120));
            Set(controller, "_rightTriggerButton", Btn("RightTrigger", canvas, 620, -300, 120, 120));
            Set(controller, "_leftConfirmButton", Btn("LeftConfirm", canvas, -620, -150, 120, 120));
            Set(controller, "_leftCancelButton", Btn("LeftCancel", canvas, -620, -450, 120, 120));
            Set(controller, "_rightConfirmButton", Btn("RightConfirm", canvas, 620, -150, 120, 120));
            Set(controller, "_rightCancelButton", Btn("RightCancel", canvas, 620, -450, 120, 120));
            // The commit ring starts with fill 0 near the bottom of the screen.
            Image ring = Filled("SwipeCommitRing", canvas, 0, -480, 80, 80, 0f);
            Set(controller, "_swipeCommitRing", ring);

            Set(cards, "_deathCardSpriteArray", Enumerable.Range(0, 16).Select(i => Sprite("Death" + i)).ToArray());
            Set(cards, "_newCardsAddingToDeck", deck);
            Set(cards, "_deathColors", new List<Color> { new Color(0.4f, 0.1f, 0.1f, 1f) });
            Set(cards, "_avalonColors", new List<Color> { new Color(0.6f, 0.7f, 1f, 1f), new Color(0.5f, 0.6f, 0.9f, 1f), new Color(0.4f, 0.5f, 0.8f, 1f) });
            Set(cards, "_charactersSpritesList", Enumerable.Range(0, 4).Select(i => Sprite("Character" + i)).ToList());
            // Six character names, all empty strings.
            Set(cards, "_characterNamesList", Enumerable.Range(0, 6).Select(i => "").ToList());
            Set(cards, "_playcardImage", card);
            Set(cards, "_question", question);
            Set(cards, "_characterNameText", characterName);
            Set(cards, "_rightAnswerText", rightAnswer);
            Set(cards, "_leftAnswerText", leftAnswer);
            Set(cards, "_backcardText", backText);
            Set(cards, "_questionAnimator", Anim(questionBox.gameObject));
            Set(cards, "_backCard", backCard);
            Set(cards, "_hourglass", hourglass);
            Set(cards, "_cardCanvas", cardCanvas);
            Set(cards, "_cardsAccessoryTransforms", accessories);
            Set(cards, "_partiesCircle", circles);
            Set(cards, "_partiesNum", partyNumbers);
            Set(cards, "_backgroundImage", background);
            Set(cards, "_audioClips", new List<AudioClip> { new AudioClip { name = "NewCard" } });
            Set(events, "_yawnSFX", new AudioClip { name = "Yawn" });

            Transform footer = Ui("Footer", canvas, 0, -500, 1920, 80).transform;
            // Three bar images: the footer bar and the two side bars at x -900 and 900.
            Set(cards, "_barsImages", new[] { Img("FooterBar", footer, 0, 0, 1920, 80), Img("LeftBarImage", canvas, -900, 0, 120, 1080), Img("RightBarImage", canvas, 900, 0, 120, 1080) });
            Set(cards, "_footerBarDesorations", Images("FooterDecoration", footer, 3, -600, 0, 600, 0));
            Image[] slots = Images("InventorySlot", footer, 4, -300, 0, 200, 0);
            Set(cards, "_inventoryHolder", slots);
            // One item per slot, made as the slot's child at its centre, so item i belongs to slot
            // i.
            Set(cards, "_inventories", slots.Select((s, i) => Img("InventoryItem" + i, s.transform, 0, 0, 60, 60, false).gameObject).ToArray());
            RectTransform yearBox = (RectTransform)Ui("YearBox", canvas, 820, 460, 200, 100).transform;
            Set(cards, "_yearText", Text("Year", yearBox, 0, 20, 180, 50));
            Set(cards, "_yearInPowerText", Text("YearsInPower", yearBox, 0, -30, 180, 40));
            Set(cards, "_arrow", Sprite("Arrow"));
            Set(cards, "_menuArrowCircle", Img("MenuArrowCircle", canvas, -820, 460, 60, 60));
            Set(cards, "_eye", Anim(Img("Eye", canvas, 0, 0, 1920, 1080, false).gameObject));
            Set(cards, "_warFlagAnimator", Anim(Img("WarFlag", canvas, 820, 300, 80, 120, false).gameObject));
            Set(cards, "_avalonLight", Img("AvalonLight", canvas, 0, 0, 1920, 1080, false));
            Set(cards, "_taxesTextGameObject", Anim(Text("TaxesText", canvas, 700, 380, 300, 50).gameObject));
            // The map button's actions open the map, mark it visited and call the tutorial's
            // NextState with 30, 23 and 1.
            Image mapButton = Btn("MapButton", canvas, 820, -300, 140, 140, () => OpenMap(true), cards.MapVisited, () => tutorial.NextState(30), () => tutorial.NextState(23), () => tutorial.NextState(1)).GetComponent<Image>();
            Set(cards, "_mapButton", Anim(mapButton.gameObject));

            Transform tooltipPanel = Img("TooltipPanel", canvas, 0, -380, 500, 120, false).transform;
            Set(ui, "_tooltipText", Text("TooltipText", tooltipPanel, 0, 0, 480, 100));
            // Nine tooltip targets. CardTable fills 0 to 3 with the inventory slots and keeps the
            // array in _tooltips, so Tooltips, called from Menu, can fill 4 to 8 into the same
            // array UIManager already holds.
            RectTransform[] tooltips = new RectTransform[9];
            for (int i = 0; i < 4; i++)
            {
                tooltips[i] = (RectTransform)slots[i].transform;
                Tooltip(slots[i].gameObject, i);
            }
            Set(ui, "_tooltipsRectTransforms", tooltips);
            Set(ui, "_menuButtonSFX", new AudioClip { name = "MenuButton" });
            _tooltips = tooltips;
        }

        /// <summary>
        /// Shared between CardTable and Tooltips within one Build; Tooltips indexes it directly, so
        /// CardTable must run first.
        /// </summary>
        private static RectTransform[] _tooltips;

        /// <summary>
        /// The index stored on the trigger is the same index its target takes in the tooltip array.
        /// </summary>
        private static void Tooltip(GameObject go, int index) => Set(go.AddComponent<TooltipTrigger>(), "_tooltipIndex", (byte)index);

        /// <summary>
        /// Builds the four party gauges in a row at y 470. It hands their parts to CardManager,
        /// their animators to the card controller and the row itself to Jousting.
        /// </summary>
        private static void Gauges(RectTransform canvas, CardManager cards, Jousting jousting)
        {
            GameObject parties = Ui("Parties", canvas, 0, 470, 900, 120);
            Set(jousting, "_partiesGameObject", parties);
            Animator[] animators = new Animator[4];
            Image[] backgrounds = new Image[4], borders = new Image[4], aux = new Image[4], fillers = new Image[4], icons = new Image[4];
            GameObject[] skulls = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                // Parties sit at x -300, -100, 100 and 300.
                GameObject party = Ui("Party" + i, parties.transform, -300 + 200 * i, 0, 120, 120);
                animators[i] = Anim(party);
                Transform slot = Ui("Party" + i + "Slot", party.transform, 0, 0, 120, 120).transform;
                // Later siblings draw on top, so each slot stacks background, fill at 0.5, a
                // hidden auxiliary fill, border, icon and skull, in that order from the bottom.
                backgrounds[i] = Img("Party" + i + "Background", slot, 0, 0, 100, 100);
                fillers[i] = Filled("Party" + i + "Fill", slot, 0, 0, 100, 100, 0.5f);
                aux[i] = Filled("Party" + i + "Aux", slot, 0, 0, 100, 100, 0.5f);
                aux[i].gameObject.SetActive(false);
                borders[i] = Img("Party" + i + "Border", slot, 0, 0, 110, 110);
                icons[i] = Img("Party" + i + "Icon", slot, 0, 0, 60, 60);
                skulls[i] = Img("Party" + i + "Skull", slot, 0, 0, 60, 60, false).gameObject;
            }
            Set(cards, "_partyBackgrounds", backgrounds);
            Set(cards, "_partyBorder", borders);
            Set(cards, "_auxiliaryParty", aux);
            Set(cards, "_paritesFiller", fillers);
            Set(cards, "_paritesIcon", icons);
            Set(cards, "_paritesSkeletonHead", skulls);
            // Relies on CardTable having run, since CardControllerOf takes the first
            // CardController under the canvas.
            Set(CardControllerOf(canvas), "_partiesAnimator", animators);
        }

        /// <summary>
        /// includeInactive true finds the controller even though it was disabled; with no
        /// controller at all, indexing [0] throws.
        /// </summary>
        private static CardController CardControllerOf(RectTransform canvas) => canvas.GetComponentsInChildren<CardController>(true)[0];

        /// <summary>
        /// Builds the side bars, the black screens and the slide-in menu with its labels, sliders,
        /// language dropdown and settings buttons, then the frame-rate panel and the remaining
        /// tooltips.
        /// </summary>
        private static void Menu(RectTransform canvas, UIManager ui, MenuManager menu, AssetBundleManager bundles, AudioManager audio, WarsManager wars)
        {
            RectTransform leftBar = (RectTransform)Ui("LeftBar", canvas, 0, 0, 0, 0).transform;
            RectTransform rightBar = (RectTransform)Ui("RightBar", canvas, 0, 0, 0, 0).transform;
            // Bars and black screens get zero size and stretch between two x anchors over the full
            // height; the left bar spans 20% to 25% of the width.
            Anchor(leftBar, 0.2f, 0.25f);
            Anchor(rightBar, 0.75f, 0.8f);
            Set(ui, "_leftBar", leftBar);
            Set(ui, "_rightBar", rightBar);
            // Two anchor pairs per bar, the first being the pair each bar starts at.
            Set(ui, "_leftBarAnchors", new[] { new Vector2(0.2f, 0.25f), new Vector2(0.1f, 0.15f) });
            Set(ui, "_rightBarAnchors", new[] { new Vector2(0.75f, 0.8f), new Vector2(0.85f, 0.9f) });
            RectTransform blackLeft = (RectTransform)Img("BlackScreenLeft", canvas, 0, 0, 0, 0, false).transform;
            RectTransform blackRight = (RectTransform)Img("BlackScreenRight", canvas, 0, 0, 0, 0, false).transform;
            Anchor(blackLeft, 0f, 0.2f);
            Anchor(blackRight, 0.8f, 1f);
            Set(ui, "_blackScreens", new[] { blackLeft, blackRight });
            Btn("BarsButton", leftBar, 0, 360, 80, 80, ui.StartBarsAnimation);

            RectTransform panel = (RectTransform)Img("Menu", canvas, 0, 0, 0, 0).transform;
            // Anchored from -0.4 to 0.2, the panel starts with two thirds of its width past the
            // left edge of the screen.
            Anchor(panel, -0.4f, 0.2f);
            Set(ui, "_menu", panel);
            Transform menuButtonHolder = Ui("MenuButtonHolder", leftBar, 0, 460, 80, 80).transform;
            Set(ui, "_menuButton", (RectTransform)Btn("MenuButton", menuButtonHolder, 0, 0, 80, 80, ui.StartMenuAnimation).transform);
            TMP_FontAsset[] fonts = { new TMP_FontAsset { name = "English" }, new TMP_FontAsset { name = "Persian" }, new TMP_FontAsset { name = "Medieval" } };
            // All labels and numbers start on the English font, left aligned; MenuManager also
            // receives the numbers as _textMeshProsDontChangeAlignment.
            RTLTextMeshPro[] labels = Texts("MenuText", panel, MenuLabels, -200, 460, -38);
            RTLTextMeshPro[] numbers = Texts("MenuNumber", panel, 15, 200, 400, -50);
            foreach (RTLTextMeshPro label in labels.Concat(numbers))
            {
                label.font = fonts[0];
                label.alignment = TextAlignmentOptions.Left;
            }
            // _textMeshProsHaveText and _textMeshPros get the same array object, so an element
            // changed through one is seen through the other.
            Set(menu, "_textMeshProsHaveText", labels);
            Set(menu, "_textMeshProsNumbers", numbers);
            Set(menu, "_textMeshPros", labels);
            Set(menu, "_textMeshProsDontChangeAlignment", numbers);
            // Three menu sliders at y -300, -340 and -380.
            Set(menu, "_menuSliders", Enumerable.Range(0, 3).Select(i => Ui("MenuSlider" + i, panel, 200, -300 - 40 * i, 300, 20).AddComponent<Slider>()).ToArray());
            Set(menu, "_fontAssets", fonts);

            Transform dropdown = Ui("LanguageDropdown", panel, 0, -420, 300, 60).transform;
            Button languageButton = Btn("LanguageButton", dropdown, 0, 0, 300, 60, () => menu.DropDownClicked(0));
            // The dropdown's arrow and list are passed as one-element arrays.
            Set(menu, "_arrow", new[] { Img("DropDownArrow", languageButton.transform, 120, 0, 40, 40).transform });
            Image list = Img("DropDownBackground", dropdown, 0, -90, 300, 120, false);
            Set(menu, "_dropDownBackground", new[] { list });
            // Each option changes the language and also calls DropDownClicked(0), as the language
            // button does.
            Button english = Btn("EnglishOption", list.transform, 0, 30, 300, 60, () => bundles.ChangeLanguage(0), () => menu.DropDownClicked(0));
            Button persian = Btn("PersianOption", list.transform, 0, -30, 300, 60, () => bundles.ChangeLanguage(1), () => menu.DropDownClicked(0));
            Text("EnglishOptionLabel", english.transform, 0, 0, 280, 50, "English");
            Text("PersianOptionLabel", persian.transform, 0, 0, 280, 50, "فارسی");
            // The medieval-font button and its "on" image share one spot on the panel.
            Set(menu, "_MedivalFontButton", new[] { Btn("MedievalFontButton", panel, -200, -480, 200, 60, menu.MedievalFontActive).gameObject, Img("MedievalFontOn", panel, -200, -480, 200, 60, false).gameObject });
            Btn("RightHandButton", panel, 100, -480, 100, 60, () => wars.RLHand_isR(true));
            Btn("LeftHandButton", panel, 220, -480, 100, 60, () => wars.RLHand_isR(false));
            Set(menu, "handButtonBorders", new[] { Img("RightHandBorder", panel, 100, -480, 110, 70).gameObject, Img("LeftHandBorder", panel, 220, -480, 110, 70, false).gameObject });
            Set(audio, "musicSlider", Ui("MusicSlider", panel, -200, -360, 300, 20).AddComponent<Slider>());
            Set(audio, "sfxSlider", Ui("SfxSlider", panel, -200, -390, 300, 20).AddComponent<Slider>());
            // The frame-rate panel copies its text style from menu label 12.
            FrameRatePanel(panel, labels[12]);
            Tooltips(canvas);
        }

        /// <summary>The tooltip triggers past the inventory slots: 4 to 7 the four gauges, 8 the years of the reign.</summary>
        private static void Tooltips(RectTransform canvas)
        {
            for (int i = 0; i < 4; i++)
            {
                // canvas.Find takes a path, so "Parties/Party0" is the first gauge under the row
                // Gauges made. A missing path returns null and the next step throws, so Gauges
                // must run before Menu.
                _tooltips[4 + i] = (RectTransform)canvas.Find("Parties/Party" + i);
                Tooltip(_tooltips[4 + i].gameObject, 4 + i);
            }
            _tooltips[8] = (RectTransform)canvas.Find("YearBox");
            Tooltip(_tooltips[8].gameObject, 8);
        }

        /// <summary>
        /// Stretches rt over the full height between two x anchors with zero size delta:
        /// Anchor(leftBar, 0.2f, 0.25f) sets anchors (0.2, 0) and (0.25, 1).
        /// </summary>
        private static void Anchor(RectTransform rt, float minX, float maxX)
        {
            rt.anchorMin = new Vector2(minX, 0f);
            rt.anchorMax = new Vector2(maxX, 1f);
            rt.sizeDelta = Vector2.zero;
        }

        /// <summary>
        /// Builds the V-Sync row and the maximum-frame-rate row with its previous and next buttons,
        /// all handed to FrameRateSettingsUI by field name.
        /// </summary>
        private static void FrameRatePanel(Transform panel, RTLTextMeshPro styleSource)
        {
            GameObject root = Ui("FrameRatePanel", panel, 0, -200, 600, 200);
            FrameRateSettingsUI settings = root.AddComponent<FrameRateSettingsUI>();
            GameObject vSync = Ui("VSyncRoot", root.transform, 0, 50, 600, 80);
            Set(settings, "_vSyncRoot", vSync);
            Set(settings, "_vSyncTitle", Text("VSyncTitle", vSync.transform, -150, 0, 250, 40));
            Toggle toggle = Img("VSyncToggle", vSync.transform, 100, 0, 60, 40).gameObject.AddComponent<Toggle>();
            Set(settings, "_vSyncToggle", toggle);
            Set(settings, "_vSyncToggleLabel", Text("VSyncToggleLabel", toggle.transform, 0, 0, 60, 40));
            Set(settings, "_vSyncNote", Text("VSyncNote", vSync.transform, 0, -30, 500, 30));
            Set(settings, "_maxFpsTitle", Text("MaxFpsTitle", root.transform, -150, -30, 250, 40));
            Set(settings, "_maxFpsValue", Text("MaxFpsValue", root.transform, 100, -30, 100, 40));
            Set(settings, "_maxFpsPrevButton", Btn("MaxFpsPrev", root.transform, 20, -30, 40, 40));
            Set(settings, "_maxFpsNextButton", Btn("MaxFpsNext", root.transform, 180, -30, 40, 40));
            Set(settings, "_maxFpsNote", Text("MaxFpsNote", root.transform, 0, -70, 500, 30));
            Set(settings, "_styleSource", styleSource);
        }

        /// <summary>
        /// A full-screen language choice. Each button sets its language, runs SetUpGame and hides
        /// the panel.
        /// </summary>
        private static void LanguagePanel(RectTransform canvas, AssetBundleManager bundles)
        {
            GameObject panel = Img("LanguagePanel", canvas, 0, 0, 1920, 1080).gameObject;
            Set(bundles, "_languageSelectionBeginning", panel);
            Button english = Btn("English", panel.transform, -200, 0, 300, 120, () => bundles.SetNewLanguage(0), bundles.SetUpGame, () => panel.SetActive(false));
            Button persian = Btn("Persian", panel.transform, 200, 0, 300, 120, () => bundles.SetNewLanguage(1), bundles.SetUpGame, () => panel.SetActive(false));
            Text("EnglishLabel", english.transform, 0, 0, 280, 100, "English");
            Text("PersianLabel", persian.transform, 0, 0, 280, 100, "فارسی");
        }

        /// <summary>
        /// Builds the two minigame entry buttons at the screen edges and the jousting field with
        /// riders, lances, shields and score toggles.
        /// </summary>
        private static void Minigames(RectTransform canvas, UIManager ui, Jousting jousting, BlackjackManager blackjack)
        {
            RectTransform left = (RectTransform)Ui("LeftMinigame", canvas, 0, -200, 0, 160).transform;
            RectTransform right = (RectTransform)Ui("RightMinigame", canvas, 0, -200, 0, 160).transform;
            // Anchor is used here for its zero size delta. The y anchors are then replaced, so
            // each entry spans 20% to 35% of the height just outside a screen edge.
            Anchor(left, -0.1f, 0f);
            Anchor(right, 1f, 1.1f);
            left.anchorMin = new Vector2(-0.1f, 0.2f);
            left.anchorMax = new Vector2(0f, 0.35f);
            right.anchorMin = new Vector2(1f, 0.2f);
            right.anchorMax = new Vector2(1.1f, 0.35f);
            Set(ui, "_leftMinigame", left);
            Set(ui, "_rightMinigame", right);
            // The second pair of each array equals the starting x anchors, off screen; the first
            // pair, 0 to 0.1 and 0.9 to 1, lies just inside the edge.
            Set(ui, "_leftMinigameAnchors", new[] { new Vector2(0f, 0.1f), new Vector2(-0.1f, 0f) });
            Set(ui, "_rightMinigameAnchors", new[] { new Vector2(0.9f, 1f), new Vector2(1f, 1.1f) });

            Button joustingButton = Btn("JoustingButton", left, 0, 0, 140, 140, jousting.GetReadyJousting);
            // Both minigame buttons start not interactable, each with a lock image as its child.
            joustingButton.interactable = false;
            Set(jousting, "_joustingButton", joustingButton);
            Set(jousting, "_joustingLock", Img("JoustingLock", joustingButton.transform, 0, 0, 60, 60).gameObject);
            Button blackjackButton = Btn("BlackjackButton", right, 0, 0, 140, 140, blackjack.GetReadyBlackjack);
            blackjackButton.interactable = false;
            Set(blackjack, "_blackjackButton", blackjackButton);
            Set(blackjack, "_blackjackLock", Img("BlackjackLock", blackjackButton.transform, 0, 0, 60, 60).gameObject);

            RectTransform field = (RectTransform)Img("JoustingField", canvas, 0, 0, 1600, 900, false).transform;
            Set(jousting, "_parentRectTransform", field);
            // The riders face each other on one line (the enemy turned about y), each with its shield held high
            // and its lance a separate object at its hip, so a raised lance reaches the other's shield.
            RectTransform us = (RectTransform)Img("OurKnight", field, -600, -100, 160, 240).transform;
            RectTransform enemy = (RectTransform)Img("EnemyKnight", field, 600, -100, 160, 240).transform;
            enemy.localEulerAngles = new Vector3(0f, 180f, 0f);
            Anim(us.gameObject);
            Anim(enemy.gameObject);
            Set(jousting, "_us", us);
            Set(jousting, "_enemy", enemy);
            RectTransform ourLance = (RectTransform)Img("OurLance", field, -600, -160, 300, 20).transform;
            RectTransform enemyLance = (RectTransform)Img("EnemyLance", field, 600, -160, 300, 20).transform;
            // A left-middle pivot makes each lance turn about its end, tilted 10 degrees; the
            // enemy lance also gets its rider's 180-degree turn about y.
            ourLance.pivot = new Vector2(0f, 0.5f);
            enemyLance.pivot = new Vector2(0f, 0.5f);
            ourLance.localEulerAngles = new Vector3(0f, 0f, 10f);
            enemyLance.localEulerAngles = new Vector3(0f, 180f, 10f);
            Set(jousting, "_ourLance", ourLance);
            Set(jousting, "_enemyLance", enemyLance);
            Set(jousting, "_ourLancePoint", (RectTransform)Ui("OurLancePoint", ourLance, 150, 0, 10, 10).transform);
            Set(jousting, "_enemyLancePoint", (RectTransform)Ui("EnemyLancePoint", enemyLance, 150, 0, 10, 10).transform);
            Set(jousting, "_ourShield", (RectTransform)Img("OurShield", us, 40, 60, 60, 120).transform);
            Set(jousting, "_enemyShield", (RectTransform)Img("EnemyShield", enemy, 40, 60, 60, 120).transform);
            // Turn points at x -700 and 700, 100 beyond each rider's start.
            Set(jousting, "_turnPoints", new[] { (RectTransform)Ui("TurnPoint0", field, -700, 0, 10, 10).transform, (RectTransform)Ui("TurnPoint1", field, 700, 0, 10, 10).transform });
            Transform board = Ui("ScoreBoard", field, 0, 350, 900, 120).transform;
            Transform scores = Ui("Scores", board, 0, 0, 900, 120).transform;
            Toggle[] toggles = new Toggle[18];
            for (int i = 0; i < 18; i++)
            {
                // Eighteen score toggles in two rows of nine: x is -400 + 100*(i%9), and y is 30
                // for 0 to 8 and -30 for 9 to 17, so i = 10 sits at (-300, -30). Each toggle's
                // value shows or hides its own mark image.
                toggles[i] = Img("Score" + i, scores, -400 + 100 * (i % 9), i < 9 ? 30 : -30, 40, 40).gameObject.AddComponent<Toggle>();
                toggles[i].onValueChanged.AddListener(Img("Score" + i + "Mark", toggles[i].transform, 0, 0, 30, 30, false).gameObject.SetActive);
            }
            Set(jousting, "_scoresToggle", toggles);
            Set(jousting, "_horseGalloping", Clips("Gallop", 2));
            Set(jousting, "_swordHitting", Clips("SwordHit", 2));
        }

        /// <summary>The death menu; its title, labels and button text are the menu's labels 20 to 23, so they follow the language.</summary>
        private static void DeathMenu(RectTransform canvas, DeathMenuController death, MenuManager menu)
        {
            Transform panel = Img("DeathMenu", canvas, 0, 0, 1600, 900, false).transform;
            Set(death, "_deathMenu", panel);
            Set(death, "_yearsInPower", Text("YearsRuled", panel, 200, 200, 200, 50));
            Set(death, "_conqueredStates", Text("StatesConquered", panel, 200, 120, 200, 50));
            Button button = Btn("RuleAsNewKing", panel, 0, -350, 400, 100, death.RuleAsNewKing);
            Set(death, "_ourWhiteState", new List<GameObject>());
            // Reads through reflection the labels that MenuManager received in Menu, so Menu must
            // run first. The same RTLTextMeshPro objects are moved into the death menu, not
            // copied.
            RTLTextMeshPro[] labels = (RTLTextMeshPro[])typeof(MenuManager).GetField("_textMeshProsHaveText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(menu);
            Place(labels[20], panel, 0, 360, 1000, 80);
            Place(labels[21], panel, -200, 200, 400, 50);
            Place(labels[22], panel, -200, 120, 400, 50);
            Place(labels[23], button.transform, 0, 0, 380, 90);
        }

        /// <summary>
        /// Reparents with worldPositionStays false, so x and y are taken in the new parent's space,
        /// then sets size and position.
        /// </summary>
        private static void Place(Component label, Transform parent, float x, float y, float w, float h)
        {
            RectTransform rt = (RectTransform)label.transform;
            rt.SetParent(parent, false);
            rt.sizeDelta = new Vector2(w, h);
            rt.anchoredPosition = new Vector2(x, y);
        }

        /// <summary>
        /// Builds the tutorial board, OK button, focus overlay, map lock and pointer hand, and
        /// gives TutorialManager its targets inside the map panel.
        /// </summary>
        private static void Tutorial(RectTransform canvas, TutorialManager tutorial, Transform world)
        {
            RectTransform board = (RectTransform)Img("TutorialBoard", canvas, 0, 380, 1200, 200).transform;
            Set(tutorial, "_textBoard", board);
            RTLTextMeshPro text = Text("TutorialText", board, 0, 0, 1100, 180);
            Anim(text.gameObject);
            Set(tutorial, "_toturialText", text);
            // One focus material is handed to TutorialManager and also set on the overlay, so
            // changes made through either show on the overlay.
            Material focus = new Material(Shader.Find("UI/Focus")) { name = "Focus" };
            Set(tutorial, "_material", focus);
            // The OK button carries NextState calls for ten states and starts hidden.
            GameObject ok = Btn("OkButton", board, 500, -80, 120, 60, () => tutorial.NextState(31), () => tutorial.NextState(28), () => tutorial.NextState(27), () => tutorial.NextState(20), () => tutorial.NextState(12), () => tutorial.NextState(10), () => tutorial.NextState(9), () => tutorial.NextState(8), () => tutorial.NextState(5), () => tutorial.NextState(4)).gameObject;
            ok.SetActive(false);
            Set(tutorial, "_OkButton", ok);
            Image overlay = Img("TutorialOverlay", world, 0, 0, 1920, 1080);
            overlay.raycastTarget = false;
            overlay.material = focus;
            Set(tutorial, "_tutorialOverlay", overlay.gameObject);
            // MapButton must already exist from CardTable. The lock becomes its child, and the
            // button starts not interactable.
            Set(tutorial, "_mapLock", Img("MapLock", canvas.Find("MapButton"), 0, 0, 60, 60).gameObject);
            Button mapButton = canvas.Find("MapButton").GetComponent<Button>();
            mapButton.interactable = false;
            Set(tutorial, "_mapButton", mapButton);
            // Finds the first component of type T with that name anywhere under the map panel,
            // inactive ones included; First throws if none matches.
            T Part<T>(string name) where T : Component => world.GetComponentsInChildren<T>(true).First(c => c.name == name);
            Part<Button>("CardButton").interactable = false;
            Part<Button>("ConfirmButton").interactable = false;
            GameObject hand = Img("PointerHand", canvas, 0, 0, 100, 100).gameObject;
            Anim(hand);
            PointerHand pointer = hand.AddComponent<PointerHand>();
            Set(pointer, "_mapViewport", (RectTransform)world.Find("MapViewport"));
            Set(pointer, "rippleMat", new Material(Shader.Find("UI/Ripple")) { name = "Ripple" });
            RectTransform Target(string name) => (RectTransform)Part<Image>(name).transform;
            // Nine targets in order: the map button, Wessex, Camelot twice, the card button,
            // Elmet, Gododdin and two null entries.
            Set(tutorial, "_targetRectTransforms", new[] { (RectTransform)mapButton.transform, Target("Wessex"), Target("Camelot"), Target("Camelot"), Target("CardButton"), Target("Elmet"), Target("Gododdin"), null, null });
        }

        /// <summary>
        /// Builds two full-screen weather canvases, four rain and snow layers and four full-screen
        /// tint images, then sets the speeds and angles.
        /// </summary>
        private static void Weather(RectTransform canvas, WeatherManager weather)
        {
            GameObject low = Fill("WeatherLow", canvas);
            GameObject high = Fill("WeatherHigh", canvas);
            Set(weather, "_canvasLowLayer", low.AddComponent<Canvas>());
            Set(weather, "_canvasHighLayer", high.AddComponent<Canvas>());
            // The "NotMuch" layers go on the low canvas and the "ALot" layers on the high one.
            foreach ((string field, Transform parent) in new[] { ("_snowNotMuch", low.transform), ("_snowALot", high.transform), ("_rainNotMuch", low.transform), ("_rainALot", high.transform) })
            {
                RawImage layer = Ui(field.TrimStart('_'), parent, 0, 0, 0, 1080, false).AddComponent<RawImage>();
                layer.raycastTarget = false;
                // Each layer is anchored to the top edge across the full width, with a bottom
                // pivot and height 1080. At zero offset it therefore sits just above its canvas,
                // its bottom on the top edge.
                layer.rectTransform.anchorMin = new Vector2(0f, 1f);
                layer.rectTransform.anchorMax = Vector2.one;
                layer.rectTransform.pivot = new Vector2(0.5f, 0f);
                Set(weather, field, (RectTransform)layer.transform);
                // Each layer gets its own material, named like its object and handed over as the
                // field name plus "Material", e.g. _snowALotMaterial.
                layer.material = new Material(Shader.Find("UI/Weather")) { name = field.TrimStart('_') };
                Set(weather, field + "Material", layer.material);
            }
            // These four tint images go on the high canvas and are not raycast targets, so they do
            // not block taps.
            foreach (string field in new[] { "_frozenScreen", "_frozenColorImage", "_stormColorImage", "_thunder" })
            {
                Image image = Img(field.TrimStart('_'), high.transform, 0, 0, 1920, 1080, false);
                image.raycastTarget = false;
                Set(weather, field, image);
            }
            Set(weather, "_aLotSpeed", 1.5f);
            Set(weather, "_aLotAngle", 20f);
            Set(weather, "_notMuchSpeed", 0.5f);
            Set(weather, "_notMuchAngle", 10f);
        }

        /// <summary>The editor tool that lays region art out from a JSON atlas description: its canvas, region prefab and regions JSON.</summary>
        private static void RegionBuilder()
        {
            // The builder's canvas is a second root Canvas, apart from the game's.
            RegionFromAtlasBuilder builder = new GameObject("RegionBuilder").AddComponent<RegionFromAtlasBuilder>();
            builder.canvasRect = Canvas("RegionCanvas");
            Image region = Img("Region", null, 0, 0, 100, 100);
            region.raycastTarget = false;
            // The region image is built with no parent and turned into the builder's prefab.
            builder.regionPrefab = Engine.MakePrefab(region.gameObject);
            // The first TextAsset under Resources/RegionMap becomes the JSON; with none there, [0]
            // throws.
            builder.jsonAsset = Resources.LoadAll<TextAsset>("RegionMap")[0];
        }

        /// <summary>
        /// Opens or closes the map. The WorldMap's parent, the map panel, is shown or hidden, and
        /// the card controller and card manager are told the new state. Opening enables WorldMap;
        /// closing resets the wars tool.
        /// </summary>
        private static void OpenMap(bool open)
        {
            // Includes inactive objects so the map is found while its panel is hidden.
            GameObject panel = Object.FindObjectsByType<WorldMap>(FindObjectsInactive.Include)[0].transform.parent.gameObject;
            panel.SetActive(open);
            CardController.instance.MapStatus(open);
            CardManager.instance.MapStatus(open);
            if (open) WorldMap.instance.enabled = true;
            else WarsManager.instance.ResetTool(true);
        }

        /// <summary>The world map: our country and two enemy countries, their states, neighbours, soldiers, tools and clouds.</summary>
        private static Transform BuildWorld(RectTransform canvas, WarsManager wars, TutorialManager tutorial, DeathMenuController death, CardManager cards)
        {
            // The map panel holds a 1920 by 1080 viewport and a 2400 by 1600 map larger than the
            // screen, with a 6000 by 4500 war room as the map's child.
            GameObject panel = Img("MapPanel", canvas, 0, 0, 1920, 1080).gameObject;
            RectTransform viewport = (RectTransform)Ui("MapViewport", panel.transform, 0, 0, 1920, 1080).transform;
            GameObject mapObject = Img("Map", panel.transform, 0, 0, 2400, 1600).gameObject;
            WorldMap worldMap = mapObject.AddComponent<WorldMap>();
            RectTransform warRoom = (RectTransform)Img("WarRoom", mapObject.transform, 0, 0, 6000, 4500, false).transform;
            Set(worldMap, "_warRoom", warRoom);
            Set(worldMap, "_centerChild", (RectTransform)Ui("CenterChild", mapObject.transform, 0, 0, 10, 10).transform);
            Set(worldMap, "_viewport", viewport);

            // Three country roots cover the whole map. Each state becomes a direct child of its
            // country, so a country's child count is its number of states.
            Transform ours = Ui("OurCountry", mapObject.transform, 0, 0, 2400, 1600).transform;
            Transform enemyA = Ui("NorthMarch", mapObject.transform, 0, 0, 2400, 1600).transform;
            Transform enemyB = Ui("SaxonShore", mapObject.transform, 0, 0, 2400, 1600).transform;
            ours.SetSiblingIndex(2);
            Transform outlines = Ui("Outlines", mapObject.transform, 0, 0, 2400, 1600).transform;

            // Ten states: four ours around Camelot and three for each enemy country, placed by
            // offsets inside the map.
            StateButton camelot = State("Camelot", ours, -100, -50, tutorial);
            StateButton ourA = State("Cornwall", ours, -250, -150, tutorial);
            StateButton ourB = State("Somerset", ours, -100, -200, tutorial);
            StateButton ourC = State("Wessex", ours, 50, -150, tutorial);
            StateButton a1 = State("Rheged", enemyA, -150, 125, tutorial);
            StateButton a2 = State("Gododdin", enemyA, 0, 200, tutorial);
            StateButton a3 = State("Elmet", enemyA, 100, 75, tutorial);
            StateButton b1 = State("Kent", enemyB, 225, -100, tutorial);
            StateButton b2 = State("Sussex", enemyB, 350, -175, tutorial);
            StateButton b3 = State("Essex", enemyB, 325, 25, tutorial);
            // Neighbours links both ways, so each pair is listed once. Camelot ends with five
            // neighbours (Cornwall, Somerset, Wessex, Rheged, Elmet), and Elmet with five
            // (Camelot, Wessex, Rheged, Gododdin, Essex).
            Neighbours(camelot, ourA, ourB, ourC, a1, a3);
            Neighbours(ourA, ourB, a1);
            Neighbours(ourB, ourC);
            Neighbours(ourC, b1, a3);
            Neighbours(a1, a2, a3);
            Neighbours(a2, a3);
            Neighbours(a3, b3);
            Neighbours(b1, b2, b3);
            Neighbours(b2, b3);
            a1.gameObject.AddComponent<FirstConquestCards>();
            Set(a1.GetComponent<FirstConquestCards>(), "_startCardId", 10031);

            // Each country gets its own outline component with three new materials; all three
            // countries share Outlines as their outline and fill reference parent.
            foreach (Transform country in new[] { ours, enemyA, enemyB })
            {
                PuzzleShapeOutline outline = country.gameObject.AddComponent<PuzzleShapeOutline>();
                outline.outlineMaterialSource = new Material(Shader.Find("UI/Outline")) { name = "Outline" };
                outline.fillMaterialSource = new Material(Shader.Find("Custom/PuzzleFill")) { name = "Fill" };
                outline.overlayCutoutMaterialSource = new Material(Shader.Find("Custom/PuzzleOverlayCutout")) { name = "Overlay" };
                Set(outline, "_referenceParent", (RectTransform)outlines);
                Set(outline, "_fillReferenceParent", (RectTransform)outlines);
            }

            Transform soldierBox = Ui("SoldierBox", mapObject.transform, 0, 0, 2400, 1600).transform;
            Transform ourLines = Ui("OurLineHelpers", mapObject.transform, 0, 0, 2400, 1600, false).transform;
            Transform enemyLines = Ui("EnemyLineHelpers", mapObject.transform, 0, 0, 2400, 1600, false).transform;
            Transform warPlans = Ui("WarPlans", mapObject.transform, 0, 0, 2400, 1600, false).transform;
            Image lineHelper = LineHelperPrefab();
            // North March borders us through Rheged and Elmet, and country 2 (Saxon Shore in
            // _countries) through Elmet. The Saxons border us through Kent, and country 1 through
            // Essex. The index also picks the field name: 2 gives _statesInBorderWith2.
            EnemyWarCommander north = Commander(enemyA, new Color(0.8f, 0.3f, 0.3f, 1f), new[] { a1, a3 }, 2, new[] { a3 }, lineHelper, warPlans);
            EnemyWarCommander saxons = Commander(enemyB, new Color(0.3f, 0.4f, 0.8f, 1f), new[] { b1 }, 1, new[] { b3 }, lineHelper, warPlans);

            Set(wars, "_soldierPrefab", SoldierPrefab());
            Set(wars, "_map", mapObject.transform);
            // Countries are listed as ours, North March, Saxon Shore, and the state counts say
            // four of the ten states are ours.
            Set(wars, "_countries", new List<Transform> { ours, enemyA, enemyB });
            Set(wars, "_borderStates", new List<StateButton> { camelot, ourA, ourC });
            // Our states are ordered Wessex, Cornwall, Camelot, Somerset.
            Set(wars, "_farthestStates", new[] { (RectTransform)ourC.transform, (RectTransform)ourA.transform, (RectTransform)camelot.transform, (RectTransform)ourB.transform });
            Set(wars, "_warCommandersList", new List<EnemyWarCommander> { north, saxons });
            Set(wars, "_numberOfOurStates", (short)4);
            Set(wars, "_totalNumberOFStates", (short)10);
            Set(wars, "_militaryBase", new List<StateButton> { camelot, ourC, a3, b3 });
            Set(wars, "_camelot", camelot);
            Set(wars, "_specialStates", new[] { camelot });
            Set(wars, "_soldierBox", soldierBox);
            Set(wars, "_soldierNumTextBox", soldierBox);
            Set(wars, "_borderRoot", Ui("BorderRoot", mapObject.transform, 0, 0, 2400, 1600).transform);
            Set(wars, "_prefabLineHelper", lineHelper);
            Set(wars, "_enemyLineHelperBox", enemyLines);
            Set(wars, "_ourLineHelperBox", ourLines);
            Set(wars, "_arrow", Img("AttackArrow", mapObject.transform, 0, 0, 40, 200, false));
            Set(wars, "_warProgressImage", new List<Image> { Filled("WarProgress", camelot.transform, 0, 60, 80, 10, 0f) });
            // Soldier states pair by index with the counts below: Camelot 6, Cornwall 2, Wessex 3,
            // Rheged 4, and so on; Somerset gets none. Both lists must stay the same length.
            Set(wars, "_preMadeSoldierStates", new List<StateButton> { camelot, ourA, ourC, a1, a2, a3, b1, b2, b3 });
            Set(wars, "_preMadeSoldierNum", new List<byte> { 6, 2, 3, 4, 3, 2, 3, 2, 4 });
            // Red is 0.2*i wrapped by % 1: 0, 0.2, 0.4, 0.6 and 0.8, then back near 0 for i = 5
            // and about 0.2 for i = 6.
            Set(wars, "_warImageColors", Enumerable.Range(0, 7).Select(i => new Color(0.2f * i % 1f, 0.5f, 0.5f, 1f)).ToArray());
            Set(wars, "_arrowColors", new[] { Color.green, Color.red });
            Set(wars, "_battleCrySFX", new AudioClipPool[0]);
            Set(wars, "_loneSoldierBattleCrySFX", new AudioClipPool[0]);

            RectTransform leftPanel = (RectTransform)Ui("MapLeftPanel", panel.transform, -700, 0, 400, 1000).transform;
            RectTransform tool = (RectTransform)Img("MapTool", leftPanel, 0, -300, 300, 300).transform;
            Set(wars, "_mapTool", tool);
            Set(mapObject.GetComponent<WorldMap>(), "_tool", tool);
            Set(mapObject.GetComponent<WorldMap>(), "_bigMap", mapObject);
            Transform plusPanel = Ui("PlusConfirmPanel", leftPanel, 0, 300, 300, 120).transform;
            // Confirm and Plus share one spot. Plus shows a temporary soldier, shows Confirm, then
            // hides itself.
            Button confirm = Btn("ConfirmButton", plusPanel, 0, 0, 100, 100, wars.ConfirmSoldier);
            Button plus = Btn("PlusButton", plusPanel, 0, 0, 100, 100, wars.ShowTempNewSoldier, () => confirm.gameObject.SetActive(true));
            plus.onClick.AddListener(() => plus.gameObject.SetActive(false));
            Set(wars, "_mapToolPlus", plus.gameObject);
            Set(wars, "_mapToolConfirm", confirm.gameObject);
            GameObject tapeHolder = Ui("TapeHolder", tool, 0, 0, 300, 300);
            Set(wars, "_mapToolTape", tapeHolder);
            GameObject tape = Ui("Tape", tapeHolder.transform, 0, 0, 300, 300);
            // Twenty-one numbers on a circle of radius 120, in 20-degree steps clockwise from the
            // top: 0 sits at (0, 120) and 9 at (0, -120), while 18, 19 and 20 land on the spots of
            // 0, 1 and 2.
            for (int i = 0; i < 21; i++) Text("TapeNumber" + i, tape.transform, 120 * Mathf.Sin(i * 20 * Mathf.Deg2Rad), 120 * Mathf.Cos(i * 20 * Mathf.Deg2Rad), 60, 40, i.ToString());
            TapeController tapeController = tape.AddComponent<TapeController>();
            // The tape controller starts disabled and is given the confirm button.
            tapeController.enabled = false;
            Set(tapeController, "_mapToolConfrimButton", confirm);
            Button cross = Btn("CrossButton", tool, 130, 130, 60, 60, () => wars.ResetTool(true), () => tutorial.NextState(13));
            Set(tutorial, "_confirmButton", confirm);
            Set(tutorial, "_plusButton", plus);
            Set(tutorial, "_crossButton", cross);
            RectTransform buttons = (RectTransform)Ui("MapButtons", panel.transform, 700, 0, 300, 1000).transform;
            Set(wars, "_buttonsParent", buttons);
            // The card button closes the map and calls the tutorial's NextState with 21.
            Button cardButton = Btn("CardButton", buttons, 0, -400, 140, 140, () => OpenMap(false), () => tutorial.NextState(21));
            Set(tutorial, "_cardButton", cardButton);
            Btn("OurHistory", buttons, 0, 400, 120, 60, () => wars.ShowLineHelpers(true));
            Btn("EnemyHistory", buttons, 0, 320, 120, 60, () => wars.ShowLineHelpers(false));

            RectTransform status = (RectTransform)Img("SoldierStatus", panel.transform, 0, -450, 600, 100).transform;
            Set(wars, "_soldierStatus", status);
            Set(wars, "_twoEnergyText", Text("TwoEnergyText", status, -200, 0, 150, 50));
            Set(wars, "_oneEnergyText", Text("OneEnergyText", status, 0, 0, 150, 50));
            Set(wars, "_zzzText", Text("ZzzText", status, 200, 0, 150, 50));
            Set(wars, "_wrongStateSelectedText", Text("WrongStateSelected", panel.transform, 0, 400, 800, 60, "", false).gameObject);
            Set(wars, "_armyPartyMoverEffect", (RectTransform)Img("ArmyMover", panel.transform, 0, 0, 60, 60, false).transform);
            // The army scaler sits on the main canvas at (0, 470), the same spot as the Parties
            // row.
            Transform scaler = Ui("ArmyScaler", canvas, 0, 470, 120, 120).transform;
            Set(wars, "_armyPartyScalerEffect", Images("ArmyScalerEffect", scaler, 2, 0, 0, 0, 0));
            Set(wars, "_twoEnergyDoublePoint", Img("TwoEnergyDoublePoint", status, -120, 0, 20, 20).gameObject);
            // Two 20-pixel icons at x -260 and -230 in the status bar.
            Set(wars, "_twoEnergyIcon", Images("TwoEnergyIcon", status, 2, -260, 0, 30, 0, 20, 20));

            Set(death, "_country", ours);
            Set(death, "_map", mapObject.transform);
            Clouds(panel.transform);
            // Returns the map panel so Tutorial can find states and buttons under it.
            return panel.transform;
        }

        /// <summary>
        /// Makes one clickable state image under its country, with a timer text, a fresh neighbour
        /// list that Neighbours fills later, and an inner outline. A click reports the state to the
        /// tutorial.
        /// </summary>
        private static StateButton State(string name, Transform country, float x, float y, TutorialManager tutorial)
        {
            Image image = Img(name, country, x, y, 180, 140);
            Text(name + "Timer", image.transform, 0, 0, 80, 40, "", false);
            StateButton state = image.gameObject.AddComponent<StateButton>();
            state.neighborStates = new List<StateButton>();
            state.stateImage = image;
            image.gameObject.AddComponent<Button>().onClick.AddListener(() => tutorial.StateSelected(state));
            Set(image.gameObject.AddComponent<StateInnerOutline>(), "_outlineMaterialSource", new Material(Shader.Find("UI/InnerOutline")) { name = "InnerOutline" });
            return state;
        }

        /// <summary>
        /// Adds each link on both sides without checking for repeats, so a pair listed twice would
        /// be added twice.
        /// </summary>
        private static void Neighbours(StateButton state, params StateButton[] others)
        {
            foreach (StateButton other in others)
            {
                state.neighborStates.Add(other);
                other.neighborStates.Add(state);
            }
        }

        /// <summary>
        /// Marks every given state as a border state and sets war with country 0 only, out of seven
        /// flags. The country's states are counted by its children, three here, and every state
        /// image of the country takes the commander's colour.
        /// </summary>
        private static EnemyWarCommander Commander(Transform country, Color color, StateButton[] borderWithUs, int other, StateButton[] borderWithOther, Image lineHelper, Transform lines)
        {
            EnemyWarCommander commander = country.gameObject.AddComponent<EnemyWarCommander>();
            Set(commander, "_statesInBorderWith0", borderWithUs.ToList());
            Set(commander, "_statesInBorderWith" + other, borderWithOther.ToList());
            foreach (StateButton state in borderWithUs.Concat(borderWithOther)) state.isBorderState = true;
            Set(commander, "_inWarWith", new[] { true, false, false, false, false, false, false });
            Set(commander, "_color", color);
            Set(commander, "_numberOfOurStates", (short)country.childCount);
            Set(commander, "_militaryBase", new List<StateButton>());
            // _layer152 gets the first state that borders us.
            Set(commander, "_layer152", borderWithUs[0]);
            Set(commander, "_prefabLineHelper", lineHelper);
            Set(commander, "_lineHelperBox", lines);
            foreach (Image state in country.GetComponentsInChildren<Image>(true).Where(i => i.GetComponent<StateButton>() != null)) state.color = color;
            return commander;
        }

        /// <summary>
        /// A soldier template with a base, an image, a count text and a Zzz icon, turned into a
        /// prefab by Engine.MakePrefab.
        /// </summary>
        private static GameObject SoldierPrefab()
        {
            GameObject soldier = Ui("Soldier", null, 0, 0, 100, 120);
            Img("Base", soldier.transform, 0, -50, 100, 30);
            Img("SoldierImage", soldier.transform, 0, 0, 100, 120);
            Ui("Count", soldier.transform, 0, 70, 80, 40).AddComponent<TextMeshProUGUI>();
            Img("Zzz", soldier.transform, 50, 60, 40, 40);
            return Engine.MakePrefab(soldier);
        }

        /// <summary>
        /// Returns the line image built here rather than MakePrefab's result, so both commanders
        /// and WarsManager hold this same object.
        /// </summary>
        private static Image LineHelperPrefab()
        {
            Image line = Img("LineHelper", null, 0, 0, 200, 8);
            Ui("LineText", line.transform, 0, 20, 200, 30).AddComponent<TextMeshProUGUI>();
            Engine.MakePrefab(line.gameObject);
            return line;
        }

        /// <summary>
        /// The cloud layer over the map. Its canvas overrides sorting with order 1, and shadows are
        /// created before clouds so the clouds draw above them. The spawner gets prefabs, sprites,
        /// a pool of 40, score UI, sounds and the map buttons.
        /// </summary>
        private static void Clouds(Transform panel)
        {
            GameObject layer = Ui("Clouds", panel, 0, 0, 1920, 1080);
            Canvas overMap = layer.AddComponent<Canvas>();
            overMap.overrideSorting = true;
            overMap.sortingOrder = 1;
            CloudSpawner spawner = layer.AddComponent<CloudSpawner>();
            RectTransform shadows = (RectTransform)Ui("CloudShadows", layer.transform, 0, 0, 1920, 1080).transform;
            RectTransform clouds = (RectTransform)Ui("CloudLayer", layer.transform, 0, 0, 1920, 1080).transform;
            Set(spawner, "_cloudParent", clouds);
            Set(spawner, "_cloudShadowParent", shadows);
            Image cloud = Img("Cloud", null, 0, 0, 240, 140);
            Cloud tappable = cloud.gameObject.AddComponent<Cloud>();
            tappable.image = cloud;
            tappable.animator = Anim(cloud.gameObject);
            Set(spawner, "_cloudPrefab", Engine.MakePrefab(cloud.gameObject).GetComponent<Image>());
            Set(spawner, "_cloudShadowPrefab", Engine.MakePrefab(Img("CloudShadow", null, 0, 0, 240, 140).gameObject).GetComponent<Image>());
            Set(spawner, "_stormCloudPrefab", Engine.MakePrefab(Img("StormCloud", null, 0, 0, 240, 140).gameObject).GetComponent<Image>());
            Set(spawner, "_cloudSprites", Enumerable.Range(0, 3).Select(i => Sprite("Cloud" + i)).ToArray());
            Set(spawner, "_cloudSpritesShadows", Enumerable.Range(0, 3).Select(i => Sprite("CloudShadow" + i)).ToArray());
            Set(spawner, "_poolSize", 40);
            Transform data = Ui("ChaosData", layer.transform, 0, 400, 800, 200, false).transform;
            Set(spawner, "_chaosDataParentAnimator", Anim(data.gameObject));
            Set(spawner, "_scoreNumText", Text("CloudScoreNum", data, 200, 0, 100, 50));
            Set(spawner, "_scoreText", Text("CloudScore", data, 0, 0, 300, 50, "Score"));
            Slider timer = Ui("CloudTimer", data, 0, -50, 600, 20).AddComponent<Slider>();
            Anim(timer.gameObject);
            Set(spawner, "_timerSlider", timer);
            Set(spawner, "_scoreSlider", Ui("CloudScoreSlider", data, 0, -80, 600, 20).AddComponent<Slider>());
            // MapButtons must already exist, which holds because BuildWorld calls Clouds last.
            Set(spawner, "_buttons", panel.Find("MapButtons").gameObject);
            Transform counter = Ui("CloudCounter", layer.transform, 0, 480, 400, 60).transform;
            // Five dim counter icons from x -160 to 160, black at 30% alpha.
            Image[] icons = Images("CloudCounter", counter, 5, -160, 0, 80, 0, 50, 50);
            foreach (Image icon in icons) icon.color = new Color(0f, 0f, 0f, 0.3f);
            Set(spawner, "_cloudCounter", icons);
            Set(spawner, "_popSFX", Clips("Pop", 3));
            Set(spawner, "_dogCryingSFX", new AudioClip { name = "DogCrying" });
            Set(spawner, "_stampedeSFX", new AudioClip { name = "Stampede" });
        }
    }
}
