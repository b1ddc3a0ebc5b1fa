/*
 * Drives the AR scene end to end. Stored puts an app into the preference, which the scene falls
 * back on. OnServer writes the app's JSON and resource files into a temporary folder that
 * Servers.Program.App serves on port 18090. Start builds the scene through Host.Build and runs one
 * 0.02 s frame. Host.Run commands then act as camera and user: see names the page in view, click,
 * down and up press buttons by path, frames advances time, and orient turns the device. Assertions
 * read objects by path, files under Utils.DATA_DIR, and the preference as reread after
 * ReloadPreference.
 */
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The AR scene as the host example builds and drives it, against the app server stand-in.</summary>
public class SceneARTests : SceneTests
{
    /// <summary>
    /// Nothing is expected to listen on port 1, so every request to ServerDown fails.
    /// </summary>
    const string Server = "http://127.0.0.1:18090", ServerDown = "http://127.0.0.1:1";
    /// <summary>
    /// A new folder for each run, named from a 32-digit GUID. It is made before the server field
    /// below starts serving it, since static fields initialise in order.
    /// </summary>
    static readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ar-server-" + System.Guid.NewGuid().ToString("N"))).FullName;
    static readonly System.Net.HttpListener server = Servers.Program.App(18090, folder);

    static Item Text(string id)
    {
        return new Item { _id = id, type = "text", content = id, position = Xyz(0, 0, 0), rotation = Xyz(0, 0, 0), scale = Xyz(70, 70, 70) };
    }

    static AppData Stored(string package, params string[] pages)
    {
        var app = new AppData { package = package, update_at = "1" };
        // Each page gets a picture path under /files and one text item named after the page.
        // update_at stays 1, below the 2 the server copies in these tests carry.
        foreach (string page in pages)
            app.pages.Add(new Page { name = page, path = "/files/" + page + ".jpg", items = { Text(page) } });
        App.AddApp(app);
        return app;
    }

    static void OnServer(AppData app, params string[] files)
    {
        // The server-side app is package.json. Each listed file holds only the word picture, not
        // image data.
        File.WriteAllText(Path.Combine(folder, app.package + ".json"), JsonConvert.SerializeObject(app));
        Directory.CreateDirectory(Path.Combine(folder, "files"));
        foreach (string file in files)
            File.WriteAllText(Path.Combine(folder, "files", file), "picture");
    }

    static void Start(string package, string serverBase)
    {
        Host.Build(package, serverBase);
        // One frame after building, so the scene has acted on the package before the test inspects
        // it.
        Engine.Frame(0.02f);
    }

