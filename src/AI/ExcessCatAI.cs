/*
 * Declares a cat AI type that adds no members, so all of its behaviour comes from CatAI.
 */
using CatCafe.Animators;
using CatCafe.Behaviours.EntityGroups;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using Runaway.Extensions;
using UnityEngine;
using Zenject;
using CatCafe.Managers;
namespace CatCafe.AI {
  public class ExcessCatAI : CatAI {}
}
