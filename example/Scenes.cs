using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using static Example.SceneKit;

namespace Example
{
    /// <summary>The build's scenes: 0 the main menu, then one map scene for each map card.</summary>
    public static class Scenes
    {
        public static readonly string[] MapNames = { "Logres", "Lyonesse" };

        public static void Register()
        {
            SceneManager.RegisterScene(0, "MainMenu", MainMenu);
            for (int i = 0; i < MapNames.Length; i++) SceneManager.RegisterScene(i + 1, MapNames[i], MapScene.Build);
        }

        private static void MainMenu()
        {
            if (Object.FindObjectsByType<ExceptionLogger>(FindObjectsInactive.Include).Length == 0) new GameObject("ExceptionLogger").AddComponent<ExceptionLogger>();
            new GameObject("GameManager").AddComponent<GameManager>();
            new GameObject("MainMenuManager").AddComponent<MainMenuManager>();
            new GameObject("EventSystem").AddComponent<EventSystem>();

            RectTransform canvas = Canvas("Canvas");
            GameObject cards = Ui("MapCards", canvas, 0, 0, 1920, 1080);
            Animator changing = Anim(cards);
            List<MapCardData> maps = new List<MapCardData>
            {
                MapCard("Logres", "The heartland of Britain. Camelot stands unfinished and the barons watch the young king."),
                MapCard("Lyonesse", "A coastal realm of fishermen and storms, half lost beneath the sea.")
            };
            var ex = Img("ExMapCard", cards.transform, -420, -40, 360, 540);
            var next = Img("NextMapCard", cards.transform, 420, -40, 360, 540);
            var temp = Img("TempMapCard", cards.transform, 840, -40, 360, 540);
            var selected = Img("SelectedMapCard", cards.transform, 0, 0, 420, 620);
            Anim(Text("PlayText", selected.transform, 0, -360, 400, 60, "Swipe up to play").gameObject);
            var mapName = Text("MapName", canvas, 0, 420, 800, 80);
            var introduction = Text("MapIntroduction", canvas, 0, -420, 1400, 120);
            MainMenuCardController controller = selected.gameObject.AddComponent<MainMenuCardController>();
            Set(controller, "_cardChangingAnimator", changing);
            Set(controller, "_introductionTextAnimator", Anim(introduction.gameObject));
            Set(controller, "_nameText", mapName);
            Set(controller, "_introductionText", introduction);
            Set(controller, "_exMapCardImage", ex);
            Set(controller, "_nextMapCardImage", next);
            Set(controller, "_tempMapCardImage", temp);
            Set(controller, "_mapCardDatas", maps);
        }

        private static MapCardData MapCard(string mapName, string introduction)
        {
            MapCardData data = Asset<MapCardData>(mapName);
            data.mapName = mapName;
            data.mapIntroduction = introduction;
            data.mapSprite = Sprite(mapName);
            return data;
        }
    }
}
