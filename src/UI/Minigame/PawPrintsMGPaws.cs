/*
 * A scrub-to-clean minigame in which dragging erases mess images pixel by pixel. Awake finds every
 * Image under the sibling "PawPrints" and gives each one a sprite for the mess type. It records
 * each image's texture-to-rect ratio and counts its visible pixels as the total dirt. Each drag
 * event draws a stroke from the pointer position saved in Update to the current pointer. It stamps
 * a brush into a writable copy of each image's texture and lowers the alpha there. Each pixel that
 * drops below the accept threshold awards a share of clean points to the parent
 * MinigameCleanPawPrints. Scrub particles and sound are rate-limited by cooldowns that Update
 * advances.
 */
using CatCafe.Behaviours;
using CatCafe.Enums;
using CatCafe.Managers;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Minigame {
    public class PawPrintsMGPaws : InteractableBehaviour
    {
        MinigameCleanPawPrints _minigameCleanPawPrints;

        Image _maskImage;
        Vector2 _lastMousePos;
        Texture2D _lastTex;

        /// <summary>
        /// The total number of pixels with alpha above 0.1 across all mask images. Each cleaned
        /// pixel adds 1.05 / _numPixels, so clearing every counted pixel would add up to 1.05.
        /// </summary>
        int _numPixels;

        /// <summary>
        /// The distance in texture pixels between brush stamps along one stroke.
        /// </summary>
        float _interpolationAccuracy = 20;

        /// <summary>
        /// A pixel whose alpha ends up below this value counts as clean and is cleared to fully
        /// transparent.
        /// </summary>
        float _alphaToAccept = 0.3f;

        int _cursorRadius = 100;

        ParticleSystem _cleanFeedback;
        Camera _mainCam;
        RectTransform _rt;
        /// <summary>
        /// Texture pixels per rect unit for _maskImage. The drag code uses the per-image arrays
        /// below instead.
        /// </summary>
        float _xRatio;
        float _yRatio;
        Texture2D _brush;

        Image[] _maskImages;
        RectTransform[] _rts;
        float[] _xRatios;
        float[] _yRatios;
        Texture2D[] _lastTexs;
        public CleaningMGType typeToClean;

        /// <summary>
        /// The minimum number of seconds between scrub sounds and between particle bursts.
        /// </summary>
        public float ScrubAudioTimeout = 0.5f;
        public float ScrubParticleTimeout = 0.1f;

        float _scrubAudioCooldown;
        float _scrubParticleCooldown;

        AudioManager _audioManager;
        DeviceManager _deviceManager;
        ResourceManager _resourceManager;

        [Inject]
        void Initialize(AudioManager audioManager, DeviceManager deviceManager, ResourceManager resourceManager)
        {
            _audioManager = audioManager;
            _deviceManager = deviceManager;
            _resourceManager = resourceManager;
        }

        void Awake()
        {
            // Looks up a child named "ScrubParticles" under the parent, so the effect sits beside
            // this object and not inside it.
            _cleanFeedback = transform.parent.SearchForNamedChild<ParticleSystem>("ScrubParticles");

            _maskImages = transform.parent.SearchForNamedChild("PawPrints").GetComponentsInChildren<Image>();

            _rts = new RectTransform[_maskImages.Length];
            _xRatios = new float[_maskImages.Length];
            _yRatios = new float[_maskImages.Length];
            _lastTexs = new Texture2D[_maskImages.Length];

            for (int i = 0; i < _maskImages.Length; i++)
            {
                // Paws gives every image the same single paw sprite. CoffeeSpill gives the first
                // image the big spill and all the others the small one. Any other type keeps the
                // sprite set in the scene.
                switch (typeToClean)
                {
                    case CleaningMGType.Paws:
                        _maskImages[i].sprite = Resources.Load<Sprite>("Sprites/Minigames/PawprintMinigame/Paw_Single");
                        break;
                    case CleaningMGType.CoffeeSpill:
                        if (i == 0)
                        {
                            _maskImages[i].sprite = Resources.Load<Sprite>("Sprites/Minigames/PawprintMinigame/SpillBig");
                        } 
                        else
                        {
                            _maskImages[i].sprite = Resources.Load<Sprite>("Sprites/Minigames/PawprintMinigame/SpillSmall");
                        }
                        break;
                }

                // On low graphics or any non-iOS device, this loads the current sprite's name with
                // "_LowRes" appended. A resource with that name must exist, because Resources.Load
                // returns null and mainTexture is read just below.
                if (PlayerPrefs.GetInt("LowGraphicsMode", 0) == 1 || !_deviceManager.IsiOS())
                {
                    _maskImages[i].sprite = Resources.Load<Sprite>("Sprites/Minigames/PawprintMinigame/" + _maskImages[i].sprite.name + "_LowRes");
                }

                _rts[i] = _maskImages[i].transform as RectTransform;
                // Converts rect units to texture pixels. For example, a 512-pixel texture in a
                // 256-unit-wide rect gives 2, so local x 10 maps to pixel 20.
                _xRatios[i] = _maskImages[i].mainTexture.width / _rts[i].rect.width;
                _yRatios[i] = _maskImages[i].mainTexture.height / _rts[i].rect.height;
            }

            for (int i = 0; i < _maskImages.Length; i++)
            {
                // Reads every pixel with GetPixel, which needs the texture to be readable. The
                // cost grows with texture size, and the low-res variants reduce it.
                for (int y = 0; y < _maskImages[i].mainTexture.height; y++)
                {
                    for (int x = 0; x < _maskImages[i].mainTexture.width; x++)
                    {
                        float alpha = (_maskImages[i].mainTexture as Texture2D).GetPixel(x, y).a;
                        // Counts pixels above 0.1 alpha as dirt. Faint pixels below that are never
                        // counted, but they can still award points when scrubbed.
                        if (alpha > 0.1f)
                        {
                            _numPixels++;
                        }
                    }
                }
            }
        }

        protected override void Start()
        {
            base.Start();

            _mainCam = Camera.main;

            _minigameCleanPawPrints = GetComponentInParent<MinigameCleanPawPrints>();
            // Uses the first Image among the parent's children. It gets its own low-res or full
            // sprite here, separate from the per-image setup in Awake.
            _maskImage = transform.parent.GetComponentInChildren<Image>();

            // The same low-graphics test as in Awake, so the brush resolution matches the mask
            // textures.
            if (PlayerPrefs.GetInt("LowGraphicsMode", 0) == 1 || !_deviceManager.IsiOS())
            {
                _brush = Resources.Load<Texture2D>("Sprites/Minigames/PawprintMinigame/brush_LowRes");
                switch (typeToClean)
                {
                    case CleaningMGType.Paws:
                        _cursorRadius = 10;
                        _maskImage.sprite = Resources.Load<Sprite>("Sprites/Minigames/PawprintMinigame/Paw_Single_LowRes");
                        break;
                    case CleaningMGType.CoffeeSpill:
                        _cursorRadius = 10;
                        break;
                }
            } 
            else
            {
                _brush = Resources.Load<Texture2D>("Sprites/Minigames/PawprintMinigame/brush");
                if (typeToClean == CleaningMGType.Paws)
                {
                    _maskImage.sprite = Resources.Load<Sprite>("Sprites/Minigames/PawprintMinigame/Paw_Single");
                }
            }

            _rt = _maskImage.transform as RectTransform;
            _xRatio = _maskImage.mainTexture.width / _rt.rect.width;
            _yRatio = _maskImage.mainTexture.height / _rt.rect.height;
        }

        void Update()
        {
            // Saved as the start point of the next stroke, so fast drags are filled in between
            // positions instead of leaving gaps.
            _lastMousePos = Input.mousePosition;
            // The cooldowns count up with frame time and are reset to 0 when their effect plays.
            _scrubAudioCooldown += Time.deltaTime;
            _scrubParticleCooldown += Time.deltaTime;
        }

        public override void OnDrag(PointerEventData data)
        {
            IndividualPawPrints(data);
        }

        public override void OnBeginDrag(PointerEventData data)
        {
            IndividualPawPrints(data);
        }

        public override void OnEndDrag(PointerEventData data)
        {
        }

        void IndividualPawPrints(PointerEventData data)
        {
            for (int i = 0; i < _maskImages.Length; i++)
            {

                Vector2 pos;
                // This returns false only when the screen point cannot be projected onto the
                // rect's plane. Pointers outside the image still pass, and the edge clamping below
                // trims them.
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_rts[i], data.position, data.pressEventCamera, out pos))
                {
                    Vector2 lastMousePos;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(_rts[i], _lastMousePos, data.pressEventCamera, out lastMousePos);

                    // Moves the origin from the pivot to the rect's bottom-left corner, which
                    // matches texture pixel coordinates.
                    pos = pos - _rts[i].rect.min;
                    lastMousePos = lastMousePos - _rts[i].rect.min;

                    Vector2 endPoint = new Vector2(pos.x * _xRatios[i], pos.y * _yRatios[i]);
                    Vector2 startPoint = new Vector2(lastMousePos.x * _xRatios[i], lastMousePos.y * _yRatios[i]);

                    Vector2 posDif = endPoint - startPoint;

                    // On first touch, the texture is copied with Instantiate so erasing never
                    // writes into the shared asset. The copy is kept and reused on later events.
                    if (_lastTexs[i] == null)
                    {
                        _lastTexs[i] = Instantiate(_maskImages[i].mainTexture) as Texture2D;
                    }

                    Texture2D tex = _lastTexs[i];

                    // Shows the erased copy in place of the sprite's own texture.
                    _maskImages[i].canvasRenderer.SetTexture(tex);

                    // Places a stamp every 20 pixels from start toward end. A 50-pixel stroke
                    // stamps at 0, 20 and 40. A zero-length stroke does not enter the loop, so
                    // nothing is erased.
                    for (float interpolate = 0; interpolate < posDif.magnitude; interpolate += _interpolationAccuracy)
                    {
                        Vector2 newPos = new Vector2(Mathf.Lerp(startPoint.x, endPoint.x, interpolate / posDif.magnitude), Mathf.Lerp(startPoint.y, endPoint.y, interpolate / posDif.magnitude));
                        // The brush's bottom-left corner, so the brush is centred on the point.
                        // The brush width is used for both axes. With a 64-pixel brush at (100,
                        // 40) the corner is (68, 8), and negative corners are clamped to 0.
                        Vector2 offset = new Vector2((int)newPos.x - _brush.width / 2, (int)newPos.y - _brush.width / 2);
                        if (offset.x < 0)
                        {
                            offset.x = 0;
                        }
                        if (offset.y < 0)
                        {
                            offset.y = 0;
                        }

                        // These are the right and top edges of the stamp, clamped to the texture
                        // size, not sizes.
                        int width = (int)newPos.x + _brush.width / 2;
                        int height = (int)newPos.y + _brush.width / 2;

                        if (width > tex.width)
                        {
                            width = tex.width;
                        }

                        if (height > tex.height)
                        {
                            height = tex.height;
                        }

                        // The size of the part of the stamp that lies inside the texture. With a
                        // 64-pixel brush at x = 10, the corner clamps from -22 to 0 and the right
                        // edge is 42, so w = 42.
                        int w = (int)(width - offset.x);
                        int h = (int)(height - offset.y);

                        // Skips the brush columns that fell off the left edge. In the x = 10
                        // example, sampling starts at brush column 64 - 42 = 22.
                        int xBrushOffset = _brush.width - w;
                        int yBrushOffset = _brush.height - h;


                        // In the right or upper half, any clipping happened on the far edge, so
                        // brush sampling starts at 0.
                        if ((int)newPos.x > tex.width / 2)
                        {
                            xBrushOffset = 0;
                        }

                        if ((int)newPos.y > tex.height / 2)
                        {
                            yBrushOffset = 0;
                        }

                        // A stamp that lies wholly off the texture has no overlap and is skipped.
                        if (w > 0 && h > 0)
                        {
                            Color[] brushColorArray = _brush.GetPixels(xBrushOffset, yBrushOffset, w, h);
                            Color[] colorArray = tex.GetPixels((int)offset.x, (int)offset.y, w, h);

                            for (int j = 0; j < colorArray.Length; j++)
                            {
                                // Alpha is only ever lowered to the brush's value. A pixel pushed
                                // below _alphaToAccept is cleared to alpha 0, and since 0 is never
                                // greater than the brush alpha, each pixel scores at most once.
                                if (colorArray[j].a > brushColorArray[j].a)
                                {
                                    colorArray[j] = new Color(colorArray[j].r, colorArray[j].g, colorArray[j].b, brushColorArray[j].a);
                                    if (colorArray[j].a < _alphaToAccept)
                                    {
                                        _minigameCleanPawPrints.AddCleanPoints(1.05f / _numPixels);
                                        colorArray[j] = Color.clear;
                                    }
                                }
                            }
                            tex.SetPixels((int)offset.x, (int)offset.y, w, h, colorArray);
                        }
                    }
                    // Uploads the edited pixels once per image per event, after all stamps are
                    // done.
                    tex.Apply();
                    //Paw feedback + animation

                    if (_scrubParticleCooldown >= ScrubParticleTimeout)
                    {
                        _scrubParticleCooldown = 0;
                        Vector2 clickPos = _mainCam.ScreenToWorldPoint(new Vector3(data.position.x, data.position.y));
                        _cleanFeedback.transform.position = new Vector3(clickPos.x, clickPos.y);
                        _cleanFeedback.transform.localPosition = new Vector3(_cleanFeedback.transform.localPosition.x, _cleanFeedback.transform.localPosition.y, -10); 
                        _cleanFeedback.Play();
                    }

                    // The scrub sound is throttled the same way, at most once per
                    // ScrubAudioTimeout seconds.
                    if (_scrubAudioCooldown >= ScrubAudioTimeout)
                    {
                        _scrubAudioCooldown = 0;
                        _audioManager.PlaySFX(AudioEvent.Scrubbing);
                    }
                    
                }
            }
        }

        public void FadeOutRemainingMess(float overSeconds)
        {
            foreach (Image maskImage in _maskImages)
            {
                // Tweens each mask image's alpha to 0 over the given time. The erased pixels
                // themselves are left as they are.
                maskImage.DOFade(0, overSeconds);
            }
        }
    }
}
