/*
 * Runs the snapshot screen. It wires the size buttons to SnapshotWidget, asks for storage
 * permission before showing the widget, captures the photo, writes it as a PNG, opens the share
 * prompt and then handles sharing results. When the widget reports a shot, a coroutine on the
 * widget fires OnSnapshotReady to hide the side buttons, waits for the end of a frame, reads
 * pixels, saves the file and fires OnSnapshotComplete, which restores the buttons and sends a
 * statistics event. Small and medium shots crop the visible screen to the widget frame, while
 * large shots pan a second camera across the cafe and stitch the strips together. _lastSavePath
 * links each capture to the share handlers.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using CatCafe.CameraControl;
using CatCafe.UI;
using CatCafe.Enums;
using CatCafe.Managers;
using Zenject;
using System.Collections.Generic;
using Runaway.Extensions;
using Newtonsoft.Json;
using Runaway.Extensions.Social;
using CatCafe.Instances;
using System.Collections;
using System.Linq;

namespace CatCafe.SnapshotSharing
{
    public class SnapshotUIBehaviour : UIBehaviour
    {
        /// <summary>
        /// fullCafe is true only after the stitched large capture.
        /// </summary>
        public delegate void OnSnapshotCompleteHandler(bool fullCafe);
        public delegate void OnSnapshotReadyHandler();
        private SnapshotWidget _snapshotWidget;

        private string PERMISSION_DENIED_TITLE;
        private string PERMISSION_DENIED_BODY;
        private string PERMISSION_DENIED_PERMANENTLY_BODY;
        
        /// <summary>
        /// Alpha set on a size button's image to mark it as not selected.
        /// </summary>
        private readonly float _inactiveButtonAlpha = 0.65f;

        private Transform _uiButtons;
        private bool _buttonsShowing = true;

        private SnapshotCameraSizeButton _smallCameraButton;
        private Image _smallCameraImage;
        private SnapshotCameraSizeButton _mediumCameraButton;
        private Image _mediumCameraImage;
        private SnapshotCameraSizeButton _largeCameraButton;
        private Image _largeCameraImage;
        private Texture2D _photo;
        /// <summary>
        /// Path of the latest PNG, set when a capture is saved and read later by the share
        /// handlers.
        /// </summary>
        private string _lastSavePath;
        /// <summary>
        /// Camera half-extents recomputed for each large capture and passed to the bounds clamps.
        /// </summary>
        private Vector2 _cameraSize;

        public OnSnapshotReadyHandler OnSnapshotReady;
        public OnSnapshotCompleteHandler OnSnapshotComplete;

        private AudioManager _audioManager;
        private StatisticsManager _statsManager;
        private WorldManager _worldManager;
        private ModalDialogueManager _modalDialogueManager;
        private ExpansionManager _expansionManager;
        private CameraBounds _cameraBounds;
        private LocalizationManager _localizationManager;
        private TimeManager _timeManager;
        private DataManager _dataManager;
        private InventoryManager _inventoryManager;
        private PermissionManager _permissionManager;
        private ShareIncentiveManager _shareIncentiveManager;

        [Inject]
        private void Initialize(
            AudioManager audioManager, 
            StatisticsManager statsManager,
            WorldManager worldManager,
            ModalDialogueManager modalDialogueManager,
            ExpansionManager expansionManager,
            CameraBounds cameraBounds,
            LocalizationManager localizationManager,
            TimeManager timeManager,
            DataManager dataManager,
            InventoryManager inventoryManager,
            PermissionManager permissionManager,
            ShareIncentiveManager shareIncentiveManager)
        {
            _audioManager = audioManager;
            _statsManager = statsManager;
            _worldManager = worldManager;
            _modalDialogueManager = modalDialogueManager;
            _expansionManager = expansionManager;
            _cameraBounds = cameraBounds;
            _localizationManager = localizationManager;
            _dataManager = dataManager;
            _timeManager = timeManager;
            _inventoryManager = inventoryManager;
            _permissionManager = permissionManager;
            _shareIncentiveManager = shareIncentiveManager;
        }

        private void Awake()
        {
            GetReferences();
            _snapshotWidget.SetupWithManager(this);
            _snapshotWidget.OnSnapshotTaken += OnSnapshotTakenHandler;
            
            // Both events are invoked without a null check, so these subscriptions must exist
            // before any capture starts.
            OnSnapshotReady += HandleOnSnapshotReady;
            OnSnapshotComplete += HandleOnSnapshotComplete;
        }

        private void HandleOnSnapshotReady()
        {
            // Hiding the side buttons keeps them out of the pixels read at the end of the frame.
            _uiButtons.gameObject.SetActive(false);
        }
        
        private void HandleOnSnapshotComplete(bool fullCafe)
        {
            _uiButtons.gameObject.SetActive(true);
            
            Dictionary<string, string> eventParams = new Dictionary<string, string>();
            if (fullCafe)
            {
                eventParams["FULL_CAFE_STATUS"] = "true";
            }
            else
            {
                // Records which cats and customers lie inside the widget frame; keys are hash
                // codes, so two entries with the same hash keep only the later one.
                List<SnapshotContentInstance> instancesInShot = GetItemInstancesInShot(GetCameraWorldRect());
                foreach (SnapshotContentInstance instanceTakenInSnapshot in instancesInShot)
                {
                    eventParams[instanceTakenInSnapshot.GetHashCode().ToString()] = JsonConvert.SerializeObject(instanceTakenInSnapshot);
                }
            }
            _audioManager.PlaySFX(AudioEvent.CameraWhirr);
            _statsManager.SendEvent(TrackedEvent.TakeSnapshot, eventParams);
            _snapshotWidget.HandleSnapshotComplete(fullCafe);
        }

        private void Start()
        {
            HandleSetCameraSizeMedium();
            // The widget is shown only once storage permission is granted; otherwise the dialogue
            // strings are loaded first so the request callback can use them.
            if (_permissionManager.IsStoragePermissionGranted())
            {
                _snapshotWidget.gameObject.SetActive(true);
            }
            else
            {
                PERMISSION_DENIED_TITLE = _localizationManager.GetString("PERMISSION_DENIED_TITLE");
                PERMISSION_DENIED_BODY = _localizationManager.GetString("PERMISSION_DENIED_BODY");
                PERMISSION_DENIED_PERMANENTLY_BODY = _localizationManager.GetString("PERMISSION_DENIED_PERMANENTLY_BODY");
                _permissionManager.RequestStoragePermission(StoragePermissionRequestHandler);
            }
        }

        void GetReferences()
        {
            _uiButtons = transform.SearchForNamedChild("SideButtons");
            _snapshotWidget = transform.SearchForNamedChild<SnapshotWidget>("SnapshotWidget");

            _smallCameraButton = transform.SearchForNamedChild<SnapshotCameraSizeButton>("SmallCameraButton", true);
            _smallCameraImage = _smallCameraButton.transform.GetComponentInChildren<Image>();
            _smallCameraButton.OnSnapshotCameraSizeButtonPressed += HandleSetCameraSizeSmall;
            
            _mediumCameraButton = transform.SearchForNamedChild<SnapshotCameraSizeButton>("MediumCameraButton", true);
            _mediumCameraImage = _mediumCameraButton.transform.GetComponentInChildren<Image>();
            _mediumCameraButton.OnSnapshotCameraSizeButtonPressed += HandleSetCameraSizeMedium;
            
            _largeCameraButton = transform.SearchForNamedChild<SnapshotCameraSizeButton>("LargeCameraButton", true);
            _largeCameraImage = _largeCameraButton.transform.GetComponentInChildren<Image>();
            _largeCameraButton.OnSnapshotCameraSizeButtonPressed += HandleSetCameraSizeLarge;
        }

        private void HandleSetCameraSizeSmall()
        {
            _snapshotWidget.SetToCameraSize(SnapshotCameraSize.Small);
            _mediumCameraImage.SetAlpha(_inactiveButtonAlpha);
        }

        private void HandleSetCameraSizeMedium()
        {
            _snapshotWidget.SetToCameraSize(SnapshotCameraSize.Medium);
            _smallCameraImage.SetAlpha(_inactiveButtonAlpha);
        }

        private void HandleSetCameraSizeLarge()
        {
            _snapshotWidget.SetToCameraSize(SnapshotCameraSize.Large);
        }

        private void StoragePermissionRequestHandler(PermissionStatus permissionStatus)
        {
            // Granted shows the widget; both denial states show a dialogue whose accept opens the
            // system settings, and any other status does nothing.
            switch (permissionStatus)
            {
                case PermissionStatus.Granted:
                    Debug.Log("Storage permission granted");
                    _snapshotWidget.gameObject.SetActive(true);
                    break;
                
                case PermissionStatus.Denied:
                {
                    Debug.Log("Storage permission denied");
                    _modalDialogueManager.CreateNotificationDialogue(PERMISSION_DENIED_TITLE, PERMISSION_DENIED_BODY, true, (accepted) =>
                    {
                        if (accepted) { _permissionManager.OpenSettings(); }
                    }, "");
                    break;
                }
                
                case PermissionStatus.PermanentlyDenied:
                {
                    Debug.Log("Storage permission permanently denied");
                    _modalDialogueManager.CreateNotificationDialogue(PERMISSION_DENIED_TITLE, PERMISSION_DENIED_PERMANENTLY_BODY, true, (accepted) =>
                    {
                        if (accepted) { _permissionManager.OpenSettings(); }
                    }, "");
                    break;
                }
            }
        }
        
        public void OnSnapshotTakenHandler(SnapshotWidget widget)
        {
            _audioManager.PlaySFX(AudioEvent.CameraSnap);
            // Clearing the active render target makes the later ReadPixels read from the screen.
            RenderTexture.active = null;
            // Large shots use the scene object named SnapshotCamera for the stitched capture;
            // other sizes read from the main camera.
            if (widget.CurrentSize == SnapshotCameraSize.Large)
            {
                Camera snapshotCamera = GameObject.Find("SnapshotCamera").GetComponent<Camera>();
                // The coroutine runs on the widget, so it stops if the widget's object is
                // deactivated or destroyed.
                widget.StartCoroutine(WaitForFrameToTakeFullCafePhoto(snapshotCamera));
            }
            else
            {
                widget.StartCoroutine(WaitForFrameToTakePhoto(Camera.main));
            }
        }
        
        private List<SnapshotContentInstance> GetItemInstancesInShot(Rect cameraRect)
        {
            List<CatInstance> allCatsInWorld = _worldManager.GetAllCats().Where(i => i.IsInWorld).ToList();
            List<CustomerInstance> customersInWorld = _worldManager.GetAllCustomersInWorld();
            
            List<SnapshotContentInstance> result = new List<SnapshotContentInstance>();
            foreach (CatInstance cat in allCatsInWorld)
            {
                // Cats are tested at a point half a unit above their position, customers at one
                // unit above.
                if (cameraRect.Contains(cat.Behaviour.transform.position + (Vector3.up / 2)))
                {
                    result.Add(new SnapshotContentInstance(cat));
                }
            }
            
            foreach (CustomerInstance customer in customersInWorld)
            {
                if (cameraRect.Contains(customer.Behaviour.transform.position + Vector3.up))
                {
                    result.Add(new SnapshotContentInstance(customer));
                }
            }

            return result;
        }
        
        /// <summary>
        /// Fires OnSnapshotReady, then waits one frame and the end of the next, so the hidden
        /// buttons are already gone from the image being read.
        /// </summary>
        private IEnumerator WaitForFrameToTakePhoto(Camera snapshotCamera)
        {
            OnSnapshotReady.Invoke();
            yield return null;
            yield return new WaitForEndOfFrame();
            
            // The size is read after the waits, so a change made during them is the one captured.
            SnapshotCameraSize cameraSizeToCapture = _snapshotWidget.CurrentSize;
            
            snapshotCamera.Render();
            
            RectTransform rect = _snapshotWidget.RootRect;
            Rect posInCanvas = rect.rect;
            Vector2 posInWorld = rect.anchoredPosition;
            float rectHalfWidth = posInCanvas.width / 2f;
            float rectHalfHeight = posInCanvas.height / 2f;
            Vector2 pivotOffset = new Vector2(-rectHalfWidth, -rectHalfHeight);
            // With anchoredPosition (0, 0), a 400 by 300 rect, scale factor 2 and a 1080 by 1920
            // screen, the offset (-200, -150) scales to (-400, -300), and adding the centre (540,
            // 960) gives (140, 660), the frame's bottom-left pixel.
            Vector2 cropPoint = (posInWorld + pivotOffset) * _snapshotWidget.ParentCanvas.scaleFactor;
            Vector2 screenCenter = new Vector2(Screen.width / 2, Screen.height / 2);
            cropPoint += screenCenter;
            
            Vector2 cropSize = GetPixelDimensionsForCameraSize(cameraSizeToCapture) * _snapshotWidget.ParentCanvas.scaleFactor;
            _photo = new Texture2D((int)cropSize.x, (int)cropSize.y, TextureFormat.RGB24, false);
            // ReadPixels copies that screen region into the texture at (0, 0), and Apply uploads
            // it.
            _photo.ReadPixels(new Rect(cropPoint.x, cropPoint.y, cropSize.x, cropSize.y), 0, 0);
            _photo.Apply();

            byte[] bytes = _photo.EncodeToPNG();
            // Only the PNG bytes are kept; the texture is destroyed right after encoding.
            Destroy(_photo);

            // GetImageLocation returns a path with no extension, so every capture writes the same
            // MyCatCafe.png under persistentDataPath and replaces the previous one.
            _lastSavePath = GetImageLocation() + ".png";
            File.WriteAllBytes(_lastSavePath, bytes);

            _modalDialogueManager.CreateSnapshotSharePrompt(_lastSavePath, cameraSizeToCapture);
            RenderTexture.active = null;
            
            // One more frame passes before completion restores the buttons.
            yield return null;
            OnSnapshotComplete.Invoke(false);
        }

        
        private IEnumerator WaitForFrameToTakeFullCafePhoto(Camera snapshotCamera)
        {
            OnSnapshotReady.Invoke();
            yield return null;
            yield return new WaitForEndOfFrame();
            
            SnapshotCameraSize cameraSizeToCapture = _snapshotWidget.CurrentSize;
            Camera mainCamera = Camera.main;
            // The main camera is switched off while the snapshot camera renders the strips, and
            // both are switched back after the loop.
            mainCamera.enabled = false;
            snapshotCamera.enabled = true;
            // Matching orthographic sizes keeps the world scale equal between the two cameras.
            snapshotCamera.orthographicSize = mainCamera.orthographicSize;
            float camH = mainCamera.orthographicSize;
            float camAspectRatio = (float) Screen.width / (float) Screen.height;
            float camWidth = camH * camAspectRatio;
            _cameraSize = new Vector2(camWidth, camH);

            // World x of the snapshot camera's right screen edge, used as its half-width; this
            // equals the half-width when the camera is centred at x 0, where the coroutine puts it
            // back at the end.
            Vector3 snapshotCameraHalfExtents = snapshotCamera.ScreenToWorldPoint(new Vector3(snapshotCamera.pixelWidth, 0,0));
            float halfExtentX = snapshotCameraHalfExtents.x;
            
            // Each strip moves one full view width, so the strips sit edge to edge.
            float jumpToDistance = halfExtentX * 2;
            int totalIterations = 0;
            float currentIteration = 0;
            // For example, with a jump of 10 and a clamp that caps x at 25, the loop passes 0, 10
            // and 20 and stops at 30, giving 3 counts plus 1, so 4 strips are taken at x 0, 10, 20
            // and 30.
            while (currentIteration < _cameraBounds.GetClosestInBoundsPoint(new Vector2(currentIteration + jumpToDistance, 0), _cameraSize).x)
            {
                currentIteration += jumpToDistance;
                totalIterations++;
            }
            totalIterations++;
            
            Texture2D[] rtList = new Texture2D[totalIterations];
            Vector3 camPos = new Vector3(0f, 0f, -10f); 

            for (int i = 0; i < totalIterations; i++)
            {
                if(i > 0)
                {
                    camPos.x += jumpToDistance;
                }

                snapshotCamera.transform.position = camPos;
                
                snapshotCamera.Render();
            
                // Each strip texture takes the captured size's pixel dimensions, read from the
                // bottom-left of the screen.
                Vector2 dims = GetPixelDimensionsForCameraSize(cameraSizeToCapture);
                rtList[i] = new Texture2D((int)dims.x, (int)dims.y, TextureFormat.RGB24, false);  
                rtList[i].ReadPixels(new Rect(0, 0, dims.x, dims.y), 0, 0);
                rtList[i].Apply();
            }
                
            mainCamera.enabled = true;
            snapshotCamera.enabled = false;
            
            // Passed while the camera still sits at the last strip position, which
            // MergeTexturesIntoOne uses to find how much of the final strip to keep.
            MergeTexturesIntoOne(rtList, snapshotCamera, snapshotCameraHalfExtents.x);

            for (int i = 0; i < rtList.Length; i++)
            {
                Destroy(rtList[i]);
            }
            
            // The merged PNG was already written at this location inside MergeTexturesIntoOne,
            // before the share prompt opens.
            _lastSavePath = GetImageLocation() + ".png";
            _modalDialogueManager.CreateSnapshotSharePrompt(_lastSavePath, cameraSizeToCapture);

            RenderTexture.active = null;
            yield return null;
            OnSnapshotComplete.Invoke(true);
            
            // Recentres the snapshot camera for the next capture; this runs after completion has
            // fired.
            snapshotCamera.transform.position = new Vector3(0f, 0f, -10f);
        }


        private void MergeTexturesIntoOne(Texture2D[] texture2Ds, Camera finalCam, float camHalfExtents)
        {
            int width = Screen.width;
            int widthAfterMerge = Screen.width * texture2Ds.Length;
            int height = Screen.height;
            
            // Clamps the last strip's centre into the bounds and adds the half-width to get the
            // cafe's right edge in world units; its screen x is the number of columns kept from
            // the last strip.
            float closestPoint = _cameraBounds.GetClosestInBoundsPoint(new Vector2(finalCam.transform.position.x, 0f), _cameraSize).x;
            closestPoint += camHalfExtents;
            Vector3 worldToScreenPoint = finalCam.WorldToScreenPoint(new Vector3(closestPoint, 0, 0));
            int lastTextureResolutionOffset = (int)worldToScreenPoint.x;
            // With three strips on a 1000-pixel-wide screen and the edge at screen x 400, the
            // width is 3000 - (1000 - 400) = 2400.
            widthAfterMerge -= Screen.width - lastTextureResolutionOffset;

            // The bottom tenth of each strip is skipped: rows are read from ySkipOffset upward, so
            // an 800-pixel height reads rows 80 to 799 and the photo is 720 tall.
            int ySkipOffset = (int)(height * 0.1f);
            height -= ySkipOffset;
            _photo = new Texture2D(widthAfterMerge, height, TextureFormat.RGB24, false);

            // Min covers the case where the whole photo is narrower than one screen.
            int firstWidth = Mathf.Min(width, widthAfterMerge);
            Color[] pixels = texture2Ds[0].GetPixels(0,ySkipOffset,firstWidth,height);
            _photo.SetPixels(0,0,firstWidth,height,pixels);

            for (int i = 1; i < texture2Ds.Length; i++)
            {
                // Strip i lands at i screen widths; middle strips are copied whole and the last
                // only up to the edge offset.
                int pixelOffset = width * i;
                if (i < texture2Ds.Length - 1)
                {
                    pixels = texture2Ds[i].GetPixels(0,ySkipOffset,width,height);
                    _photo.SetPixels(pixelOffset,0,width,height,pixels);
                }
                else
                {
                    pixels = texture2Ds[i].GetPixels(0,ySkipOffset,lastTextureResolutionOffset,height);
                    _photo.SetPixels(pixelOffset,0,lastTextureResolutionOffset,height,pixels);
                }
            }
            _photo.Apply();

            byte[] bytes = _photo.EncodeToPNG();
            Destroy(_photo);

            // Writes to the same path that the coroutine then stores in _lastSavePath.
            string imageFileName = GetImageLocation();
            File.WriteAllBytes($"{imageFileName}.png", bytes);
            
        }

        private string GetImageLocation()
        {
            string folderPath = Path.GetFullPath(Path.Combine(Application.persistentDataPath,"MyCatCafe"));
            return folderPath;
        }
        
        private Rect GetCameraWorldRect()
        {
            // GetWorldCorners fills bottom-left first and top-right third, so corners 0 and 2 span
            // the widget frame in world space for the containment tests in GetItemInstancesInShot.
            RectTransform rect = _snapshotWidget.RootRect;
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            Rect cropPoint = Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
            return cropPoint;
        }

        public void FacebookShareHandler()
        {
            Debug.Log("FB SHARE");
        }

        public void TwitterShareHandler()
        {
            // The path is copied before the prompt closes and is handed to ShareProvider with a
            // completion callback.
            string savePath = _lastSavePath;
            _modalDialogueManager.CloseModalDialogue(true);
            ShareProvider.ShareLocalImage(SharePlatform.Twitter, savePath, "Image.png", "http://onelink.to/obdevik", "#obdevik", HandleOnShareComplete);
        }
        
        private void HandleOnShareComplete(ShareResult result, string message)
        {
            // Success shows the success dialogue, granting the share incentive first when it is
            // active, and sends a statistics event; cancel shows nothing; any other result shows
            // the failure dialogue.
            switch (result)
            {
                case ShareResult.Success:
                {
                    if (_shareIncentiveManager.IsSharingIncentiveActive())
                    {
                        _shareIncentiveManager.GiveSnapshotIncentive();
                        string title = _localizationManager.GetString("SNAPSHOT_SHARE_SUCCESS_TITLE");
                        // The incentive reward fills the placeholder in the localized description.
                        string body = string.Format(_localizationManager.GetString("INCENTIVISED_SHARE_FEEDBACK_DESCRIPTION"), _shareIncentiveManager.GetIncentivisedShareReward());
                        _modalDialogueManager.CreateNotificationDialogue(title, body, false, null, "");    
                    }
                    else
                    {
                        _modalDialogueManager.CreateNotificationDialogue(_localizationManager.GetString("SNAPSHOT_SHARE_SUCCESS_TITLE"), _localizationManager.GetString("SNAPSHOT_SHARE_SUCCESS_DESCRIPTION"), false, null, "");    
                    }
                    
                    _statsManager.SendEvent(TrackedEvent.SnapshotSharedTwitter, null);
                    break;
                }
                case ShareResult.Cancelled:
                    break;
                default:
                    _modalDialogueManager.CreateNotificationDialogue(_localizationManager.GetString("SNAPSHOT_SHARE_FAILURE_TITLE"), _localizationManager.GetString("SNAPSHOT_SHARE_FAILURE_DESCRIPTION"), false, null, "");
                    break;
            }
        }

        public void DeviceSaveHandler()
        {
            Debug.Log("Twitter SHARE");
        }
        
        public void DeviceSaveHandler(string snapshotSavePath)
        {
            // Only logs whether the file exists.
            if (File.Exists(snapshotSavePath))
            {
                Debug.LogFormat("SavedSnapshotExists: {0}", true);
            }
            else
            {
                Debug.LogFormat("SavedSnapshotExists: {0}", false);
            }
            Debug.Log("Device save");
        }

        public void MoreButtonHandler()
        {
            // Hands the current path to DelayedShare, which waits for the file before opening the
            // native share sheet.
            UnityTaskManager.Task.Create(DelayedShare(_lastSavePath), true);
        }

        private IEnumerator DelayedShare(string path)
        {
            // Polls every 0.05 s and gives up once elapsed, which adds Time.deltaTime after each
            // wait, passes 5.
            float timeout = 5f;
            float elapsed = 0f;
            while (!File.Exists(path))
            {
                yield return new WaitForSeconds(0.05f);
                elapsed += Time.deltaTime;
                if (elapsed > timeout)
                {
                    Debug.LogWarning($"Waiting for file timeout! No share for you.");
                    yield break;
                }
            }
            
            Debug.LogFormat("path: {0}", path);
            // Opens the system share sheet for the PNG with MIME type image/png.
            NativeShare.Share("", path, "", "", "image/png", true, "Select sharing app");
        }
        

        public Vector2 GetPixelDimensionsForCameraSize(SnapshotCameraSize cameraSize)
        {
            // Returns the widget's pixel size for each preset; any other value yields zero.
            switch (cameraSize)
            {
                case SnapshotCameraSize.Small:
                    return _snapshotWidget.SmallDimensions;
                case SnapshotCameraSize.Medium:
                    return _snapshotWidget.MediumDimensions;
                case SnapshotCameraSize.Large:
                    return _snapshotWidget.LargeDimensions;
                default:
                    return Vector2.zero;
            }
        }
        
        private float GetOrthographicSizeFromCameraSize(SnapshotCameraSize cameraSize)
        {
            // Every preset maps to 5, and any other value maps to 1.2.
            switch (cameraSize)
            {
                case SnapshotCameraSize.Small:
                    return 5f;
                case SnapshotCameraSize.Medium:
                    return 5f;
                case SnapshotCameraSize.Large:
                    return 5f;
                default:
                    return 1.2f;
            }
        }
    }
}
