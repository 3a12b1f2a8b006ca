using UnityEngine;
using DG.Tweening;

/// <summary>
/// World-space text that rises above a VIP customer when one of their traits is discovered, then
/// hides itself. A new feedback cuts short the one still playing.
/// </summary>
public class VIPTraitUnlockFeedback : MonoBehaviour
{
	/// <summary>
	/// Where the text starts, from the customer's position.
	/// </summary>
	public Vector2 Offset = new Vector2(0f, 2f);
	public float FloatDistance = 1f;
	public float Duration = 2f;

	private ShadowedTextMesh _text;

	private void Awake()
	{
		_text = GetComponentInChildren<ShadowedTextMesh>(true);
	}

	public void PlayFeedback(string text, Vector2 position)
	{
		transform.DOKill();
		gameObject.SetActive(true);
		_text.gameObject.SetActive(true);
		_text.SetText(text);

		Vector2 start = position + Offset;
		transform.position = start;
		transform.DOMoveY(start.y + FloatDistance, Duration)
			.SetEase(Ease.OutQuad)
			.OnComplete(() => _text.gameObject.SetActive(false));
	}
}
