/*
 * While Ebb is set, pulses an Image's alpha up to 1 and back down to about _lowerLim, changing it
 * by EbbSpeed alpha per second; otherwise it holds the alpha at 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI.Effects
{
	public class ImageEbbing : MonoBehaviour
	{
		private Image _imageToEbb;

		public float EbbSpeed = 1f;

		private bool _ebbBirghter = true;

		public bool Ebb = true;

		private float _lowerLim = 0.2f;

		private void Awake()
		{
			this._imageToEbb = base.GetComponent<Image>();
		}

		private void Update()
		{
			if (this.Ebb)
			{
				if (this._ebbBirghter)
				{
					// Alpha can step a little past 1 on the last frame before the direction flips;
					// with EbbSpeed 1, a rise from 0.2 takes about 0.8 seconds.
					if (this._imageToEbb.color.a < 1f)
					{
						this._imageToEbb.color =
							new Color(this._imageToEbb.color.r, this._imageToEbb.color.g,
								this._imageToEbb.color.b,
								this._imageToEbb.color.a + this.EbbSpeed * Time.deltaTime);
						return;
					}

					this._ebbBirghter = false;
					return;
				}
				else
				{
					// The fall continues while alpha is at least 0.2, so it can end slightly below
					// the limit.
					if (this._imageToEbb.color.a >= this._lowerLim)
					{
						this._imageToEbb.color =
							new Color(this._imageToEbb.color.r, this._imageToEbb.color.g,
								this._imageToEbb.color.b,
								this._imageToEbb.color.a - this.EbbSpeed * Time.deltaTime);
						return;
					}

					this._ebbBirghter = true;
					return;
				}
			}

			// The direction flag is cleared with alpha at 0, so re-enabling Ebb starts by
			// brightening: 0 is below _lowerLim on the next frame, which flips the direction.
			this._ebbBirghter = false;
			this._imageToEbb.color = new Color(this._imageToEbb.color.r,
				this._imageToEbb.color.g, this._imageToEbb.color.b, 0f);
		}
	}
}
