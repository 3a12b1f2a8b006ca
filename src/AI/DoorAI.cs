/*
 * Declares an AI type that takes everything from AIBase and adds no members of its own.
 */
using CatCafe.Animators;
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace CatCafe.AI
{
    public class DoorAI : AIBase
    {
    }
}
