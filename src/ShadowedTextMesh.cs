/*
 * Draws a drop shadow under a TextMesh by creating a second TextMesh as its child, copying the
 * base text's settings onto it and offsetting it in local space. The setters update both meshes
 * together, so text changes should go through SetText rather than through the base TextMesh
 * directly.
 */
using UnityEngine;

public class ShadowedTextMesh : MonoBehaviour
{
	[HideInInspector] public Color BaseColor;
	public Color ShadowColor;
	public Vector2 ShadowTextOffset = new Vector2 (-0.15f, -0.15f);

	private TextMesh _baseText;
	private TextMesh _shadowText;

	void Awake ()
	{
		// A TextMesh and a MeshRenderer must be on this object, because Awake and
		// RefreshShadowText read both.
		this._baseText = GetComponent<TextMesh> ();
		GameObject shadowTextObj = new GameObject ("ShadowText");
		this._shadowText = shadowTextObj.AddComponent<TextMesh> ();
		// Settings are copied before the shadow is parented and recoloured; the colour copied here
		// is replaced by ShadowColor a few lines later.
		this.RefreshShadowText ();
		this.BaseColor = this._baseText.color;
		this._shadowText.transform.SetParent (this._baseText.transform);
		this._shadowText.text = this._baseText.text;
		this._shadowText.color = this.ShadowColor;
		// The offset is set after parenting, so with the default the shadow sits 0.15 units left
		// of and below the base text in its local space.
		this._shadowText.transform.localPosition = this.ShadowTextOffset;
		this._shadowText.transform.localScale = Vector3.one;
		
	}
	
	void Start ()
	{
	}

	public void SetText (string newText)
	{
		this._shadowText.text = this._baseText.text = newText;
	}

	public void SetBaseColor (Color newColor)
	{
		this._baseText.color = BaseColor = newColor;
	}

	public void SetShadowColor (Color newColor)
	{
		this._shadowText.color = ShadowColor = newColor;
	}

	public void SetShadowFont (Font f)
	{
		this._shadowText.font = f;
		this._shadowText.GetComponentInChildren<MeshRenderer> ().material = this._shadowText.font.material;
	}


	public void SetShadowFontMaterial (Material m)
	{
		this._shadowText.font.material = m;
	}

	private void RefreshShadowText ()
	{
		this._shadowText.color = this._baseText.color;
		this._shadowText.alignment = this._baseText.alignment;
		this._shadowText.anchor = this._baseText.anchor;
		this._shadowText.characterSize = this._baseText.characterSize;
		this._shadowText.font = this._baseText.font;
		this._shadowText.fontSize = this._baseText.fontSize;
		this._shadowText.fontStyle = this._baseText.fontStyle;
		this._shadowText.lineSpacing = this._baseText.lineSpacing;
		this._shadowText.offsetZ = this._baseText.offsetZ;
		this._shadowText.richText = this._baseText.richText;
		this._shadowText.tabSize = this._baseText.tabSize;
		// This overrides the plain copy above, shifting the shadow one unit along z from the base
		// text.
		this._shadowText.offsetZ = this._baseText.offsetZ + 1;
		this._shadowText.GetComponent<MeshRenderer> ().sortingLayerName = this.GetComponent<MeshRenderer> ().sortingLayerName;
		this._shadowText.GetComponentInChildren<MeshRenderer> ().material = _baseText.font.material;
	}
}
