/*
 * An empty MonoBehaviour component that declares no members of its own.
 */
using CatCafe.Instances;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
namespace CatCafe.Behaviours.EntityGroups {
  public class KittensRoot : MonoBehaviour {

  }
}
