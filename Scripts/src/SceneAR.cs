/*
 * Runs an AR viewer for one downloaded app package, identified by the static package field. Start
 * looks up the cached app data, builds the UI, and then asks the server whether the package
 * changed. If the server's update_at differs from the cached one, QueryApp rebuilds a URL queue
 * and DownLoadToLocal drains it one file per coroutine, filling the progress bar. initAR is always
 * the final step, whether the refresh succeeds or fails. initAR creates one tracked image target
 * per page, with item prefabs under each target's "Objects" child. Pin mode stops tracking and
 * lets the menu buttons rotate and zoom pinTarget.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

public class SceneAR : MonoBehaviour
{
    //全局变量
    public static string package = null;
    //局部变量
    AppData appData;
    /// <summary>
    /// Prefabs loaded from Resources in initAR; they stay null until the update check finishes.
    /// </summary>
    GameObject prefabImageTarget;
    //type: video
    GameObject prefabVideo;
    GameObject prefabVideoNew;
    GameObject prefabVideoSideBySide;
    GameObject prefabVideoTopBottom;
    //type: model
    GameObject prefabModelOBJ;
    //type: image
    GameObject prefabImage;
    //type: text
    GameObject prefabText;
    //type: button
    GameObject prefabButton;
    //app
    GameObject imageTracker;
    /// <summary>
    /// UI objects resolved by name in initUI; initUI must run before Update, RotateButton or any
    /// handler touches them.
    /// </summary>
    GameObject canvas;
    GameObject normalMenu;
    GameObject controlMenu;
    GameObject Scanning;
    GameObject FingerTips;
    GameObject popupWindow;
    GameObject updateTips;
    /// <summary>
    /// Records which menu is showing, so HideMenu can hide and restore the right one.
    /// </summary>
    bool isNormalMenu = true;
    CaptureAndSave snapShot;
    /// <summary>
    /// Static, so other scripts can read the pin state; set in the ButtonPin and ButtonUnPin cases.
    /// </summary>
    public static bool isPin;
    /// <summary>
    /// Target whose "Objects" child is rotated and zoomed in pin mode; this class only ever clears
    /// it, and each use is guarded by a null check.
    /// </summary>
    public static GameObject pinTarget;
    /// <summary>
    /// -1 means no rotation, 0 means the left button is held (positive spin), 1 means the right
    /// button is held (negative spin); set by OnButtonDown and OnButtonUp.
    /// </summary>
    int rotate = -1;
    /// <summary>
    /// Zoom factor per press: a scale of 1 becomes 1.25 and then 1.5625, and zoom out divides by
    /// the same factor.
    /// </summary>
    float zoomStep = 1.25f;
    Slider progressBar;
    /// <summary>
    /// Progress points per downloaded file, out of 100; with 3 URLs each file adds 33.
    /// </summary>
    int average;
    /// <summary>
    /// Running progress total; it is forced to 100 when the last URL finishes, so integer division
    /// leaves no gap.
    /// </summary>
    int count;
    DeviceOrientation orientation = DeviceOrientation.Portrait;
    /// <summary>
    /// Becomes false on the first bad path or failed download; after that, DownLoadToLocal stops
    /// downloading and keeps the old app data.
    /// </summary>
    bool isSucceed = true;
    /// <summary>
    /// Server response from QueryApp; DownLoadToLocal reads its package name and stores its data
    /// once every file is downloaded.
    /// </summary>
    Result result = new Result();
    /// <summary>
    /// Download queue; DownLoadToLocal always takes element 0 and removes it after each attempt.
    /// </summary>
    List<string> listUrls = new List<string>();
    /// <summary>
    /// Every object instantiated in initAR, destroyed in OnDestroy.
    /// </summary>
    List<GameObject> releaseQueue = new List<GameObject>();
    List<GameObject> listGameObject = new List<GameObject>();
    void Start()
    {
        //禁止休眠
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // If no cached app matches package, the scene returns to the menu and no UI or AR setup
        // runs.
        appData = App.FindApp(package);

        if (appData == null)
        {
            StartCoroutine(App.LoadScene("Scene_Menu"));
            return;
        }
        // Always starts unpinned, because isPin is static and would otherwise carry its value over
        // from an earlier visit to this scene.
        isPin = false;
        snapShot = FindObjectOfType<CaptureAndSave>();
        initUI();
        //检查更新
        StartCoroutine(CheckUpdate());
    }
    void Update()
    {
        // Counter-rotates the menu icons to match device orientation; for face-up, face-down or
        // unknown, the last angle set is kept.
        if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
        {
            RotateButton(-90);
        }
        else if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
        {
            RotateButton(90);
        }
        else if (Input.deviceOrientation == DeviceOrientation.Portrait)

        {
            RotateButton(0);
        }
        else if (Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
        {
            RotateButton(180);
        }
        // While a rotate button is held, the pinned content turns 15 degrees per second about its
        // local Z axis; at 60 fps that is 0.25 degrees per frame.
        if (rotate == 0 && pinTarget != null)
        {
            Transform objects = pinTarget.transform.Find("Objects");
            if (objects != null)
            {
                objects.Rotate(0, 0, Time.deltaTime * 15, Space.Self);
            }

        }
        else if (rotate == 1 && pinTarget != null)
        {
            Transform objects = pinTarget.transform.Find("Objects");
            if (objects != null)
            {
                objects.Rotate(0, 0, -Time.deltaTime * 15, Space.Self);
            }

        }
    }
    /// <summary>
    /// Decides whether to refresh the package. A network error, a failed or unparsable response, or
    /// an unchanged update_at all go straight to initAR with the cached data.
    /// </summary>
    IEnumerator CheckUpdate()
    {
        string url = string.Format(Utils.API_SERVER + "/checkAppByPackage?package={0}", package);
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.Send();
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log(www.error);
                initAR();
            }
            else
            {
                Result result = (Result)IOHelper.DeserializeObject<Result>(www.downloadHandler.text);
                if (result != null && result.success == true)
                {
                    // A change in update_at, in either direction, starts a full re-query; the
                    // progress bar in updateTips becomes visible while files download.
                    if (result.data.update_at != appData.update_at)
                    {
                        updateTips.SetActive(true);
                        StartCoroutine(QueryApp(null));
                    }
                    else
                    {
                        initAR();
                    }
                }
                else
                {
                    initAR();
                }
            }

        }


    }
    /// <summary>
    /// Fetches the full app description and queues every file it needs. The callback runs once the
    /// request ends, before DownLoadToLocal finishes; CheckUpdate passes null.
    /// </summary>
    IEnumerator QueryApp(System.Action callback)
    {
        // The key is built from the package and a fresh GUID, so it differs on each request.
        string url = string.Format(Utils.API_SERVER + "/getApp?package={0}&key={1}", package, Utils.GetKey(package, System.Guid.NewGuid().ToString()));
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.Send();
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log(www.error);
                initAR();
            }
            else
            {
                result = (Result)IOHelper.DeserializeObject<Result>(www.downloadHandler.text);
                if (result != null && result.success == true)
                {
                    // The queue is rebuilt from scratch: the icon first, then each page image
                    // followed by that page's item files.
                    listUrls.Clear();
                    AddUrls(result.data.icon);
                    for (int i = 0; i < result.data.pages.Count; i++)
                    {
                        AddUrls(result.data.pages[i].path);
                        for (int j = 0; j < result.data.pages[i].items.Count; j++)
                        {
                            if (result.data.pages[i].items[j].type == "button")
                            {
                                // Button scales are divided by 5 on the stored data itself, so a
                                // scale of (1,1,1) becomes (0.2,0.2,0.2) in the appData later
                                // saved by App.AddApp.
                                result.data.pages[i].items[j].scale.x = result.data.pages[i].items[j].scale.x / 5;
                                result.data.pages[i].items[j].scale.y = result.data.pages[i].items[j].scale.y / 5;
                                result.data.pages[i].items[j].scale.z = result.data.pages[i].items[j].scale.z / 5;
                            }
                            // Items with an empty url, zip and buttonBgImg add nothing. All three
                            // fields, and from, are read with .Length and must not be null.
                            if (result.data.pages[i].items[j].url.Length > 0 || result.data.pages[i].items[j].zip.Length > 0 || result.data.pages[i].items[j].buttonBgImg.Length > 0)
                            {
                                if (result.data.pages[i].items[j].type == "model")
                                {
                                    if (result.data.pages[i].items[j].from.Length > 0)
                                    {
                                        AddUrls(result.data.pages[i].items[j].from + result.data.pages[i].items[j].zip);
                                    }
                                    else
                                    {
                                        AddUrls(result.data.pages[i].items[j].zip);
                                    }

                                }
                                else if (result.data.pages[i].items[j].type == "button")
                                {
                                    if (result.data.pages[i].items[j].from.Length > 0)
                                    {
                                        AddUrls(result.data.pages[i].items[j].from + result.data.pages[i].items[j].buttonBgImg);
                                    }
                                    else
                                    {
                                        AddUrls(result.data.pages[i].items[j].buttonBgImg);
                                    }
                                }
                                else if (result.data.pages[i].items[j].type != "video")
                                {
                                    if (result.data.pages[i].items[j].from.Length > 0)
                                    {
                                        AddUrls(result.data.pages[i].items[j].from + result.data.pages[i].items[j].url);
                                    }
                                    else
                                    {
                                        AddUrls(result.data.pages[i].items[j].url);
                                    }
                                }
                            }

                        }
                    }
                    // An empty queue gives 100 to avoid dividing by zero; otherwise 100 / count,
                    // so 3 files give 33.
                    if (listUrls.Count <= 0)
                    {
                        average = 100;
                    }
                    else
                    {
                        average = 100 / listUrls.Count;
                    }
                    // The download chain runs independently of this coroutine and ends in initAR.
                    StartCoroutine(DownLoadToLocal());
                }
                else
                {
                    initAR();
                }
            }
        }
        if (callback != null)
        {
            callback();
        }
    }
    /// <summary>
    /// Ignores null and empty strings, so the queue holds only real paths.
    /// </summary>
    void AddUrls(string url)
    {
        if (url != null && url.Length > 0)
        {
            listUrls.Add(url);
        }
    }
    /// <summary>
    /// Handles the head of listUrls, then starts itself again for the rest. When the queue is empty
    /// it saves result.data as the app and calls initAR. After a failure it calls initAR at once,
    /// keeps the previous appData, and leaves the remaining URLs unfetched.
    /// </summary>
    IEnumerator DownLoadToLocal()
    {
        if (listUrls.Count <= 0 || isSucceed == false)
        {
            if (isSucceed == true)
            {
                App.AddApp(result.data);
                appData = result.data;
            }
            initAR();
        }
        else
        {
            bool fileExist = false;
            // All files for the package go flat into DATA_DIR/package/; initAR later rebuilds the
            // same paths from the last URL segment.
            string path = Utils.DATA_DIR + "/" + result.data.package + "/";
            string url = null;
            // Absolute URLs are used as given; relative ones are appended to RES_SERVER.
            if (listUrls[0].Contains("http://") || listUrls[0].Contains("https://"))
            {
                url = listUrls[0];
            }
            else
            {
                url = Utils.RES_SERVER + listUrls[0];
            }
            // The file name is everything after the last '/', so "res/p/scene.zip" gives
            // "scene.zip".
            string file_name = url.Substring(url.LastIndexOf('/') + 1);
            // A zip's target is a folder named without its extension, for example "scene.zip"
            // becomes path + "scene"; other files target path + file name.
            string target = file_name.Contains(".zip") ? path + file_name.Remove(file_name.LastIndexOf(".")) : path + file_name;
            // Both the package folder and the target must resolve under their parent, so a name
            // such as ".." or a package with "../" marks the whole refresh as failed.
            bool validTarget = IsInsideFolder(Utils.DATA_DIR, path) && IsInsideFolder(path, target);
            if (validTarget == false)
            {
                Debug.Log("Invalid file path : " + url);
                isSucceed = false;
            }
            else
            {
                IOHelper.CreateDirectory(path);
                // Anything already on disk is skipped: a zip counts as present when its folder
                // exists, any other file when the file exists. Changed content under an unchanged
                // name is not fetched again.
                if (file_name.Contains(".zip"))
                {
                    string dir = path + file_name.Remove(file_name.LastIndexOf("."));
                    if (IOHelper.IsDirectoryExists(dir))
                    {
                        fileExist = true;
                    }
                }
                else
                {
                    if (IOHelper.IsFileExists(path + file_name))
                    {
                        fileExist = true;
                    }
                }
            }
            if (validTarget == true && fileExist == false)
            {
                WWW www = new WWW(url);
                yield return www;
                // A null or empty error counts as success; zips are extracted into their folder,
                // and other files are written byte for byte.
                if (www.error == null || www.error.Length == 0)
                {
                    if (file_name.Contains(".zip"))
                    {
                        string dir = path + file_name.Remove(file_name.LastIndexOf("."));
                        IOHelper.CreateDirectory(dir);
                        ZipFile.UnZip(dir, www.bytes);
                    }
                    else
                    {
                        FileStream fs = File.Create(path + file_name);
                        fs.Write(www.bytes, 0, www.bytes.Length);
                        fs.Close();
                    }
                }
                else
                {
                    Debug.Log(www.error + " : " + url);
                    isSucceed = false;
                }
                www.Dispose();
                www = null;
            }
            // Progress only advances on success; for 3 files the bar shows 0.33, then 0.66, then
            // 1.0 when the last one is handled.
            if (isSucceed == true)
            {
                if (listUrls.Count == 1)
                {
                    count = 100;
                }
                else
                {
                    count += average;
                }
                progressBar.value = (float)count / 100;
            }
            // Removal comes before the recursive call, so each URL is attempted exactly once, even
            // when it fails.
            listUrls.RemoveAt(0);
            StartCoroutine(DownLoadToLocal());
        }
    }
    /// <summary>
    /// Compares fully resolved paths by ordinal prefix; the trailing separator means base "/d/pkg"
    /// matches "/d/pkg/x" but not "/d/pkg2/x".
    /// </summary>
    private static bool IsInsideFolder(string baseDir, string candidate)
    {
        // Both kinds of slash are trimmed before the platform separator is added, so "a/" and "a"
        // give the same root.
        string root = Path.GetFullPath(baseDir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(candidate);
        return full.StartsWith(root, System.StringComparison.Ordinal);
    }
    //rotate
    void RotateButton(float zDegree)
    {
        // Sets absolute world rotation about Z on each button every frame, so the icons stay
        // upright while the canvas stays fixed, for example -90 for LandscapeLeft.
        normalMenu.transform.Find("ButtonBack").eulerAngles = new Vector3(0, 0, zDegree);
        normalMenu.transform.Find("ButtonHelp").eulerAngles = new Vector3(0, 0, zDegree);
        normalMenu.transform.Find("ButtonPin").eulerAngles = new Vector3(0, 0, zDegree);
        normalMenu.transform.Find("ButtonCapture").eulerAngles = new Vector3(0, 0, zDegree);
        controlMenu.transform.Find("ButtonBack").eulerAngles = new Vector3(0, 0, zDegree);
        controlMenu.transform.Find("ButtonUnPin").eulerAngles = new Vector3(0, 0, zDegree);
        controlMenu.transform.Find("ButtonCapture").eulerAngles = new Vector3(0, 0, zDegree);
        controlMenu.transform.Find("ButtonZoomIn").eulerAngles = new Vector3(0, 0, zDegree);
        controlMenu.transform.Find("ButtonZoomOut").eulerAngles = new Vector3(0, 0, zDegree);
        controlMenu.transform.Find("ButtonLeft").eulerAngles = new Vector3(0, 0, zDegree);
        controlMenu.transform.Find("ButtonRight").eulerAngles = new Vector3(0, 0, zDegree);
        controlMenu.transform.Find("ButtonLeft").eulerAngles = new Vector3(0, 0, zDegree);
        controlMenu.transform.Find("ButtonRight").eulerAngles = new Vector3(0, 0, zDegree);
    }
    /// <summary>
    /// Finds the canvas children by fixed names and routes their events to the three handlers; each
    /// name must exist or Find returns null and the call throws.
    /// </summary>
    void initUI()
    {
        canvas = GameObject.Find("Canvas");
        imageTracker = GameObject.Find("AR/ImageTracker");
        normalMenu = canvas.transform.Find("NormalMenu").gameObject;
        controlMenu = canvas.transform.Find("ControlMenu").gameObject;
        Scanning = canvas.transform.Find("Scanning").gameObject;
        FingerTips = canvas.transform.Find("FingerTips").gameObject;
        updateTips = canvas.transform.Find("UpdateTips").gameObject;
        progressBar = updateTips.transform.Find("ProgressBar").gameObject.GetComponent<Slider>();
        progressBar.value = 0;
        UIEventListener.Get(FingerTips.transform.Find("TipsBackground").gameObject).onClick = OnButtonClick;
        UIEventListener.Get(normalMenu.transform.Find("ButtonBack").gameObject).onClick = OnButtonClick;
        UIEventListener.Get(normalMenu.transform.Find("ButtonHelp").gameObject).onClick = OnButtonClick;
        UIEventListener.Get(normalMenu.transform.Find("ButtonPin").gameObject).onClick = OnButtonClick;
        UIEventListener.Get(normalMenu.transform.Find("ButtonCapture").gameObject).onClick = OnButtonClick;
        UIEventListener.Get(controlMenu.transform.Find("ButtonBack").gameObject).onClick = OnButtonClick;
        UIEventListener.Get(controlMenu.transform.Find("ButtonUnPin").gameObject).onClick = OnButtonClick;
        UIEventListener.Get(controlMenu.transform.Find("ButtonCapture").gameObject).onClick = OnButtonClick;
        UIEventListener.Get(controlMenu.transform.Find("ButtonZoomIn").gameObject).onClick = OnButtonClick;
        UIEventListener.Get(controlMenu.transform.Find("ButtonZoomOut").gameObject).onClick = OnButtonClick;
        // The left and right buttons use press and release instead of click, so rotation lasts as
        // long as the button is held.
        UIEventListener.Get(controlMenu.transform.Find("ButtonLeft").gameObject).onDown = OnButtonDown;
        UIEventListener.Get(controlMenu.transform.Find("ButtonRight").gameObject).onDown = OnButtonDown;
        UIEventListener.Get(controlMenu.transform.Find("ButtonLeft").gameObject).onUp = OnButtonUp;
        UIEventListener.Get(controlMenu.transform.Find("ButtonRight").gameObject).onUp = OnButtonUp;
        SetNormalMenu(true);
        ShowTips(false);
        // The first-run hint popup is shown until its button clears isFirstAR.
        if (App.preference.isFirstAR)
        {
            showPopupWindow("提示", "您可以点击上方的<?>号按钮，获取与本应用相关的识别图片");
        }
    }
    /// <summary>
    /// Shows or hides the "Scanning" overlay; initAR and unpinning turn it on, initUI turns it off.
    /// </summary>
    public void ShowTips(bool on)
    {
        if (on == true)
        {
            Scanning.SetActive(true);
        }
        else
        {
            Scanning.SetActive(false);
        }
    }
    /// <summary>
    /// Dispatches on the clicked object's name, so buttons that share a name in different menus run
    /// the same case.
    /// </summary>
    void OnButtonClick(GameObject go)
    {
        switch (go.name)
        {
            case "ButtonBack":
                {
                    StartCoroutine(App.LoadScene("Scene_Menu"));
                    break;
                }
            case "ButtonHelp":
                {
                    Application.OpenURL("https://www.solberel.com/gallery/?package=" + package);
                    break;
                }
            case "ButtonPin":
                {

                    // The finger-gesture hint appears on each pin until TipsBackground is clicked,
                    // which clears the preference.
                    if (App.preference.fingerTips == true)
                    {
                        FingerTips.SetActive(true);
                    }
                    // Clearing pinTarget and stopping the tracker freeze the scene for pin mode;
                    // the control menu replaces the normal one.
                    pinTarget = null;
                    isPin = true;
                    imageTracker.GetComponent<EasyAR.ImageTrackerBehaviour>().StopTrack();
                    SetNormalMenu(false);
                    break;
                }
            case "ButtonUnPin":
                {
                    // Hides the pinned target, turns off its gesture components, and resets
                    // "Objects" to identity position, scale and rotation, so the next pin starts
                    // untransformed.
                    if (pinTarget != null)
                    {
                        pinTarget.SetActive(false);
                        pinTarget.transform.Find("Objects").GetComponent<HedgehogTeam.EasyTouch.QuickPinch>().enabled = false;
                        pinTarget.transform.Find("Objects").GetComponent<HedgehogTeam.EasyTouch.QuickTwist>().enabled = false;
                        pinTarget.transform.Find("Objects").GetComponent<HedgehogTeam.EasyTouch.QuickDrag>().enabled = false;
                        pinTarget.transform.Find("Objects").GetComponent<TwoDragMe>().enabled = false;
                        pinTarget.transform.Find("Objects").transform.localPosition = Vector3.zero;
                        pinTarget.transform.Find("Objects").transform.localScale = Vector3.one;
                        pinTarget.transform.Find("Objects").transform.localEulerAngles = Vector3.zero;
                    }
                    ShowTips(true);
                    isPin = false;
                    // Tracking resumes and the scanning overlay returns, mirroring the ButtonPin
                    // case.
                    imageTracker.GetComponent<EasyAR.ImageTrackerBehaviour>().StartTrack();
                    SetNormalMenu(true);
                    break;
                }
            case "ButtonCapture":
                {
                    // Hides whichever menu is active around the capture call and then shows the
                    // same menu again.
                    HideMenu(true);
                    snapShot.CaptureAndSaveToAlbum();
                    HideMenu(false);
                    break;
                }
            case "TipsBackground":
                {
                    App.SetFingerTips(false);
                    FingerTips.SetActive(false);
                    break;
                }
            // This is the popup's right button, wired in showPopupWindow; it closes the popup and
            // stores that the hint was seen. controlMenu's ButtonRight has no click listener.
            case "ButtonRight":
                {
                    popupWindow.SetActive(false);
                    App.SetIsFirstAR(false);
                    break;
                }
            // Zoom scales the pinned content's "Objects" child by one step, up or down.
            case "ButtonZoomIn":
            case "ButtonZoomOut":
                {
                    if (pinTarget != null)
                    {
                        Transform objects = pinTarget.transform.Find("Objects");
                        // Scaling is multiplicative, so a zoom in followed by a zoom out returns
                        // to the earlier scale, apart from float rounding.
                        objects.localScale = go.name == "ButtonZoomIn" ? objects.localScale * zoomStep : objects.localScale / zoomStep;
                    }
                    break;
                }
            default: break;
        }
    }
    /// <summary>
    /// Pressing left or right selects the spin direction that Update applies to pinTarget.
    /// </summary>
    void OnButtonDown(GameObject go)
    {
        switch (go.name)
        {
            case "ButtonLeft":
                {
                    rotate = 0;
                    break;
                }
            case "ButtonRight":
                {
                    rotate = 1;
                    break;
                }
        }

    }
    /// <summary>
    /// Releasing either button stops the spin by going back to -1.
    /// </summary>
    void OnButtonUp(GameObject go)
    {
        switch (go.name)
        {
            case "ButtonLeft":
                {
                    rotate = -1;
                    break;
                }
            case "ButtonRight":
                {
                    rotate = -1;
                    break;
                }
        }

    }
    /// <summary>
    /// Exactly one of the two menus is active, and isNormalMenu records which one for HideMenu.
    /// </summary>
    void SetNormalMenu(bool on)
    {
        if (on == true)
        {
            isNormalMenu = true;
            normalMenu.SetActive(true);
            controlMenu.SetActive(false);
        }
        else
        {
            isNormalMenu = false;
            normalMenu.SetActive(false);
            controlMenu.SetActive(true);
        }
    }
    /// <summary>
    /// Builds the AR content from appData. It loads the prefabs, binds one image target per page to
    /// the tracker, attaches item objects under each target's "Objects" child, and queues
    /// everything for OnDestroy.
    /// </summary>
    void initAR()
    {
        updateTips.SetActive(false);
        prefabImageTarget = (GameObject)Resources.Load("Prefabs/ImageTarget");
        prefabVideo = (GameObject)Resources.Load("Prefabs/Items/Video");
        prefabVideoNew = (GameObject)Resources.Load("Prefabs/Items/VideoNew");
        prefabVideoSideBySide = (GameObject)Resources.Load("Prefabs/Items/VideoSideBySide");
        prefabVideoTopBottom = (GameObject)Resources.Load("Prefabs/Items/VideoTopBottom");
        prefabModelOBJ = (GameObject)Resources.Load("Prefabs/Items/ModelOBJ");
        prefabImage = (GameObject)Resources.Load("Prefabs/Items/Image");
        prefabText = (GameObject)Resources.Load("Prefabs/Items/Text");
        prefabButton = (GameObject)Resources.Load("Prefabs/Items/Button");
        // Files are looked up by the last URL segment in the package folder, matching where
        // DownLoadToLocal saved them.
        string dir = Utils.DATA_DIR + "/" + appData.package + "/";
        for (int j = 0; j < appData.pages.Count; j++)
        {
            Page page = appData.pages[j];
            // Each page becomes one tracked image; its Path points at the downloaded page image,
            // and Storage App marks it as a local file.
            GameObject target = GameObject.Instantiate(prefabImageTarget);
            releaseQueue.Add(target);
            EasyAR.MyImageTargetBehaviour imageTargetBehaviour = target.GetComponent<EasyAR.MyImageTargetBehaviour>();
            string name = page.path.Substring(page.path.LastIndexOf('/') + 1);
            imageTargetBehaviour.Path = dir + name;
            imageTargetBehaviour.Name = page.name;
            imageTargetBehaviour.Storage = EasyAR.StorageType.App;
            imageTargetBehaviour.Bind(imageTracker.GetComponent<EasyAR.ImageTrackerBehaviour>());
            for (int k = 0; k < page.items.Count; k++)
            {
                Item item = page.items[k];
                //VIDEO
                if (item.type == "video")
                {
                    GameObject go = null;
                    // videoType 1 selects side-by-side and 2 selects top-bottom; any other value
                    // uses the default video prefab. All three prefabs must carry ItemVideoNew.
                    if (item.videoType == 1)
                    {
                        go = GameObject.Instantiate(prefabVideoSideBySide);
                    }
                    else if (item.videoType == 2)
                    {
                        go = GameObject.Instantiate(prefabVideoTopBottom);
                    }
                    else
                    {
                        go = GameObject.Instantiate(prefabVideoNew);
                    }
                    releaseQueue.Add(go);
                    go.transform.GetComponent<ItemVideoNew>().item = item;
                    go.transform.SetParent(target.transform.Find("Objects"));
                }
                //MODEL OBJ
                else if (item.type == "model")
                {
                    // A model is read from inside its unpacked folder, with or without a "from"
                    // prefix. The folder is named after the zip without its extension, and the
                    // file after the url's last segment, for example "a/m.zip" and "x/m.obj"
                    // give "m/m.obj". The zip must contain both a '/' and a '.' for these
                    // substrings to be valid.
                    string file = dir + item.zip.Substring(item.zip.LastIndexOf("/") + 1, item.zip.LastIndexOf(".") - item.zip.LastIndexOf("/") - 1) + "/" + item.url.Substring(item.url.LastIndexOf('/') + 1);
                    GameObject go = GameObject.Instantiate(prefabModelOBJ);
                    releaseQueue.Add(go);
                    ItemModelOBJ model = go.transform.GetComponent<ItemModelOBJ>();
                    model.item = item;
                    model.file = file;
                    go.transform.SetParent(target.transform.Find("Objects"));
                    // Position and scale are reset after parenting so the item starts at the
                    // target's origin with unit scale.
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localScale = Vector3.one;
                }
                else if (item.type == "image")
                {
                    string file = dir + item.url.Substring(item.url.LastIndexOf('/') + 1);
                    GameObject go = GameObject.Instantiate(prefabImage);
                    releaseQueue.Add(go);
                    ItemImage itemImage = go.transform.Find("ImageContent").GetComponent<ItemImage>();
                    itemImage.item = item;
                    itemImage.file = file;
                    go.transform.SetParent(target.transform.Find("Objects"));
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localScale = Vector3.one;
                }
                else if (item.type == "button")
                {
                    // The button background is read from the package folder using the last segment
                    // of buttonBgImg.
                    string file = dir + item.buttonBgImg.Substring(item.buttonBgImg.LastIndexOf('/') + 1);
                    GameObject go = GameObject.Instantiate(prefabButton);
                    releaseQueue.Add(go);
                    string url = string.Empty;
                    if (item.buttonType == "tel")
                    {
                        url = "tel://" + item.buttonContent;
                    }
                    else
                    {
                        if (item.buttonContent.Contains("http://") || item.buttonContent.Contains("https://"))
                        {
                            url = item.buttonContent;
                        }
                        else
                        {
                            url = "http://" + item.buttonContent;
                        }

                    }
                    GameObject imageContent = go.transform.Find("ImageButton").gameObject;
                    imageContent.GetComponent<ItemImage>().item = item;
                    imageContent.GetComponent<ItemImage>().file = file;
                    imageContent.GetComponent<ItemImage>().url = url;
                    GameObject textContent = go.transform.Find("TextContent").gameObject;
                    // The button's label reuses ItemText by writing buttonText and a fixed size of
                    // 65 into the shared Item.
                    item.content = item.buttonText;
                    item.fontSize = 65;
                    textContent.GetComponent<ItemText>().item = item;
                    go.transform.SetParent(target.transform.Find("Objects"));
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localScale = Vector3.one;
                }
                else if (item.type == "text")
                {
                    GameObject go = GameObject.Instantiate(prefabText);
                    releaseQueue.Add(go);
                    go.transform.Find("TextContent").GetComponent<ItemText>().item = item;
                    go.transform.SetParent(target.transform.Find("Objects"));
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localScale = Vector3.one;
                }
            }
            // Targets go under the canvas's parent, not the canvas, and are placed at its local
            // origin.
            target.transform.SetParent(canvas.transform.parent);
            target.transform.localPosition = Vector3.zero;
        }
        // Once content is built, the scanning overlay tells the user to aim at an image.
        ShowTips(true);
    }
    /// <summary>
    /// Restores the system sleep setting and tears down the AR content, then unloads unused assets
    /// and forces a garbage collection.
    /// </summary>
    void OnDestroy()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        prefabImageTarget = null; prefabVideo = null; prefabVideoSideBySide = null; prefabModelOBJ = null; prefabImage = null; prefabText = null;
        prefabButton = null;
        // For each object from initAR, the objects in listGameObject have their texture, material,
        // renderer and shared mesh destroyed, then are destroyed themselves; the list is cleared
        // before the queued object is destroyed.
        for (int i = 0; i < releaseQueue.Count; i++)
        {
            GameObject go = releaseQueue[i];
            for (int j = 0; j < listGameObject.Count; j++)
            {
                GameObject go1 = listGameObject[j];
                Renderer renderer = go1.transform.GetComponent<Renderer>();
                if (renderer != null)
                {
                    Texture texture = renderer.material.mainTexture;
                    if (texture != null)
                    {
                        Destroy(texture);
                    }
                    Destroy(renderer.material);
                    Destroy(renderer);
                }
                MeshFilter meshFilter = go1.transform.GetComponent<MeshFilter>();
                if (meshFilter != null)
                {
                    Mesh mesh = meshFilter.sharedMesh;
                    if (mesh != null)
                    {
                        Destroy(mesh);
                    }
                }
            }
            for (int j = 0; j < listGameObject.Count; j++)
            {
                GameObject go1 = listGameObject[j];
                Destroy(go1);
                go1 = null;
            }
            listGameObject.Clear();
            Destroy(go);
            go = null;
        }
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
    void Exit()
    {
        StartCoroutine(App.LoadScene("Scene_Menu"));
    }
    /// <summary>
    /// Subscriptions to the static capture events are paired with removal in OnDisable, so the
    /// static delegates do not keep calling a disabled or destroyed instance.
    /// </summary>
    void OnEnable()
    {
        CaptureAndSaveEventListener.onError += OnError;
        CaptureAndSaveEventListener.onSuccess += OnSuccess;
    }
    void OnDisable()
    {
        CaptureAndSaveEventListener.onError -= OnError;
        CaptureAndSaveEventListener.onSuccess -= OnSuccess;
    }
    void OnError(string error)
    {
    }
    void OnSuccess(string msg)
    {
    }
    /// <summary>
    /// Uses isNormalMenu to touch only the active menu, so the inactive one stays hidden when the
    /// menus are restored.
    /// </summary>
    void HideMenu(bool hide)
    {
        if (hide == true)
        {
            if (isNormalMenu == true)
            {
                normalMenu.SetActive(false);
            }
            else
            {
                controlMenu.SetActive(false);
            }
        }
        else
        {
            if (isNormalMenu == true)
            {
                normalMenu.SetActive(true);
            }
            else
            {
                controlMenu.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Creates a one-button popup under the canvas: the left button is hidden, and the right one is
    /// routed to OnButtonClick's "ButtonRight" case. popupWindow keeps the latest instance so that
    /// case can hide it.
    /// </summary>
    void showPopupWindow(string titleText, string contentText)
    {
        popupWindow = GameObject.Instantiate(App.prefabPopupWindowOne);
        GameObject title = popupWindow.transform.Find("Title").gameObject;
        GameObject content = popupWindow.transform.Find("Content").gameObject;
        GameObject btnLeft = popupWindow.transform.Find("ButtonLeft").gameObject;
        GameObject btnRight = popupWindow.transform.Find("ButtonRight").gameObject;
        UIEventListener.Get(btnRight).onClick = OnButtonClick;
        title.GetComponent<Text>().text = titleText;
        content.GetComponent<Text>().text = contentText;
        btnRight.transform.Find("Text").GetComponent<Text>().text = "我知道了";
        btnLeft.SetActive(false);
        popupWindow.transform.SetParent(canvas.transform);
        popupWindow.transform.localScale = Vector3.one;
        popupWindow.transform.localPosition = Vector3.zero;
    }
}
