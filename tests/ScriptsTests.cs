/*
 * Unit tests for the item components (text, video, AR video, image button, OBJ model), the App
 * preference store, and the Utils and ZipFile helpers. SceneTests, the base of every test class
 * here, moves the data folder to a fresh temporary one per process. Before each test it empties
 * the scene, drops the cached preference and deletes the data folder, so no test sees another's
 * objects or files. Tests run one at a time, as the assembly attribute sets. Enabled attaches a
 * component the way the scene does: the object stays inactive until item and any other fields are
 * set.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in keeps one scene per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts on an empty scene; the data folder is a fresh one for the run.</summary>
public abstract class SceneTests
{
    static SceneTests()
    {
        // Runs once, before the first test of any derived class; the GUID keeps separate runs from
        // sharing a folder.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ar-tests-" + Guid.NewGuid().ToString("N"));
    }

    protected SceneTests()
    {
        // Loading a scene destroys the root objects left by the previous test.
        SceneManager.LoadScene("Test");
        ReloadPreference();
        // The cache is cleared before the folder is deleted, so the next read of the preference
        // finds no file.
        if (Directory.Exists(Application.persistentDataPath))
            Directory.Delete(Application.persistentDataPath, true);
    }

    // As at a restart: the preference is read again from its file.
    protected static void ReloadPreference()
    {
        // Reflection is needed because _preference is a private static field of App.
        typeof(App).GetField("_preference", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    protected static void Near(Vector3 expected, Vector3 actual)
    {
        // Vectors count as equal within a distance of 0.01, since the poses pass through float
        // arithmetic.
        Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + ", got " + actual);
    }

    protected static XYZ Xyz(double x, double y, double z)
    {
        return new XYZ { x = x, y = y, z = z };
    }

    // A component on an object, enabled once its item is set, as the scene enables it.
    protected static T Enabled<T>(GameObject go, Item item, Action<T> set = null) where T : MonoBehaviour
    {
        // The object is inactive while the component is added and its fields are set, so whatever
        // runs on enabling already sees item. SetActive(true) then enables it.
        go.SetActive(false);
        T component = go.AddComponent<T>();
        // Every component type used here needs a public field named item; otherwise GetField
        // returns null and this line throws.
        typeof(T).GetField("item").SetValue(component, item);
        if (set != null)
            set(component);
        go.SetActive(true);
        return component;
    }
}

public class ItemTests : SceneTests
{
    static Item Item(string type)
    {
        // Shared pose: position (100, 50, 0), no rotation, scale (70, 140, 35).
        return new Item { _id = "1", type = type, position = Xyz(100, 50, 0), rotation = Xyz(0, 0, 0), scale = Xyz(70, 140, 35) };
    }

    [Fact]
    public void ItemTextShowsItsContentAndLaysItOut()
    {
        var go = new GameObject("TextContent");
        go.AddComponent<TextMesh>();
        Item item = Item("text");
        item.content = "Hello";
        item.color = "#FF0000";
        Enabled<ItemText>(go, item);
        TextMesh text = go.GetComponent<TextMesh>();
        Assert.Equal("Hello", text.text);
        Assert.Equal(20, text.fontSize);
        Assert.Equal(new UnityEngine.Color(1, 0, 0, 1), text.color);
        // Position (100, 50, 0) becomes (-2, 1, 0): x and y are divided by 50 and x is negated.
        // Scale (70, 140, 35) becomes (1, 0.5, 2), which is (70, 35, 140) / 70. The text is turned
        // to (90, 180, 0).
        Near(new Vector3(-2, 1, 0), go.transform.localPosition);
        Near(new Vector3(90, 180, 0), go.transform.localEulerAngles);
        Near(new Vector3(1, 0.5f, 2), go.transform.localScale);
    }

    [Fact]
    public void ItemVideoNewTakesItsUrlPoseAndScale()
    {
        Utils.RES_SERVER = "http://127.0.0.1:1";
        // Three URL cases: an absolute url is kept as it is, a relative one is joined to from, and
        // with from empty it is joined to Utils.RES_SERVER.
        foreach (var c in new[] { Tuple.Create("https://v.example/a.mp4", "", "https://v.example/a.mp4"), Tuple.Create("/a.mp4", "http://f", "http://f/a.mp4"), Tuple.Create("/a.mp4", "", "http://127.0.0.1:1/a.mp4") })
        {
            var go = new GameObject("VideoNew");
            go.AddComponent<UnityEngine.Video.VideoPlayer>();
            Item item = Item("video");
            item.url = c.Item1;
            item.from = c.Item2;
            item.position = Xyz(50, 100, -50);
            item.scale = Xyz(10, 10, 10);
            Enabled<ItemVideoNew>(go, item);
            Assert.Equal(c.Item3, go.GetComponent<UnityEngine.Video.VideoPlayer>().url);
            // Position (50, 100, -50) gives (1, 2, 1), and a scale of 10 on each axis gives (0.8,
            // 0.8, 0.6).
            Near(new Vector3(1, 2, 1), go.transform.localPosition);
            Near(new Vector3(0, 180, 0), go.transform.localEulerAngles);
            Near(new Vector3(0.8f, 0.8f, 0.6f), go.transform.localScale);
        }
    }

    [Fact]
    public void ItemVideoScalesToAPortraitMarkerOpensWhenEnabledAndClosesWhenDisabled()
    {
        var target = new GameObject("ImageTarget");
        // A portrait marker, 1 wide and 2 high. With scale 10 the player's base factor comes out
        // at 1.6.
        target.AddComponent<EasyAR.MyImageTargetBehaviour>().Size = new Vector2(1, 2);
        var objects = new GameObject("Objects");
        objects.transform.SetParent(target.transform);
        var go = new GameObject("Video");
        go.transform.SetParent(objects.transform);
        go.AddComponent<EasyAR.VideoPlayerBehaviour>();
        Item item = Item("video");
        item.url = "http://v.example/a.mp4";
        item.scale = Xyz(10, 10, 10);
        Enabled<ItemVideo>(go, item);
        var player = go.GetComponent<EasyAR.VideoPlayerBehaviour>();
        Assert.Equal("http://v.example/a.mp4", player.Path);
        Assert.Equal(1.6f, player.VideoScaleFactorBase, 3);
        Assert.True(player.IsOpen);
        // Deactivating the target above disables the video, which closes the player.
        target.SetActive(false);
        Assert.False(player.IsOpen);
    }

    [Fact]
    public void ItemImageLoadsItsPictureAndATapOverAButtonOpensItsUrl()
    {
        string file = Path.Combine(Path.GetTempPath(), "ar-test-picture.png");
        using (var picture = new Bitmap(3, 2))
            picture.Save(file, ImageFormat.Png);
        new GameObject("Camera").AddComponent<Camera>();
        var go = new GameObject("ImageButton");
        go.AddComponent<Renderer>();
        go.AddComponent<UnityEngine.Collider>();
        Item item = Item("button");
        item.position = Xyz(0, 0, 250);
        item.scale = Xyz(70, 70, 70);
        // file and url are set while the object is inactive, so the picture is loaded from the 3
        // by 2 PNG on enabling. Position z 250 becomes 5.
        ItemImage image = Enabled<ItemImage>(go, item, i => { i.file = file; i.url = "tel://123"; });
        Assert.Equal(3, go.GetComponent<Renderer>().material.mainTexture.width);
        Near(new Vector3(0, 0, 5), go.transform.localPosition);

        var tap = new GameObject("Tap").AddComponent<TapHandler>();
        Application.openedURL = null;
        // A tap at the screen corner (0, 0) misses the box and opens nothing. A tap at the screen
        // centre casts along the camera's forward axis into the box at z 5 and opens the item's
        // url.
        tap.TapMe(new HedgehogTeam.EasyTouch.Gesture { position = new Vector2(0, 0) });
        Assert.Null(Application.openedURL);
        tap.TapMe(new HedgehogTeam.EasyTouch.Gesture { position = new Vector2(Screen.width / 2, Screen.height / 2) });
        Assert.Equal("tel://123", Application.openedURL);
    }

    [Fact]
    public void ItemModelObjReadsTheMeshAndSplitsAQuadIntoTriangles()
    {
        string file = Path.Combine(Path.GetTempPath(), "ar-test-quad.obj");
        // A quad with a comment line, a texture coordinate, and a face whose entries are
        // vertex/texture pairs counted from 1. The face 1 2 3 4 becomes triangles 0 1 2 and 0 2 3.
        File.WriteAllText(file, "# quad\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nvt 0 0\nf 1/1 2/1 3/1 4/1\n");
        var go = new GameObject("ModelOBJ");
        go.AddComponent<MeshFilter>();
        Item item = Item("model");
        Enabled<ItemModelOBJ>(go, item, m => m.file = file);
        Mesh mesh = go.GetComponent<MeshFilter>().mesh;
        Assert.Equal(4, mesh.vertices.Length);
        Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, mesh.triangles);
        Near(new Vector3(-2, 1, 0), go.transform.localPosition);
        // Same position mapping as the text, but a model keeps zero rotation.
        Near(Vector3.zero, go.transform.localEulerAngles);
    }
}

public class AppAndUtilsTests : SceneTests
{
    [Fact]
    public void AppKeepsAppsAndFlagsInItsPreferenceFile()
    {
        App.AddApp(new AppData { package = "p", update_at = "1" });
        // A second AddApp with the same package replaces the first: after rereading the file there
        // is one entry, with update_at 2.
        App.AddApp(new AppData { package = "p", update_at = "2" });
        App.SetFingerTips(false);
        App.SetIsFirstAR(false);
        ReloadPreference();
        Assert.Equal("2", App.FindApp("p").update_at);
        Assert.Single(App.preference.listApp);
        Assert.False(App.preference.fingerTips);
        Assert.False(App.preference.isFirstAR);
        // An unknown package gives null.
        Assert.Null(App.FindApp("unknown"));
    }

    [Fact]
    public void ConvertThreejsEulerToUnityTurnsAQuarterAboutYTheOtherWay()
    {
        // A turn of pi/2 about y in the three.js convention becomes 270 degrees about y.
        Near(new Vector3(0, 270, 0), Utils.ConvertThreejsEulerToUnity(new Vector3(0, (float)Math.PI / 2, 0)));
    }

    [Fact]
    public void GetKeyIsTheMd5OfTheGuidSaltAndPackageThenTheGuid()
    {
        // CreateMD5 gives uppercase hex, here for abc.
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Utils.CreateMD5("abc"));
        // GetKey uppercases the id and drops its dash, hashes id + YOUR_KEY_SALT + package, then
        // appends @ and the cleaned id.
        Assert.Equal(Utils.CreateMD5("AB12CDYOUR_KEY_SALTpkg") + "@AB12CD", Utils.GetKey("pkg", "ab12-cd"));
    }

    [Fact]
    public void GetDateFormatsADateAndKeepsWhatIsNone()
    {
        // A date-time is cut to year/month/day with slashes; text that does not parse comes back
        // unchanged.
        Assert.Equal("2020/01/02", Utils.getDate("2020-01-02T03:04:05"));
        Assert.Equal("soon", Utils.getDate("soon"));
    }

    [Fact]
    public void UnZipUnpacksAndSkipsAnEntryThatLeavesTheFolder()
    {
        var data = new MemoryStream();
        using (var zip = new ZipOutputStream(data))
        {
            foreach (string name in new[] { "a.txt", "sub/b.txt", "../evil.txt" })
            {
                zip.PutNextEntry(new ZipEntry(name));
                // Each entry holds the single byte 65, read back as A.
                zip.Write(new byte[] { 65 }, 0, 1);
            }
        }
        string dir = Path.Combine(Application.persistentDataPath, "zip", "inside");
        Directory.CreateDirectory(dir);
        // ToArray still works after the ZipOutputStream has closed the MemoryStream. The
        // ../evil.txt entry would land beside inside, so it is skipped.
        ZipFile.UnZip(dir, data.ToArray());
        Assert.Equal("A", File.ReadAllText(Path.Combine(dir, "a.txt")));
        Assert.True(File.Exists(Path.Combine(dir, "sub", "b.txt")));
        Assert.False(File.Exists(Path.Combine(dir, "..", "evil.txt")));
    }

    [Fact]
    public void DoManualAnimationCleanupLeavesNoClip()
    {
        var go = new GameObject("Model");
        var child = new GameObject("Part");
        child.transform.SetParent(go.transform);
        Animation animation = child.AddComponent<Animation>();
        animation.AddClip(new AnimationClip(), "a");
        animation.AddClip(new AnimationClip(), "b");
        // Clips on Animation components in child objects are removed as well.
        Utils.DoManualAnimationCleanup(go);
        Assert.Equal(0, animation.GetClipCount());
    }
}
