/*
 * Button handler that shows the TOOLTIP_COMING_SOON floaty text at the button's position through
 * the injected FloatyTextBehaviour factory.
 */
using CatCafe.Managers;
using UnityEngine;
using Zenject;
using CatCafe.UI.Effects;

namespace CatCafe.UI.UIButton
{
    public class ComingSoonButton : MonoBehaviour
    {
        private FloatyTextBehaviour.Factory _comingSoonFactory;

        [Inject]
        private void Initialise(FloatyTextBehaviour.Factory comingSoonFactory)
        {
            _comingSoonFactory = comingSoonFactory;
        }

        public void ComingSoonTapped()
        {
            _comingSoonFactory.Create("TOOLTIP_COMING_SOON", transform.position, 2.5f, null, true);
        }

    }
}
