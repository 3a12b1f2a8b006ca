/*
 * Declares a furniture AI type with no members of its own, so everything it does is inherited from
 * AIBase.
 */
using UnityEngine;

using CatCafe.Animators;
using CatCafe.Behaviours.EntityGroups;
using CatCafe.Enums;
using CatCafe.Data;
using CatCafe.Instances;
using Runaway.Extensions;
using UnityEngine.EventSystems;
using CatCafe.Behaviours;
using Spine.Unity.Examples;
using Zenject;
using CatCafe.Managers;
using Spine;

namespace CatCafe.AI {
  public class FurnitureAI : AIBase {}
}
