/*
 * Draws an on-screen hint that either bounces between two local positions or pulses by shrinking
 * and fading in and out, using DOTween tweens driven by coroutines. Start caches the Image and its
 * starting size and, when DeviceManager reports an iPhone X, shifts the hint. StartBounce and
 * StartPulse each stop any running coroutine before starting their own loop. Only the pulse keeps
 * a coroutine handle, and that handle is what stops a repeat StartPulse. Stop and OnDisable clear
 * the handle.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using CatCafe.Managers;
using UnityEngine.UI;
using Zenject;

public class SoftGuidanceHint : MonoBehaviour
{
    Image _mainImage;

    public bool IsCircleGuidance;

    /// <summary>
    /// Local positions that the bounce moves between; public so they can be set per object in the
    /// Inspector.
    /// </summary>
    public Vector3 _startPosition = new Vector3(0, -420, 0);
    public Vector3 _endPosition = new Vector3(0, -450, 0);
	/// <summary>
	/// Offsets added in Start on iPhone X: the arrow one moves both bounce end points, the circle
	/// one moves the anchored position.
	/// </summary>
	public Vector2 iphoneXArrowBump = new Vector2 (-20, 0);
	public Vector2 iPhoneXCircleBump = new Vector2 (0, 0);

    private DeviceManager _deviceManager;

    private Vector2 _startDimensions;
    /// <summary>
    /// Non-null only while a pulse runs; StartBounce, Stop and OnDisable reset it.
    /// </summary>
    Coroutine _pulseRoutine;

    [Inject]
    public void Initialise(DeviceManager deviceManager)
    {
        _deviceManager = deviceManager;
    }

    /// <summary>
    /// Must run before either animation starts, because both read the cached Image and Pulse reads
    /// the starting size.
    /// </summary>
    void Start()
    {
        _mainImage = GetComponent<Image>();
        _startDimensions = GetComponent<RectTransform>().sizeDelta;

        if (_deviceManager.IsiPhoneX)
        {
            if (IsCircleGuidance)
                _mainImage.rectTransform.anchoredPosition += iPhoneXCircleBump;
            else
            {
                _endPosition += (Vector3)iphoneXArrowBump;
                _startPosition += (Vector3)iphoneXArrowBump;
                // Only the arrow path snaps the object to the shifted start position; the circle
                // path moves the anchored position instead.
                transform.localPosition = _startPosition;
            }
        }
    }
    /// <summary>
    /// Runs only while the object is active, because Unity cannot start coroutines on an inactive
    /// GameObject. StopAllCoroutines also ends any pulse, so the handle is cleared too.
    /// </summary>
    public void StartBounce(float delay = 0f)
    {
        if (gameObject.activeSelf)
        {
            StopAllCoroutines();
            _pulseRoutine = null;
            StartCoroutine(Bounce(delay));
        }
    }
    /// <summary>
    /// Repeat calls during a pulse do nothing; a running bounce has no handle and is stopped.
    /// </summary>
    public void StartPulse(float delay = 0f)
    {
        if (_pulseRoutine != null)
        {
            return;
        }
        
        StopAllCoroutines();
        _pulseRoutine = StartCoroutine(Pulse(delay));
    }

    public void Stop()
    {
        StopAllCoroutines();
        _pulseRoutine = null;
        _mainImage.DOKill();
        _mainImage.DOFade(0f, 0.1f);
    }

    void OnDisable()
    {
        // Unity stops coroutines on disable, so the handle is cleared to allow a later pulse.
        _pulseRoutine = null;
    }

    IEnumerator Bounce(float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        yield return null;
        _mainImage.DOFade(1f, 0.1f); // Set the fade when we want the bounce to start

        // One cycle is four 0.2 second moves, two full bounces, then a 1 second pause: 1.8 seconds
        // in all.
        while (true)
        {
            yield return transform.DOLocalMove(_endPosition, 0.2f).WaitForCompletion();
            yield return transform.DOLocalMove(_startPosition, 0.2f).WaitForCompletion();
            yield return transform.DOLocalMove(_endPosition, 0.2f).WaitForCompletion();
            yield return transform.DOLocalMove(_startPosition, 0.2f).WaitForCompletion();
            yield return new WaitForSeconds(1f);
        }
    }

    IEnumerator Pulse(float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        yield return null;

        float lowFade = 0.0f;
        float highFade = 1.0f;

        float inTime = 0.4f;
        float outTime = 0.2f;

        _mainImage.DOFade(lowFade, 0f);
        // Pulses start from double the original size; a 40x40 image pulses down from 80x80.
        Vector2 largeDimensions = new Vector2(_startDimensions.x * 2, _startDimensions.y * 2);
        _mainImage.rectTransform.DOSizeDelta(largeDimensions, 0.1f); //Initial set

        // Each beat snaps to large size, then shrinks and fades in over 0.4 seconds and fades out
        // over 0.2. Two beats plus a 0.5 second pause make a 1.7 second cycle.
        while (true)
        {
            _mainImage.rectTransform.DOSizeDelta(largeDimensions, 0f);
            _mainImage.DOFade(highFade, inTime);
            yield return _mainImage.rectTransform.DOSizeDelta(_startDimensions, inTime).WaitForCompletion();

            yield return _mainImage.DOFade(lowFade, outTime).WaitForCompletion();
            // Second bounce
            _mainImage.rectTransform.DOSizeDelta(largeDimensions, 0f);
            _mainImage.DOFade(highFade, inTime);
            yield return _mainImage.rectTransform.DOSizeDelta(_startDimensions, inTime).WaitForCompletion();

            yield return _mainImage.DOFade(lowFade, outTime).WaitForCompletion();
            yield return new WaitForSeconds(0.5f);
        }
    }
}