    static GameObject[] Targets()
    {
        // One target object per page; the tests take the order of the root objects as page order.
        return SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.GetComponent<EasyAR.MyImageTargetBehaviour>() != null).ToArray();
    }

    static GameObject Find(string path)
    {
        return GameObject.Find(path);
    }

    [Fact]
    public void APackageNotStoredGoesBackToTheMenu()
    {
        Start("unknown", Server);
        // A package with no stored app sends the scene back to Scene_Menu.
        Assert.Equal("Scene_Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void AnUpdateDownloadsEveryResourceStoresTheAppAndBuildsItsPages()
    {
        Stored("update");
        var app = new AppData { package = "update", update_at = "2", icon = "/files/icon.png" };
        // page1 holds a text and two models from the same zip: m1 names the server in from, m2
        // does not.
        app.pages.Add(new Page { name = "page1", path = "/files/page1.jpg", items = { Text("t1"), new Item { _id = "m1", type = "model", from = Server, zip = "/files/model.zip", url = "/x/model.obj", position = Xyz(0, 0, 0), rotation = Xyz(0, 0, 0), scale = Xyz(1, 1, 1) } } });
        app.pages[0].items.Add(new Item { _id = "m2", type = "model", zip = "/files/model.zip", url = "/x/model.obj", position = Xyz(0, 0, 0), rotation = Xyz(0, 0, 0), scale = Xyz(1, 1, 1) });
        app.pages.Add(new Page { name = "page2", path = "/files/page2.jpg", items = { new Item { _id = "i1", type = "image", url = "/files/pic.png", position = Xyz(0, 0, 0), rotation = Xyz(0, 0, 0), scale = Xyz(70, 70, 70) } } });
        OnServer(app, "icon.png", "page1.jpg", "page2.jpg", "pic.png");
        using (var zip = new ZipOutputStream(File.Create(Path.Combine(folder, "files", "model.zip"))))
        {
            zip.PutNextEntry(new ZipEntry("model.obj"));
            // A single triangle: three vertices and one face.
            byte[] obj = System.Text.Encoding.ASCII.GetBytes("v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
            zip.Write(obj, 0, obj.Length);
        }

        Start("update", Server);

        string dir = Path.Combine(Utils.DATA_DIR, "update");
        // Every resource lands in the package folder: the icon, both page pictures, the image, and
        // the model unpacked from its zip into model/.
        foreach (string file in new[] { "icon.png", "page1.jpg", "page2.jpg", "pic.png", "model/model.obj" })
            Assert.True(File.Exists(Path.Combine(dir, file)), file);
        // The update tips' progress bar ends full.
        Assert.Equal(1f, Find("Canvas").transform.Find("UpdateTips/ProgressBar").GetComponent<UnityEngine.UI.Slider>().value);
        ReloadPreference();
        Assert.Equal("2", App.FindApp("update").update_at);
        // Objects holds one child per item: three on page1, one on page2.
        Assert.Equal(new[] { 3, 1 }, Targets().Select(t => t.transform.Find("Objects").childCount));
        Host.Run("see page1");
        // Only active meshes are counted, so the page is seen first. Both models, with and without
        // from, carry the triangle's 3 vertices.
        Assert.Equal(new[] { 3, 3 }, Targets()[0].GetComponentsInChildren<MeshFilter>(false).Select(m => m.mesh.vertices.Length));
    }

    [Fact]
    public void WithTheServerDownThePagesAreBuiltFromTheStoredApp()
    {
        Stored("down", "page1", "page2");
        Start("down", ServerDown);
        // The fetch from port 1 fails, yet both stored pages are built as targets.
        Assert.Equal(2, Targets().Length);
    }

    [Fact]
    public void AResourceNamedOutsideThePackageFolderFailsTheUpdate()
    {
        Stored("outside", "page1");
        // The icon path /files/.. resolves outside the package folder. The whole update is
        // dropped, so update_at stays 1 and only the stored page is built.
        OnServer(new AppData { package = "outside", update_at = "2", icon = "/files/.." });
        Start("outside", Server);
        ReloadPreference();
        Assert.Equal("1", App.FindApp("outside").update_at);
        Assert.Single(Targets());
    }

    [Fact]
    public void APageSeenLostPinnedTurnedZoomedAndUnpinned()
    {
        Stored("pin", "page1");
        Start("pin", ServerDown);
        GameObject target = Targets()[0];
        Transform objects = target.transform.Find("Objects");
        Host.Run("see page1");
        Assert.True(target.activeSelf);
        Assert.Null(Find("Canvas/Scanning"));
        // see with no page name loses the page: the target is hidden and the Scanning hint comes
        // back.
        Host.Run("see");
        Assert.False(target.activeSelf);
        Assert.NotNull(Find("Canvas/Scanning"));

        Host.Run("see page1");
        // Pinning keeps the target shown, records it in SceneAR.pinTarget, enables pinch on
        // Objects and shows the control menu.
        Host.Run("click Canvas/NormalMenu/ButtonPin");
        Assert.True(target.activeSelf);
        Assert.Same(target, SceneAR.pinTarget);
        Assert.True(objects.GetComponent<HedgehogTeam.EasyTouch.QuickPinch>().enabled);
        Assert.NotNull(Find("Canvas/ControlMenu"));

        // ButtonLeft is held through 10 frames of 0.1 s, then released for 10 more; Objects ends
        // turned 15.3 degrees about z.
        Host.Run("down Canvas/ControlMenu/ButtonLeft");
        Host.Run("frames 10 0.1");
        Host.Run("up Canvas/ControlMenu/ButtonLeft");
        Host.Run("frames 10 0.1");
        Near(new Vector3(0, 0, 15.3f), objects.localEulerAngles);
        Host.Run("click Canvas/ControlMenu/ButtonZoomIn");
        Assert.True(objects.localScale.x > 1.1f);
        // Zoom out undoes one zoom in, bringing the scale back to 1.
        Host.Run("click Canvas/ControlMenu/ButtonZoomOut");
        Near(Vector3.one, objects.localScale);

        // The target is moved before unpinning. Afterwards it is hidden, and the rotation and
        // local position of Objects are back at zero.
        target.transform.position = new Vector3(1, 2, 3);
        Host.Run("click Canvas/ControlMenu/ButtonUnPin");
        Assert.False(target.activeSelf);
        Near(Vector3.zero, objects.localEulerAngles);
        Near(Vector3.zero, objects.localPosition);
        Assert.NotNull(Find("Canvas/NormalMenu"));
        // Once unpinned, seeing the page shows the target again.
        Host.Run("see page1");
        Assert.True(target.activeSelf);
    }

    [Fact]
    public void MenuButtonsHintsCaptureAndOrientation()
    {
        Stored("menu", "page1");
        Start("menu", ServerDown);
        // Closes the popup that is open once the scene has started.
        Host.Run("click Canvas/PopupWindowOne(Clone)/ButtonRight");
        Assert.Null(Find("Canvas/PopupWindowOne(Clone)"));
        Host.Run("click Canvas/NormalMenu/ButtonHelp");
        // The help URL carries the package in its query.
        Assert.EndsWith("?package=menu", Application.openedURL);
        Host.Run("click Canvas/NormalMenu/ButtonPin");
        // Pinning shows the finger tips, and tapping their background closes them. After this, the
        // reread preference has both isFirstAR and fingerTips false.
        Host.Run("click Canvas/FingerTips/TipsBackground");
        Assert.Null(Find("Canvas/FingerTips"));
        ReloadPreference();
        Assert.False(App.preference.isFirstAR);
        Assert.False(App.preference.fingerTips);

        Host.Run("click Canvas/ControlMenu/ButtonCapture");
        // Capture saves exactly one picture into Album under the data folder, and the control menu
        // stays open.
        Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Album")));
        Assert.NotNull(Find("Canvas/ControlMenu"));
        Host.Run("orient LandscapeLeft");
        // In LandscapeLeft the back button turns to 270 degrees about z. Portrait is set again
        // before leaving.
        Near(new Vector3(0, 0, 270), Find("Canvas/ControlMenu/ButtonBack").transform.eulerAngles);
        Host.Run("orient Portrait");
        Host.Run("click Canvas/ControlMenu/ButtonBack");
        // Back from the control menu returns to Scene_Menu.
        Assert.Equal("Scene_Menu", SceneManager.GetActiveScene().name);
    }
}
