/*
 * Gives an animator empty mode, pose and tick tables, then tells AnimatorBase that startup may
 * proceed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CatCafe.Animators
{
public class CollectibleAnimator : AnimatorBase
    {
        public void SetupAnimator()
        {
            _modesToPoses = new Dictionary<Enums.AnimationMode, string[]>();
            _posesToTicks = new Dictionary<string, List<string>>();
            _modesToPres = new Dictionary<Enums.AnimationMode, string[]>();

            ReadyForStartup();
        }

    }
}
