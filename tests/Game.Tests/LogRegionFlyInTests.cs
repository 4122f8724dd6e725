/*
 * Covers three pieces: the error log written while playing, the menu command that builds region
 * images from an atlas description, and a card fly-in animation. The log test plants an unreadable
 * save so loading fails. The region tests call the builder through the menu command and read the
 * resulting canvas. The animation test assembles a card with a shadow and a face by hand, points
 * the component at the card root, then samples its coroutine mid-flight and after the end.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LogRegionFlyInTests
    {
        [Fact]
        public void AnErrorWhilePlayingIsAppendedToTheErrorLogAndAWarningIsNot()
        {
            using Play play = new Play();
            Directory.CreateDirectory(Path.Combine(play.Folder, "SaveData"));
            // An unreadable save for the Logres map makes the load fail when the map is built.
            File.WriteAllText(Path.Combine(play.Folder, "SaveData", "Logres.sav"), "not a save");

            play.Do("swipe up", "wait 2", "menu RegionBuilder CreateMap");

            string log = File.ReadAllText(Path.Combine(play.Folder, "error_log.txt"));
            // Entries are separated by a blank line, so this checks that exactly one entry was
            // written.
            Assert.Single(log.Split("\n\n", System.StringSplitOptions.RemoveEmptyEntries));
            Assert.Contains("LOAD FAILED", log);
            Assert.Contains("SaveSystem.LoadPlayer", log);
            Assert.DoesNotContain("Orkney", log);
        }

        private static RegionFromAtlasBuilder Builder(Play play)
        {
            // The swipe up loads the map scene, and the builder component is found there.
            play.Do("swipe up", "wait 1");
            return Object.FindFirstObjectByType<RegionFromAtlasBuilder>();
        }

        private static string Regions(Play play) => play.Do("show RegionCanvas");

        [Fact]
        public void CreateMapPlacesARegionForEachSpriteTopToBottomAtItsNormalizedCentre()
        {
            using Play play = new Play();
            Builder(play);

            string shown = play.Do("menu RegionBuilder CreateMap", "show RegionCanvas");

            // Skip(1) drops the canvas's own line, and each child's name is the first word of its
            // line; the names must come out top to bottom.
            string[] regions = shown.Split('\n').Skip(1).Where(l => l.Length > 0).Select(l => l.Split(' ')[0]).ToArray();
            Assert.Equal(new[] { "Lothian", "Gore", "Sorestan", "Listeneise", "Benwick", "Carbonek" }, regions);
            // The positions are the normalized centres scaled to the canvas: Lothian's (960,
            // 950.40) is 0.5 and 0.88 of 1920 by 1080, and Carbonek's (384, 216) is 0.2 of each.
            Assert.Contains("Lothian (parent RegionCanvas) at (960.00, 950.40)", shown);
            Assert.Contains("Carbonek (parent RegionCanvas) at (384.00, 216.00)", shown);
            Assert.Contains("sprite Benwick", shown);
            Assert.Equal(new Vector2(150, 70), ((RectTransform)Example.Host.Find("Carbonek").transform).sizeDelta);
        }

        [Fact]
        public void CreateMapRefusesEmptyFieldsAJsonWithoutRegionsAndAnEmptySpriteFolder()
        {
            using Play play = new Play();
            RegionFromAtlasBuilder builder = Builder(play);
            string error = null;
            // Keeps the last error message logged, so each check reads the error from the call
            // just before it.
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error) error = message; };
            TextAsset json = builder.jsonAsset;

            builder.jsonAsset = null;
            play.Do("menu RegionBuilder CreateMap");
            // A missing JSON asset is reported by its field name.
            Assert.Contains("jsonAsset", error);

            // A JSON with an empty regions list is refused.
            builder.jsonAsset = new TextAsset("{\"regions\": []}");
            play.Do("menu RegionBuilder CreateMap");
            Assert.Contains("JSON", error);

            // The real JSON is put back so the sprite folder is the only thing wrong in the third
            // call.
            builder.jsonAsset = json;
            builder.spriteFolderPath = "NoSuchFolder";
            play.Do("menu RegionBuilder CreateMap");
            Assert.Contains("Resources/NoSuchFolder", error);

            // After the three refusals the canvas holds no regions, only its own line.
            Assert.Equal("RegionCanvas (parent -) at (960.00, 540.00)\n", Regions(play));
        }

        [Fact]
        public void PlayCardAnimationFliesTheCardInAnArcOntoItsTargetAnchors()
        {
            using Play play = new Play();
            RectTransform canvas = Example.SceneKit.Canvas("FlyInCanvas");
            // Builds a card root with Shadow as child 0 and Face as child 1, anchored at (0.1,
            // 0.1).
            GameObject card = Example.SceneKit.Ui("Card", canvas, 0, 0, 200, 300);
            Image shadow = Example.SceneKit.Img("Shadow", card.transform, 0, -25, 200, 300);
            Example.SceneKit.Img("Face", card.transform, 0, 0, 200, 300);
            RectTransform root = (RectTransform)card.transform;
            root.anchorMin = root.anchorMax = new Vector2(0.1f, 0.1f);
            TempMustBeDeleted flyIn = card.AddComponent<TempMustBeDeleted>();
            // The private _cardRoot is set directly so the animation moves this root.
            Example.SceneKit.Set(flyIn, "_cardRoot", root);

            flyIn.StartCoroutine(flyIn.PlayCardAnimation(new Vector2(0.5f, 0.4f), new Vector2(0.5f, 0.4f), 1f));
            play.Do("wait 0.3");
            Assert.True(root.anchorMin.y > 0.1f + (0.4f - 0.1f) * (root.anchorMin.x - 0.1f) / 0.4f, "the card rises above the straight path");
            // Mid-flight the shadow must be scaled up.
            Assert.True(shadow.transform.localScale.x > 1f);
            play.Do("wait 1");

            // After 1.3 s the card sits exactly on its anchors and the face has no tilt left. The
            // shadow must be back at scale 1, offset (0, -25) and alpha 0.35.
            Assert.Equal(new Vector2(0.5f, 0.4f), root.anchorMin);
            Assert.Equal(new Vector2(0.5f, 0.4f), root.anchorMax);
            Assert.Equal(Vector3.zero, root.GetChild(1).localEulerAngles);
            Assert.Equal(Vector3.one, shadow.transform.localScale);
            Assert.Equal(new Vector2(0f, -25f), ((RectTransform)shadow.transform).anchoredPosition);
            Assert.Equal(0.35f, shadow.color.a, 3);
        }
    }
}
